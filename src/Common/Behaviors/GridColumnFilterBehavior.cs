/*
 * Filters a tree list on one field by the value picked in a ComboBoxEdit. On each
 * EditValueChanged, the handler builds a criteria string of the form [FieldName] = 'value' and
 * assigns it to the bound TreeListControl's FilterString. The handler is hooked in OnAttached and
 * removed in OnDetaching.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class GridColumnFilterBehavior : Behavior<ComboBoxEdit>
    {
        public static readonly DependencyProperty TreeListControlProperty = DependencyProperty.Register
            ("TreeListControl", typeof(TreeListControl), typeof(GridColumnFilterBehavior), new PropertyMetadata(null));
        public TreeListControl TreeListControl
        {
            get { return (TreeListControl)GetValue(TreeListControlProperty); }
            set { SetValue(TreeListControlProperty, value); }
        }

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register
            ("FieldName", typeof(string), typeof(GridColumnFilterBehavior), new PropertyMetadata(null));
        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        private ComboBoxEdit ComboBoxEdit => AssociatedObject;
        
        protected override void OnAttached()
        {
            base.OnAttached();
            ComboBoxEdit.EditValueChanged += ComboBoxEdit_EditValueChanged;
        }

        protected override void OnDetaching()
        {
            ComboBoxEdit.EditValueChanged -= ComboBoxEdit_EditValueChanged;
            base.OnDetaching();
        }
        
        private void ComboBoxEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // While TreeListControl is unbound, value changes have no effect.
            if (TreeListControl == null)
            {
                return;
            }
            
            var filterString = string.Empty;
            // A null selection skips building a criterion, and the empty string is assigned as the
            // filter.
            if (e.NewValue != null)
            {
                // Single quotes are doubled so the value stays inside the quoted literal;
                // FieldName Status with value it's gives [Status] = 'it''s'.
                filterString = $"[{FieldName}] = '{e.NewValue.ToString().Replace("'", "''")}'";
            }
            
            TreeListControl.FilterString = filterString;
        }
    }
}
