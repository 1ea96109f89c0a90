/*
 * Backs the licence-agreement page. It loads the agreement HTML from an embedded resource, lets
 * Next proceed only once the agree box is ticked, and keeps the additional-information menu
 * hidden. Initialize shows the main window. When custom indicators are not included and some
 * indicator scripts failed the signature check, it asks the user whether to continue or exit.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.Controls;
using MessageBoxCommon = SecurityAssessmentTool.Controls.MessageBoxCommon;
using SecurityAssessmentTool.IndicatorsStore;
using Solbetec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace SecurityAssessmentTool.ViewModel
{
    [POCOViewModel]
    public  class EULAViewModel : PageViewModel, INavigationSupportNext
    {
        /// <summary>
        /// Loaded through the static reader below each time an instance is constructed.
        /// </summary>
        public virtual string EULAHtmlContent { get; set; } = GetFileContent(@"Solbetec EULA.htm");

        protected EULAViewModel() : base(PageType.EULA)
        {
          
        }

        public virtual bool IsAgreeCheckBoxChecked { get; set; }

        public static EULAViewModel Create()
        {
            return ViewModelSource.Create(() => new EULAViewModel());
        }

        /// <summary>
        /// Returning false makes AdditionalInformationMenuViewModel hide its menu while this page
        /// is active.
        /// </summary>
        public override bool CanShowAdditionalInformationMenu()
        {
            return false;
        }

        public void Next() 
        {
            Logger.TraceInfo("Agree button pressed");
            GoToNextPage(); 
        }

        public bool CanNext() 
        { 
            return IsAgreeCheckBoxChecked;
        }
        
        protected override void Initialize()
        {
            Logger.TraceInfo("Initialize EULA view");

            var unsignedScriptsNames = ConfigurationService.UnsignedScriptsNames;
            ConfigurationService.GetLicenseEdition();

            Application.Current.MainWindow.Show();
            if (!ConfigurationService.IsCustomIndicatorsFeatureIncluded && unsignedScriptsNames?.Count > 0)
            {
                DisplayCustomIndicatorsErrorMsg(unsignedScriptsNames);
            }
        }

        private static string GetFileContent(string inFilename)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The resource is matched by name suffix, ignoring case, since manifest names carry a
            // namespace prefix. SingleOrDefault throws if two names match; with no match the name
            // is null and GetManifestResourceStream throws.
            var resourceName = assembly.GetManifestResourceNames().SingleOrDefault( 
                r => r.EndsWith(inFilename, StringComparison.CurrentCultureIgnoreCase));

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream, Encoding.Default))
            {
                return reader.ReadToEnd();
            }
        }
   
        private void DisplayCustomIndicatorsErrorMsg(List<String> unsignedScriptsNames)
        {
            // Each failing script name goes on its own line as the dialog's detail text. Continue
            // closes the dialog and stays on this page; any other result, Exit included, shuts the
            // application down.
            string message = string.Join("\n", unsignedScriptsNames);
            var result = MessageBoxService.ShowDialog("Failed to verify the signature of the following security indicator(s):", "SIGNATURE VALIDATION ERROR", MessageBoxCommon.Buttons.Exit_Continue, MessageBoxCommon.MessageBoxType.OptIn, message);
            if (result == MessageBoxCommon.CustomMessageResult.Continue)
            {
                Logger.TraceDebug("Failed to verify the signature of indicator(s). User chose to continue");
                MessageBoxService.CloseDialog();
            }
            else
            {
                Logger.TraceDebug("Failed to verify the signature of indicator(s). User chose to exit");
                Application.Current?.Shutdown();
            }

        }
    }
}
