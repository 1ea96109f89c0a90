/*
 * Code-behind of the attack window page that passes the date editors' popup and value-change
 * events, with their sender and arguments, to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using SecurityAssessmentTool.ViewModel;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// The attack-window page; its DataContext is the AttackWindowViewModel, which handles the date editors' events.
    /// </summary>
    public partial class AttackWindowView : UserControl
    {
        public AttackWindowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler casts DataContext. Any other type throws InvalidCastException, and a null
        /// DataContext throws NullReferenceException at the call, so the editors' events need the
        /// view model set first.
        /// </summary>
        private void PopupOpening(object sender, OpenPopupEventArgs e)
        {
            ((AttackWindowViewModel)DataContext).PopupOpening(sender, e);
        }

        private void StartDatePicker_PopupOpened(object sender, RoutedEventArgs e)
        {
            ((AttackWindowViewModel)DataContext).StartDatePicker_PopupOpened(sender, e);
        }

        private void PopupClosing(object sender, ClosingPopupEventArgs e)
        {
            ((AttackWindowViewModel)DataContext).PopupClosing(sender, e);
        }

        private void ButtonEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ((AttackWindowViewModel)DataContext).ButtonEdit_EditValueChanged(sender, e);
        }
    }
}
