// Stand-in for the DevExpress WPF grid and tree list: written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A cell of each row: the content's FieldName property or, unbound, the value CustomUnboundColumnData gives.
    /// </summary>
    public class TreeListColumn
    {
        public string FieldName { get; set; }

        public object Header { get; set; }

        public UnboundColumnType UnboundType { get; set; }

        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// Hosts its View, which shows ItemsSource as a tree. Set View by the property element.
    /// </summary>
    public class TreeListControl : ContentControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => ((TreeListControl)d).View?.Rebuild()));
        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register(nameof(FilterString), typeof(string), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => ((TreeListControl)d).View?.Refilter()));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(TreeListControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TreeListControl()
        {
            Columns.CollectionChanged += (s, e) => View?.Rebuild();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event RoutedEventHandler FilterChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string FilterString
        {
            get => (string)GetValue(FilterStringProperty);
            set => SetValue(FilterStringProperty, value);
        }

        /// <summary>
        /// The content of the selected row.
        /// </summary>
        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        /// <summary>
        /// This is read-only here and is parsed anew from FilterString on every read. In
        /// DevExpress, FilterCriteria is a settable property kept in step with FilterString.
        /// </summary>
        public CriteriaOperator FilterCriteria => CriteriaOperator.Parse(FilterString);

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();

        public TreeListView View
        {
            get => Content as TreeListView;
            set
            {
                Content = value;
                value.Owner = this;
                value.Rebuild();
            }
        }

        /// <summary>
        /// The contents of the rows shown: passing the filter, under expanded parents.
        /// </summary>
        public IEnumerable VisibleItems => View?.ShownNodes.Select(n => n.Content) ?? Enumerable.Empty<object>();

        internal void RaiseFilterChanged() => FilterChanged?.Invoke(this, new RoutedEventArgs());

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.Property.Name));
        }
    }

    /// <summary>
    /// The tree of a TreeListControl: a node per item of its ItemsSource, children read from the
    /// ChildNodesPath property; each row shows a check box bound to CheckBoxFieldName (when set) and the
    /// visible columns, or with no columns the content itself. FilterString and SearchString filter the
    /// nodes (a parent stays while a descendant fits); CustomNodeFilter may decide each node.
    /// </summary>
    public class TreeListView : TreeView, IValueConverter
    {
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(nameof(SearchString), typeof(string), typeof(TreeListView),
            new PropertyMetadata(null, (d, e) => ((TreeListView)d).Refilter()));
        public static readonly DependencyProperty SearchControlProperty = DependencyProperty.Register(nameof(SearchControl), typeof(SearchControl), typeof(TreeListView),
            new PropertyMetadata(null, (d, e) => ((TreeListView)d).OnSearchControlChanged((SearchControl)e.OldValue, (SearchControl)e.NewValue)));

        public TreeListView()
        {
            ItemContainerStyle = new Style(typeof(TreeViewItem))
            {
                Setters =
                {
                    new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(TreeListNode.IsExpanded)) { Mode = BindingMode.TwoWay }),
                    new Setter(VisibilityProperty, new Binding(nameof(TreeListNode.IsVisible)) { Converter = new BooleanToVisibilityConverter() })
                }
            };
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnCheckBoxClick));
        }

        public event EventHandler<TreeListNodeFilterEventArgs> CustomNodeFilter;
        public event EventHandler<TreeListNodeEventArgs> NodeCheckStateChanged;
        public event EventHandler<TreeListUnboundColumnDataEventArgs> CustomUnboundColumnData;

        public string SearchString
        {
            get => (string)GetValue(SearchStringProperty);
            set => SetValue(SearchStringProperty, value);
        }

        public SearchControl SearchControl
        {
            get => (SearchControl)GetValue(SearchControlProperty);
            set => SetValue(SearchControlProperty, value);
        }

        public string ChildNodesPath { get; set; }

        public string CheckBoxFieldName { get; set; }

        /// <summary>
        /// Checking a node checks its descendants and sets each parent from its children (null when mixed).
        /// </summary>
        public bool AllowRecursiveNodeChecking { get; set; }

        public TreeListNodeCollection Nodes { get; private set; } = new TreeListNodeCollection();

        internal TreeListControl Owner { get; set; }

        internal IEnumerable<TreeListNode> ShownNodes => new TreeListNodeIterator(Nodes).Where(IsShown);

        internal IEnumerable<string> SearchFields => Owner?.Columns.Where(c => c.UnboundType == UnboundColumnType.Bound).Select(c => c.FieldName);

        public void ExpandAllNodes() => SetExpanded(true);

        public void CollapseAllNodes() => SetExpanded(false);

        public TreeListNode GetNodeByVisibleIndex(int visibleIndex) => ShownNodes.ElementAtOrDefault(visibleIndex);

        internal void Rebuild()
        {
            Nodes = new TreeListNodeCollection();
            foreach (var item in Owner.ItemsSource ?? Enumerable.Empty<object>())
            {
                Nodes.Add(CreateNode(item));
            }
            ItemTemplate = CreateRowTemplate();
            ItemsSource = Nodes;
            Refilter();
        }

        /// <summary>
        /// Filters parents before their children, then raises the control's FilterChanged.
        /// </summary>
        internal void Refilter()
        {
            if (Owner == null) return;
            var criteria = CriteriaOperator.And(Owner.FilterCriteria, SearchControl.Criteria(SearchString, SearchFields));
            Filter(Nodes, new ExpressionEvaluator(null, criteria, false));
            Owner.RaiseFilterChanged();
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (Owner != null) Owner.CurrentItem = (SelectedItem as TreeListNode)?.Content;
        }

        private static bool IsShown(TreeListNode node) => node.IsVisible && (node.ParentNode == null || node.ParentNode.IsExpanded && IsShown(node.ParentNode));

        private static bool Fits(TreeListNode node, ExpressionEvaluator evaluator) => evaluator.Fit(node.Content) || node.Nodes.Any(n => Fits(n, evaluator));

        private void Filter(TreeListNodeCollection nodes, ExpressionEvaluator evaluator)
        {
            foreach (var node in nodes)
            {
                var fits = Fits(node, evaluator);
                var e = new TreeListNodeFilterEventArgs(node) { Visible = fits };
                CustomNodeFilter?.Invoke(this, e);
                node.IsVisible = e.Handled ? e.Visible : fits;
                Filter(node.Nodes, evaluator);
            }
        }

        private void SetExpanded(bool expanded)
        {
            foreach (var node in new TreeListNodeIterator(Nodes))
            {
                node.IsExpanded = expanded;
            }
        }

        private TreeListNode CreateNode(object item)
        {
            var node = new TreeListNode(item) { CheckBoxFieldName = CheckBoxFieldName };
            if (ChildNodesPath != null && ExpressionEvaluator.Read(item, ChildNodesPath) is IEnumerable children)
            {
                foreach (var child in children)
                {
                    node.Nodes.Add(CreateNode(child));
                }
            }
            return node;
        }

        private DataTemplate CreateRowTemplate()
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            if (CheckBoxFieldName != null)
            {
                var checkBox = new FrameworkElementFactory(typeof(CheckBox));
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(TreeListNode.IsChecked)));
                row.AppendChild(checkBox);
            }
            var columns = Owner.Columns.Where(c => c.Visible).ToList();
            foreach (var column in columns)
            {
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding { Converter = this, ConverterParameter = column });
                cell.SetValue(MarginProperty, new Thickness(4, 0, 4, 0));
                row.AppendChild(cell);
            }
            if (columns.Count == 0)
            {
                var content = new FrameworkElementFactory(typeof(ContentPresenter));
                content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(TreeListNode.Content)));
                row.AppendChild(content);
            }
            return new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(TreeListNode.Nodes)), ItemContainerStyle = ItemContainerStyle, VisualTree = row };
        }

        /// <summary>
        /// The text of a cell: the node is the value, the column the parameter.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var node = (TreeListNode)value;
            var column = (TreeListColumn)parameter;
            if (column.UnboundType == UnboundColumnType.Bound) return Convert.ToString(ExpressionEvaluator.Read(node.Content, column.FieldName), culture);
            var e = new TreeListUnboundColumnDataEventArgs(node);
            CustomUnboundColumnData?.Invoke(this, e);
            return Convert.ToString(e.Value, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;

        private void OnSearchControlChanged(SearchControl oldValue, SearchControl newValue)
        {
            if (oldValue != null) oldValue.TextChanged -= OnSearchTextChanged;
            if (newValue == null) return;
            newValue.View = this;
            newValue.TextChanged += OnSearchTextChanged;
        }

        private void OnSearchTextChanged(object sender, TextChangedEventArgs e) => SearchString = ((SearchControl)sender).Text;

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is CheckBox checkBox) || !(checkBox.DataContext is TreeListNode node)) return;
            if (AllowRecursiveNodeChecking)
            {
                foreach (var child in new TreeListNodeIterator(node.Nodes))
                {
                    child.IsChecked = node.IsChecked;
                }
                for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    var states = parent.Nodes.Select(n => n.IsChecked).Distinct().ToList();
                    parent.IsChecked = states.Count == 1 ? states[0] : null;
                }
            }
            NodeCheckStateChanged?.Invoke(this, new TreeListNodeEventArgs());
        }
    }

    /// <summary>
    /// Hosts its TableView and hands it ItemsSource; filters the rows by the view's SearchString, which
    /// SubstituteFilter may replace. Row handles are visible indexes. Set View by the property element.
    /// </summary>
    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridControl));

        public event EventHandler<SubstituteFilterEventArgs> SubstituteFilter;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public TableView View
        {
            get => Content as TableView;
            set
            {
                Content = value;
                value.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            }
        }

        public int VisibleRowCount => View.Items.Count;

        /// <summary>
        /// A handle equals the visible index here. DevExpress keeps handles apart from visible
        /// indexes and gives group rows negative handles, so the two coincide only in this stub.
        /// </summary>
        public int GetRowHandleByVisibleIndex(int visibleIndex) => visibleIndex;

        /// <summary>
        /// Shows the row's details (the view's RowDetailsTemplate).
        /// </summary>
        public void ExpandMasterRow(int rowHandle) => SetDetailsVisibility(rowHandle, Visibility.Visible);

        public void CollapseMasterRow(int rowHandle) => SetDetailsVisibility(rowHandle, Visibility.Collapsed);

        /// <summary>
        /// Contains(column, text) over the view's bound columns, as SubstituteFilter leaves it.
        /// </summary>
        internal void ApplySearch()
        {
            var fields = View.Columns.OfType<DataGridBoundColumn>().Select(c => c.Binding).OfType<Binding>().Select(b => b.Path.Path);
            var e = new SubstituteFilterEventArgs { Filter = SearchControl.Criteria(View.SearchString, fields) };
            SubstituteFilter?.Invoke(this, e);
            View.Items.Filter = new ExpressionEvaluator(null, e.Filter, false).Fit;
        }

        private void SetDetailsVisibility(int rowHandle, Visibility visibility)
        {
            if (View.ItemContainerGenerator.ContainerFromIndex(rowHandle) is DataGridRow row) row.DetailsVisibility = visibility;
        }
    }

    /// <summary>
    /// The rows of a GridControl: a read-only DataGrid, every row realized so that master rows can be
    /// expanded; FocusedRowHandle is the selected index.
    /// </summary>
    public class TableView : DataGrid
    {
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(nameof(SearchString), typeof(string), typeof(TableView),
            new PropertyMetadata(null, (d, e) => (((TableView)d).Parent as GridControl)?.ApplySearch()));

        public TableView()
        {
            // Editing is always off here, while DevExpress's TableView allows editing by default
            // through AllowEditing.
            IsReadOnly = true;
            EnableRowVirtualization = false;
        }

        public string SearchString
        {
            get => (string)GetValue(SearchStringProperty);
            set => SetValue(SearchStringProperty, value);
        }

        public int FocusedRowHandle
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    /// <summary>
    /// Visible starts as the view's own verdict; it counts only when a handler sets Handled.
    /// </summary>
    public class TreeListNodeFilterEventArgs : EventArgs
    {
        public TreeListNodeFilterEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }

        public bool Visible { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// This carries no Node here, and the view raises it without one. DevExpress's
    /// TreeListNodeEventArgs names the node whose check state changed.
    /// </summary>
    public class TreeListNodeEventArgs : RoutedEventArgs
    {
    }

    /// <summary>
    /// Only reading is modelled here. Unlike DevExpress, there is no Column, IsGetData or
    /// IsSetData, so a handler cannot tell which unbound column is asking, and edited values are
    /// never handed back.
    /// </summary>
    public class TreeListUnboundColumnDataEventArgs : EventArgs
    {
        public TreeListUnboundColumnDataEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }

        public object Value { get; set; }
    }
}
