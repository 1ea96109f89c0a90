/*
 * When a DevExpress text editor loses focus, this behavior refreshes the validation feedback for
 * one of three tenant fields on a TopologyViewModel. OnAttached subscribes the LostFocus handler
 * and OnDetaching removes it. The handler picks the field by the editor's Name, asks the view
 * model for that field's invalid flag, error message and brush, and writes them into the view
 * model's display properties, so feedback updates only when the user leaves the field.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using SecurityAssessmentTool.ViewModel;
using System.Windows;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class TextEditBehaviour : Behavior<TextEditBase>
    {
        protected override void OnAttached()
        {
            AssociatedObject.LostFocus += LostFocusEventHandler;
        }

        protected override void OnDetaching()
        {
            // Removing the handler stops the editor from calling into a behavior that has been
            // detached.
            AssociatedObject.LostFocus -= LostFocusEventHandler;
            base.OnDetaching();
        }

        private void LostFocusEventHandler(object sender, RoutedEventArgs e)
        {
            var dataContext = ((TextEditBase)sender).DataContext;
            // Editors bound to any other data context are ignored.
            if (dataContext is TopologyViewModel)
            {
                // The cases must match the editors' Name values exactly; an unmatched name falls
                // to default and changes nothing.
                switch (((TextEditBase)e.Source).Name)
                {
                    // For example, leaving TenantIdItem updates only the three TenantId display
                    // properties.
                    case "TenantIdItem":
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantIdDisplayErrorMesage = (dataContext as TopologyViewModel).IsTenantIdNotValid;
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantIdErrorMessage = (dataContext as TopologyViewModel).GetTenantIdErrorMessage();
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantIdBrush = (dataContext as TopologyViewModel).GetTenantIdBrushColor();
                        break;

                    case "TenantAppIdItem":
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantAppIdDisplayErrorMesage = (dataContext as TopologyViewModel).IsTenantAppIdNotValid;
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantAppIdErrorMessage = (dataContext as TopologyViewModel).GetTenantAppIdErrorMessage();
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantAppIdBrush = (dataContext as TopologyViewModel).GetTenantAppIdBrushColor();
                        break;

                    case "TenantAppSecretItem":
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantAppSecretDisplayErrorMesage = (dataContext as TopologyViewModel).IsTenantAppSecretNotValid;
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantAppSecretErrorMessage = (dataContext as TopologyViewModel).GetTenantAppSecretErrorMessage();
                        ((TopologyViewModel)AssociatedObject.DataContext).TenantAppSecretBrush = (dataContext as TopologyViewModel).GetTenantAppSecretBrushColor();
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
