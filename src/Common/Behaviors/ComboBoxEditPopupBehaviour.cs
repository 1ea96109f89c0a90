/*
 * Moves the drop-down popup of a ComboBoxEdit a few pixels to the left each time it opens. The
 * PopupOpened handler is hooked in OnAttached and removed in OnDetaching.
 */
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Popups;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class ComboBoxEditPopupBehaviour : Behavior<ComboBoxEdit>
    {
        private ComboBoxEdit ComboBoxEdit => AssociatedObject;
        
        protected override void OnAttached()
        {
            ComboBoxEdit.PopupOpened += ComboBoxEdit_PopupOpened;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            ComboBoxEdit.PopupOpened -= ComboBoxEdit_PopupOpened;
        }

        private void ComboBoxEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            var popupBaseEdit = sender as PopupBaseEdit;
            var child = ((IPopupContentOwner)sender).Child;
            // The popup is looked up through the editor that raised the event, so one behavior
            // class serves every combo box it is attached to.
            EditorPopupBase popup = PopupBaseEditHelper.GetPopup(popupBaseEdit);

            // The editor named ForestComboBox gets an offset of -3; every other editor gets -2.
            if (popupBaseEdit.Name.Equals("ForestComboBox"))
            {
                popup.HorizontalOffset = -3;
            }
            else
            {
                popup.HorizontalOffset = -2;
            }
        }
    }
}
