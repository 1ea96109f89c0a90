/*
 * Serializable caption holder for navigation. SaveState returns this same instance rather than a
 * copy, and RestoreState copies only Caption, so a saved state follows later caption changes.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using SecurityAssessmentTool.Common;
using System;

namespace SecurityAssessmentTool.ViewModel
{
    [Serializable]
    public class NavigationItem : INavigationItem, ISupportState<NavigationItem>
    {
        public NavigationItem()
        {

        }
        public NavigationItem(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; set; }

        NavigationItem ISupportState<NavigationItem>.SaveState()
        {
            return this;
        }

        void ISupportState<NavigationItem>.RestoreState(NavigationItem state)
        {
            Caption = state.Caption;
        }
    }
}
