/*
 * Swaps the DevExpress combo box's edit strategy for one that ignores Left and Right arrow presses
 * with no modifier keys during autocomplete navigation. All other keys are handed to the base
 * strategy unchanged.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;

namespace SecurityAssessmentTool.Common
{
    public class ComboBoxEditEx : DevExpress.Xpf.Editors.ComboBoxEdit
    {
        protected override DevExpress.Xpf.Editors.EditStrategyBase CreateEditStrategy()
        {
            return new ComboBoxEditStrategyEx(this);
        }

    }

    public class ComboBoxEditStrategyEx : ComboBoxEditStrategy
    {

        public ComboBoxEditStrategyEx(ComboBoxEdit editor) : base(editor)
        {

        }

        public override void ProcessAutoCompleteNavKey(System.Windows.Input.KeyEventArgs e)
        {
            // Only bare arrows are dropped, so with Shift, Ctrl or Alt held the base handling
            // still runs.
            if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None && (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right))
            {
                return;
            }

            base.ProcessAutoCompleteNavKey(e);
        }
    }
}
