using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace NGSolutionGlobals
{
    /// <summary>
    /// A node of the offline tree: one disconnected scanner row (its model, serial number,
    /// firmware and disconnect time, TimeStamp). The list is flat, so Children stays empty.
    /// </summary>
    public class OfflineCascadedModel
    {
        public OfflineCascadedModel()
        {
            Children = new ObservableCollection<OfflineCascadedModel>();
        }

        /// <summary>The disconnected scanner's row.</summary>
        public ScannerEx Item { get; set; }

        public ObservableCollection<OfflineCascadedModel> Children { get; set; }

        /// <summary>One node for each visible row of the offline list, in the list's order.</summary>
        public static ObservableCollection<OfflineCascadedModel> CreateCascadedModel(ObservableCollection<ScannerEx> scanners)
        {
            ObservableCollection<OfflineCascadedModel> nodes = new ObservableCollection<OfflineCascadedModel>();
            foreach (ScannerEx row in new List<ScannerEx>(scanners))
            {
                if (row.RowVisibility == Visibility.Visible)
                {
                    OfflineCascadedModel node = new OfflineCascadedModel();
                    node.Item = row;
                    nodes.Add(node);
                }
            }
            return nodes;
        }
    }
}
