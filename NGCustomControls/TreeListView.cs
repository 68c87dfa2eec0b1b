using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NGCustomControls
{
    /// <summary>
    /// A tree whose rows show the cells of its GridView columns, under a header row of those
    /// columns (see Themes/Generic.xaml). A click on a column header raises
    /// GridViewColumnHeader.Click, which bubbles up to this control.
    /// </summary>
    public class TreeListView : TreeView
    {
        private readonly GridViewColumnCollection _columns = new GridViewColumnCollection();

        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        /// <summary>
        /// The columns shown by the header row and by every row of the tree.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// A new ItemsSource (the tab rebuilds its tree model after every change) keeps the sort
        /// that a column header click put on the old one, and columns of automatic width size
        /// again to the new rows.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            foreach (GridViewColumn column in _columns)
            {
                if (double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                    column.Width = double.NaN;
                }
            }
            if (oldValue != null && newValue != null)
            {
                ICollectionView oldView = CollectionViewSource.GetDefaultView(oldValue);
                ICollectionView newView = CollectionViewSource.GetDefaultView(newValue);
                if (oldView != null && newView != null && newView.SortDescriptions.Count == 0)
                {
                    foreach (SortDescription sort in oldView.SortDescriptions)
                    {
                        newView.SortDescriptions.Add(sort);
                    }
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem(_columns, 0);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeListViewItem row = element as TreeListViewItem;
            if (row != null && row != item)
            {
                row.ShowRow(item);
            }
        }
    }

    /// <summary>
    /// A row of a TreeListView: its header shows the item's cells, and its child rows are the
    /// item's Children.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        /// <summary>
        /// Left indent of a child row per tree level, in pixels.
        /// </summary>
        private const double LevelIndent = 16;

        private readonly GridViewColumnCollection _columns;
        private readonly int _level;

        static TreeListViewItem()
        {
            // Rows start expanded, so child rows show under their parent each time the tree is
            // built again from a new ItemsSource.
            IsExpandedProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(true));
        }

        internal TreeListViewItem(GridViewColumnCollection columns, int level)
        {
            _columns = columns;
            _level = level;
        }

        /// <summary>
        /// Makes the header a row presenter of the columns for the item, and binds the child
        /// rows to the item's Children collection.
        /// </summary>
        internal void ShowRow(object item)
        {
            GridViewRowPresenter cells = new GridViewRowPresenter();
            cells.Columns = _columns;
            cells.Content = item;
            cells.Margin = new Thickness(_level * LevelIndent, 0, 0, 0);
            Header = cells;
            SetBinding(ItemsSourceProperty, new Binding("Children"));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem(_columns, _level + 1);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeListViewItem row = element as TreeListViewItem;
            if (row != null && row != item)
            {
                row.ShowRow(item);
            }
        }
    }
}
