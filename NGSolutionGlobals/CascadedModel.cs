using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using NGScannerCommunication;

namespace NGSolutionGlobals
{
    /// <summary>
    /// A node of the online tree: a scanner row (ScannerEx) or a scale (RSMScale), with the
    /// scanners and the scale attached to it as Children.
    /// </summary>
    public class CascadedModel
    {
        public CascadedModel()
        {
            Children = new ObservableCollection<CascadedModel>();
            IsRowEnabled = true;
        }

        /// <summary>The node's payload: a ScannerEx or an RSMScale.</summary>
        public object Item { get; set; }

        /// <summary>A disabled row cannot be selected and opens no plug-in.</summary>
        public bool IsRowEnabled { get; set; }

        /// <summary>The nodes under this one: the scanners attached to it, then its scale.</summary>
        public ObservableCollection<CascadedModel> Children { get; set; }

        /// <summary>
        /// Builds the tree of the visible rows: each root (a row with ParentScannerID &lt;= 0, or
        /// whose host is not shown) with the rows attached to it (ParentScannerID equals the
        /// host's Scanner.Id) and its scale under it.
        /// </summary>
        public static ObservableCollection<CascadedModel> CreateCascadedModel(ObservableCollection<ScannerEx> scanners, ObservableCollection<RSMScale> scales)
        {
            List<ScannerEx> rows = new List<ScannerEx>();
            foreach (ScannerEx row in new List<ScannerEx>(scanners))
            {
                if (row.RowVisibility == Visibility.Visible)
                {
                    rows.Add(row);
                }
            }
            List<RSMScale> scaleList = new List<RSMScale>(scales);

            ObservableCollection<CascadedModel> roots = new ObservableCollection<CascadedModel>();
            foreach (ScannerEx row in rows)
            {
                if (FindHost(row, rows) == null)
                {
                    roots.Add(CreateNode(row, rows, scaleList, new List<ScannerEx>()));
                }
            }
            return roots;
        }

        /// <summary>True when the scale is attached to the row's scanner.</summary>
        internal static bool IsScaleOf(RSMScale scale, ScannerEx row)
        {
            RSMScanner parent = scale.ParentScanner;
            if (parent == null)
            {
                return false;
            }
            return parent == row.Scanner ||
                (parent.SerialNumber.Trim() == row.SerialNumber.Trim() && parent.Model.Trim() == row.Model.Trim());
        }

        private static CascadedModel CreateNode(ScannerEx row, List<ScannerEx> rows, List<RSMScale> scales, List<ScannerEx> path)
        {
            CascadedModel node = new CascadedModel();
            node.Item = row;
            node.IsRowEnabled = !row.IsTemporarilyUnavailable;

            // The path guards against rows that name each other as host.
            path.Add(row);
            foreach (ScannerEx child in rows)
            {
                if (!path.Contains(child) && FindHost(child, rows) == row)
                {
                    node.Children.Add(CreateNode(child, rows, scales, path));
                }
            }
            path.Remove(row);

            foreach (RSMScale scale in scales)
            {
                if (IsScaleOf(scale, row))
                {
                    CascadedModel scaleNode = new CascadedModel();
                    scaleNode.Item = scale;
                    scaleNode.IsRowEnabled = node.IsRowEnabled;
                    node.Children.Add(scaleNode);
                }
            }
            return node;
        }

        /// <summary>The shown row the given row is attached to, or null.</summary>
        private static ScannerEx FindHost(ScannerEx row, List<ScannerEx> rows)
        {
            if (row.ParentScannerID <= 0)
            {
                return null;
            }
            foreach (ScannerEx host in rows)
            {
                if (host != row && host.Scanner.Id == row.ParentScannerID)
                {
                    return host;
                }
            }
            return null;
        }
    }
}
