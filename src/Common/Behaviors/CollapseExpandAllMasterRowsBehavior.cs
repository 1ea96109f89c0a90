/*
 * Expands or collapses every visible master row of a grid when a toolbar button is clicked. The
 * behavior attaches to a BarButtonItem, hooks ItemClick in OnAttached and unhooks it in
 * OnDetaching. TableView must be bound before the first click, because the grid is found by
 * walking up from that view through its visual parents. Type picks the direction, and in Collapse
 * mode the focused row is opened and kept open while every other visible row is closed.
 */
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class CollapseExpandAllMasterRowsBehavior : Behavior<BarButtonItem>
    {
        public static readonly DependencyProperty TableViewProperty = DependencyProperty.Register
            ("TableView", typeof(TableView), typeof(CollapseExpandAllMasterRowsBehavior), new PropertyMetadata(null));
        public TableView TableView
        {
            get { return (TableView)GetValue(TableViewProperty); }
            set { SetValue(TableViewProperty, value); }
        }
        
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register
            ("Type", typeof(ExpandCollapseType), typeof(CollapseExpandAllMasterRowsBehavior), new PropertyMetadata(default(ExpandCollapseType)));
        public ExpandCollapseType Type
        {
            get { return (ExpandCollapseType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
        
        private BarButtonItem Button => AssociatedObject;
        
        protected override void OnAttached()
        {
            base.OnAttached();
            Button.ItemClick += Button_Click;
        }

        protected override void OnDetaching()
        {
            Button.ItemClick -= Button_Click;
            base.OnDetaching();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Takes the first GridControl among the view's visual parents; ToList()[0] throws when
            // there is none, so the view must sit inside a GridControl when the button is clicked.
            var gridControl = LayoutTreeHelper.GetVisualParents(TableView).OfType<GridControl>().ToList()[0];

            if (Type == ExpandCollapseType.Collapse)
            {
                // Negative row handles are skipped, so only a focused row with a non-negative
                // handle is expanded before the others are closed.
                if (TableView.FocusedRowHandle >= 0)
                {
                    gridControl.ExpandMasterRow(TableView.FocusedRowHandle);
                }

                // Walks visible indices 0 to VisibleRowCount-1 and closes every row but the
                // focused one; with three visible rows and the second focused, rows one and three
                // close and row two stays open.
                for (int i = 0; i < gridControl.VisibleRowCount; ++i)
                {
                    var rowHandle = gridControl.GetRowHandleByVisibleIndex(i);
                    if (rowHandle != TableView.FocusedRowHandle)
                    {
                        gridControl.CollapseMasterRow(rowHandle);
                    }
                }
            }
            else if (Type == ExpandCollapseType.Expand)
            { 
                // Each visible index is first mapped to its row handle, because ExpandMasterRow
                // takes handles rather than visible positions.
                for (int i = 0; i < gridControl.VisibleRowCount; ++i)
                {
                    var rowHandle = gridControl.GetRowHandleByVisibleIndex(i);
                    gridControl.ExpandMasterRow(rowHandle);
                }
            }
        }
    }
}
