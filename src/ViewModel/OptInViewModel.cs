/*
 * Backs the wizard page where the user chooses whether custom, unsigned indicator scripts may run
 * alongside built-in ones. Initialize builds a display message from
 * ConfigurationService.UnsignedScriptsNames and resets the choice to built-in only. Next stores
 * the decision in ConfigurationService.IsOptInAllowed. When the user opts in, it first checks the
 * PowerShell execution policy through a prerequisites service, which may try to switch the policy
 * to Bypass. If that check fails, Next shows a dialog and moves on only when the user answers OK.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.ConfigManager;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using Solbetec;
using SecurityAssessmentTool.Controls;

namespace SecurityAssessmentTool.ViewModel
{
    /// <summary>
    /// With this attribute, ViewModelSource generates a subclass at runtime, which is why the
    /// constructor is protected and instances come from Create.
    /// </summary>
    [POCOViewModel]
    public class OptInViewModel : PageViewModel, INavigationSupportNext, INavigationSupportPrevious
    {

        #region Fields

        public string UnsignedIndicatorsTopString { get; } = "The following indicators do not have a valid digital signature. These may be custom scripts or scripts that have been modified.";
        public string OptInWarningMessage { get; } = "Warning! These indicators have not been vetted by Solbetec. Use at your own risk.";
        /// <summary>
        /// Holds markup rather than plain text: names are joined with &lt;br/&gt; breaks and tabs
        /// become &amp;nbsp; entities, as built in Initialize.
        /// </summary>
        public virtual string UnsighnedIndicatorsMessage { get; set; }
        private bool builtInChecked;
        /// <summary>
        /// Initialize sets this to true, but Next reads only OptInChecked.
        /// </summary>
        public virtual bool BuiltInChecked
        {
            get { return builtInChecked; }
            set
            {
                builtInChecked = value;
                this.RaisePropertyChanged(d => d.BuiltInChecked);
            }
        }

        private bool optInChecked;
        public virtual bool OptInChecked
        {
            get { return optInChecked; }
            set
            {
                optInChecked = value;
                this.RaisePropertyChanged(d => d.OptInChecked);
            }
        }
        #endregion

        #region Constructors

        protected OptInViewModel() : base(PageType.OptIn) { }

        /// <summary>
        /// Creating the instance through ViewModelSource gives the generated subclass, so the
        /// virtual properties get change notification; calling new directly would not.
        /// </summary>
        public static OptInViewModel Create()
        {
            return ViewModelSource.Create(() => new OptInViewModel());
        }

        #endregion


        #region Methods

        public void Back()
        {
            GoToPrevPage();
        }

        public bool CanBack()
        {
            return true;
        }

        /// <summary>
        /// Next is always enabled; the opt-in outcome is decided inside Next, not here.
        /// </summary>
        public bool CanNext()
        {
            return true;
        }

        public void Next()
        {
            if (OptInChecked)
            {
                Logger.TraceDebug("User chose to OptIn");
                if (!IsOptInAllowed(new PreRequesitesService()))
                {
                    // Set to false before the dialog, so opt-in stays disabled whether the user
                    // stays on the page or continues.
                    ConfigurationService.IsOptInAllowed = false;

                    // Any result other than OK keeps the user on this page; OK continues to the
                    // next page with opt-in disabled.
                    if (MessageBoxService.ShowDialog("PurpleKnight cannot run custom indicators \ndue to insufficient script execution rights", "INSUFFICIENT PERMISSIONS", Controls.MessageBoxCommon.Buttons.OK, Controls.MessageBoxCommon.MessageBoxType.OptInFailed) != Controls.MessageBoxCommon.CustomMessageResult.OK)
                    {
                        return;
                    }

                    Logger.TraceDebug("OptIn is not allowed. User chose to continue");
                }
                else {
                    ConfigurationService.IsOptInAllowed = true;
                    Logger.TraceDebug("OptIn is allowed. User chose to continue");
                }
            }
            else
            {
                Logger.TraceDebug("User chose to continue without OptIn");
                // Cleared explicitly so an earlier opt-in decision does not carry over when the
                // user comes back and declines.
                ConfigurationService.IsOptInAllowed = false;
            }

            GoToNextPage();
        }

        #endregion


        #region Initialize methods
        protected override void Initialize()
        {
            Logger.TraceInfo("Initialize Opt-In view");
            // Example: names "A" and "\tB" become "A<br/>&nbsp;×8B": each newline turns into a
            // break and each tab into eight non-breaking spaces. An empty list gives an empty
            // message.
            var unsignedScriptsNames = string.Join("\n", ConfigurationService.UnsignedScriptsNames);
            var unsignedScriptsNamesWithNewLines = Regex.Replace(unsignedScriptsNames, @"\n", "<br/>");
            UnsighnedIndicatorsMessage = Regex.Replace(unsignedScriptsNamesWithNewLines, @"\t", "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
            BuiltInChecked = true;
            OptInChecked = false;
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns true at once for Bypass or Unrestricted. Otherwise it tries to set Bypass and
        /// returns false if the setter reports failure. If the setter succeeds, it re-reads the
        /// policy and checks it again, so success depends on the policy actually read back, not
        /// only on the setter's result.
        /// </summary>
        private bool IsOptInAllowed(IPreRequesitesService preRequesitesService)
        {
            var powershellPolicy = preRequesitesService.GetPowershellExecutionPolicy();
            Logger.TraceDebug($"Current execution policy :{powershellPolicy}");
            // List.Contains compares strings exactly and case-sensitively, so a policy read back
            // as "bypass" would not match.
            var allowedPolicies = new List<string>() {"Bypass", "Unrestricted"};

            if (allowedPolicies.Contains(powershellPolicy))
            {
                return true;
            }

            var stepBypassResult = preRequesitesService.SetPowershellExecutionPolicy("Bypass");
            Logger.TraceDebug($"Changing execution policy from {powershellPolicy} to Bypass returned {stepBypassResult}");
            if (!stepBypassResult)
            {
                return false;
            }

            var powershellPolicyStep2 = preRequesitesService.GetPowershellExecutionPolicy();
            return allowedPolicies.Contains(powershellPolicyStep2);
        }

        #endregion
    }
}
