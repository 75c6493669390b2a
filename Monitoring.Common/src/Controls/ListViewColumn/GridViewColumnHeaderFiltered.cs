using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shared.Event;

namespace Monitoring.Common.Controls.ListViewColumn
{
    /// <summary>
    /// Column header of a ListView's GridView with a value filter. Its context menu (right click)
    /// lists the distinct values found at PathFilter in the list's rows; "Применить" raises
    /// FilterAccepted with the ticked values, "Сбросить фильтр" raises FilterCleared. A left click
    /// stays a plain header click (Click, Command), which the windows use to sort by PathSort.
    /// </summary>
    public class GridViewColumnHeaderFiltered : GridViewColumnHeader
    {
        /// <summary>
        /// The column's values with their ticks as last accepted; empty while no filter is set.
        /// </summary>
        private List<FilterColItem> _filterColItems = new List<FilterColItem>();

        public string PathSort { get; set; }
        public string PathFilter { get; set; }
        public FilterType FilterType { get; set; }

        public event EventHandler<ColFilterArg> FilterAccepted;
        public event EventHandler<TEventArgs<string>> FilterCleared;

        public GridViewColumnHeaderFiltered()
        {
            ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// Drops the column's filter. FilterCleared (Data = PathFilter) is raised only when a filter
        /// was set.
        /// </summary>
        public void ClearFilters()
        {
            if (_filterColItems.Count == 0)
                return;
            _filterColItems = new List<FilterColItem>();
            if (FilterCleared != null)
                FilterCleared(this, new TEventArgs<string>(PathFilter));
        }

        /// <summary>
        /// The menu is rebuilt from the rows each time it opens, so it offers the values now in the
        /// list, ticked as last accepted.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            bool isFiltered = _filterColItems.Count > 0;
            ContextMenu.Items.Clear();
            foreach (object value in getValues())
            {
                FilterColItem old = _filterColItems.FirstOrDefault(a => a.Data.ToString() == value.ToString());
                MenuItem item = new MenuItem
                {
                    Header = value.ToString(),
                    Tag = value,
                    IsCheckable = true,
                    StaysOpenOnClick = true,
                    // Without a filter every value passes; a radio column starts with none chosen.
                    IsChecked = old != null ? old.IsChecked : !isFiltered && FilterType == FilterType.Simple
                };
                if (FilterType == FilterType.RadioButton)
                    item.Checked += radioItem_Checked;
                ContextMenu.Items.Add(item);
            }
            ContextMenu.Items.Add(new Separator());
            MenuItem accept = new MenuItem { Header = "Применить" };
            accept.Click += (s, a) => acceptFilter();
            ContextMenu.Items.Add(accept);
            MenuItem clear = new MenuItem { Header = "Сбросить фильтр" };
            clear.Click += (s, a) => ClearFilters();
            ContextMenu.Items.Add(clear);
        }

        /// <summary>
        /// A radio column keeps one value ticked.
        /// </summary>
        private void radioItem_Checked(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in ContextMenu.Items.OfType<MenuItem>())
                if (item != sender)
                    item.IsChecked = false;
        }

        private void acceptFilter()
        {
            _filterColItems = ContextMenu.Items.OfType<MenuItem>().Where(a => a.IsCheckable)
                .Select(a => new FilterColItem { Data = a.Tag, IsChecked = a.IsChecked }).ToList();
            if (FilterAccepted != null)
                FilterAccepted(this, new ColFilterArg { PathFilter = PathFilter, FilterColItems = _filterColItems });
        }

        /// <summary>
        /// Distinct (by text) non-null values at PathFilter of the rows of the ListView holding this
        /// header. A view's source collection is read, so rows hidden by other columns' filters still
        /// give their values.
        /// </summary>
        private IEnumerable<object> getValues()
        {
            DependencyObject parent = this;
            while (parent != null && !(parent is ListView))
                parent = VisualTreeHelper.GetParent(parent);
            ListView listView = parent as ListView;
            if (listView == null || listView.ItemsSource == null || string.IsNullOrEmpty(PathFilter))
                return Enumerable.Empty<object>();

            ICollectionView view = listView.ItemsSource as ICollectionView;
            IEnumerable rows = view != null ? view.SourceCollection : listView.ItemsSource;
            return rows.Cast<object>().Select(a => getValue(a, PathFilter)).Where(a => a != null)
                .GroupBy(a => a.ToString()).Select(a => a.First())
                .OrderBy(a => a as IComparable, Comparer<IComparable>.Default).ToList();
        }

        /// <summary>
        /// Follows a dotted property path ("Data.Period.Interval.Name"); null when a step is null or
        /// missing.
        /// </summary>
        private static object getValue(object item, string path)
        {
            foreach (string name in path.Split('.'))
            {
                if (item == null)
                    return null;
                var property = item.GetType().GetProperty(name);
                item = property == null ? null : property.GetValue(item, null);
            }
            return item;
        }
    }
}
