/*
 * Expands or collapses all nodes of a tree list when a standard WPF Button is clicked, and applies
 * the same action to any accordion controls found among the view's visual children. The Click
 * handler is hooked in OnAttached and removed in OnDetaching. TreeListView must be bound before a
 * click, and Type selects the direction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Accordion;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class CollapseExpandAllNodesBehavior : Behavior<Button>
    {
        public static readonly DependencyProperty TreeListViewProperty = DependencyProperty.Register("TreeListView", typeof(TreeListView), typeof(CollapseExpandAllNodesBehavior), new PropertyMetadata(null));
        public TreeListView TreeListView
        {
            get { return (TreeListView)GetValue(TreeListViewProperty); }
            set { SetValue(TreeListViewProperty, value); }
        }

        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(ExpandCollapseType), typeof(CollapseExpandAllNodesBehavior), new PropertyMetadata(default(ExpandCollapseType)));
        public ExpandCollapseType Type
        {
            get { return (ExpandCollapseType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        private Button Button => AssociatedObject;

        protected override void OnAttached()
        {
            base.OnAttached();
            Button.Click += Button_Click;
        }

        protected override void OnDetaching()
        {
            Button.Click -= Button_Click;
            base.OnDetaching();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Accordions are gathered on each click, so ones added to the view later are also
            // included. When the list is empty, only the tree nodes change.
            List<AccordionControl> accordionControls = LayoutTreeHelper.GetVisualChildren(TreeListView).OfType<AccordionControl>().ToList();

            // A Type that is neither Collapse nor Expand leaves both the tree and the accordions
            // unchanged.
            if (Type == ExpandCollapseType.Collapse)
            {
                TreeListView.CollapseAllNodes();
                accordionControls.ForEach(x => x.CollapseAll());
            }
            else if (Type == ExpandCollapseType.Expand)
            {
                TreeListView.ExpandAllNodes();
                accordionControls.ForEach(x => x.ExpandAll());
            }
        }
    }
}
