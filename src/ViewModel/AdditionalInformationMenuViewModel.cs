/*
 * Drives the additional-information menu. It listens for navigation in the Content region, tracks
 * the page that became active, and asks that page whether the menu should be shown. It also builds
 * and displays the About dialog. The subscription is made in the constructor on the default module
 * manager, so each instance reacts to every later page change.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using SecurityAssessmentTool.Common;
using System;
using System.Linq;
using System.Text;
using DevExpress.Mvvm;
using System.Windows;
using System.Reflection;
using SecurityAssessmentTool.Controls;
using MessageBoxCommon = SecurityAssessmentTool.Controls.MessageBoxCommon;
using SecurityAssessmentTool.Common.ViewModels;
using DevExpress.Mvvm.POCO;

namespace SecurityAssessmentTool.ViewModel
{
    [POCOViewModel]
    public class AdditionalInformationMenuViewModel : UpdatabilityViewModel
    {
        private PageViewModel selectedVm;

        public AdditionalInformationMenuViewModel()
        {
            ModuleManager.DefaultManager
               .GetEvents(Regions.Content)
               .Navigation += AdditionalInformationViewModel_Navigation;
        }

        public virtual PageViewModel SelectedViewModel
        {
            get
            {
                return selectedVm;
            }
            set
            {
                selectedVm = value;
                // A null page is stored but leaves ShowAdditionalInformationMenu at its previous
                // value. Only a non-null page recomputes it; for example, the EULA page returns
                // false.
                if (value != null)
                {
                    ShowAdditionalInformationMenu = selectedVm.CanShowAdditionalInformationMenu();
                }
            }
        }

        public virtual bool ShowAdditionalInformationMenu { get; set; }

        public virtual void About()
        {
            // The version comes from ConfigurationService at call time, and the links are written
            // as HTML anchor tags inside the text passed to the message box.
            var aboutMsg = new StringBuilder();
            aboutMsg.Append("Version: ");
            aboutMsg.AppendLine(ConfigurationService.GetPackageVersion());
            aboutMsg.AppendLine();
            aboutMsg.Append("Website: ");
            aboutMsg.AppendLine("<a href=\"https://www.assessment-tool.example/\">https://www.assessment-tool.example/</a>");
            aboutMsg.AppendLine();
            aboutMsg.Append("Customer and Partner support: ");
            aboutMsg.AppendLine("<a href=\"https://www.vendor.example/support/\">https://www.vendor.example/support/</a>");
            aboutMsg.AppendLine();
            aboutMsg.AppendLine("© 2022 Solbetec. All rights reserved. ");
            MessageBoxService.ShowDialog(aboutMsg.ToString(), "ABOUT", MessageBoxCommon.MessageBoxType.Information);
        }

        private void AdditionalInformationViewModel_Navigation(object sender, NavigationEventArgs e)
        {
            SelectedViewModel = (PageViewModel)e.NewViewModel;
        }
    }
}
