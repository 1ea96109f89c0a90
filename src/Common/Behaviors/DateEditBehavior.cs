/*
 * Keeps an attack-window view model's day count, validation flags, error messages and date brushes
 * in step with a DateEdit. On each edit-value change, the handler calls the view model's own
 * calculation methods and writes their results back into its display properties.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool.Common.Behaviors
{
    public class DateEditBehavior : Behavior<DateEdit>
    {
        protected override void OnAttached()
        {
            AssociatedObject.EditValueChanged += EditValueChangedEventHandler;
        }

        private void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e)
        {
            // The handler is attached only to AssociatedObject, so sender and AssociatedObject are
            // the same editor and both casts reach the same view model. Any DataContext other than
            // AttackWindowViewModel is ignored.
            object dataContext = ((DateEdit)sender).DataContext;
            if (dataContext is AttackWindowViewModel)
            {
                ((AttackWindowViewModel)AssociatedObject.DataContext).NumberOfDaysSelected = (dataContext as AttackWindowViewModel).TotalDaysSelected();
                ((AttackWindowViewModel)AssociatedObject.DataContext).StartDateDisplayErrorMesage = (dataContext as AttackWindowViewModel).IsStartDateNotValid;
                ((AttackWindowViewModel)AssociatedObject.DataContext).StartDateErrorMessage = (dataContext as AttackWindowViewModel).GetStartDateErrorMessage();
                ((AttackWindowViewModel)AssociatedObject.DataContext).StartDateBrush = (dataContext as AttackWindowViewModel).GetStartDateBrushColor();
                ((AttackWindowViewModel)AssociatedObject.DataContext).EndDateDisplayErrorMesage = (dataContext as AttackWindowViewModel).IsEndDateNotValid;
                ((AttackWindowViewModel)AssociatedObject.DataContext).EndDateErrorMessage = (dataContext as AttackWindowViewModel).GetEndDateErrorMessage();
                ((AttackWindowViewModel)AssociatedObject.DataContext).EndDateBrush = (dataContext as AttackWindowViewModel).GetEndDateBrushColor();
            }
        }
    }
}
