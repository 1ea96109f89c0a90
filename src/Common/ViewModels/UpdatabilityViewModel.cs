/*
 * Runs the check-for-update flow: it pings the update server, asks it for the latest PK version
 * for the current edition, and reports the outcome in a message box driven on the UI dispatcher.
 * The service instance and version results live in static members, so once a check has found the
 * same or a newer version, later checks on any instance answer from those cached values without
 * calling the server. Each server stage shows a loader dialog and creates a fresh
 * CancellationTokenSource that the dialog's Closed handler cancels. The button handlers detach
 * both events before acting; TRY AGAIN starts a new check on the thread pool and VIEW opens the
 * download link.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Solbetec;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Common.Services.UpdatabilityService;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.Controls.MessageBoxCommon;

namespace SecurityAssessmentTool.Common.ViewModels
{
    public class UpdatabilityViewModel
    {
        #region Public Fields

        /// <summary>
        /// Guards only the lazy creation of the shared service instance.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Created on first use from the configured URL and then shared by all instances for the
        /// rest of the process.
        /// </summary>
        private static IUpdatabilityService _updatabilityService = null;

        /// <summary>
        /// Latest version reported by the server; it is reset to null when fetching fails, so the
        /// next check asks the server again.
        /// </summary>
        public static string PKLastVersion { get; set; } = null;

        public static string CurrentVersion { get; set; } = null;

        /// <summary>
        /// Set just before the first server call and cleared in the finally block, so a check
        /// started meanwhile returns at once.
        /// </summary>
        private static bool IsAlreadyChecking { get; set; } = false;

        /// <summary>
        /// Filled together with Description only when the server reports a newer version, and kept
        /// until a later such check replaces them.
        /// </summary>
        private static Uri UriToLatestVersion { get; set; } = null;

        private static string Description { get; set; } = null;
        #endregion

        /// <summary>
        /// Replaced at the start of each server stage; the Closed handler cancels whichever source
        /// is current, aborting that stage's pending request.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Compared as System.Version with missing parts taken as zero, so "2.2" and "2.2.0" count
        /// as the same version.
        /// </summary>
        public bool IsRunnningLastVersion => PKLastVersion != null && CurrentVersion != null && FullVersion(CurrentVersion) == FullVersion(PKLastVersion);



        /// <summary>
        /// True only when the server's version is strictly greater; if the server reports an older
        /// version than the local one, neither this nor IsRunnningLastVersion holds, so nothing is
        /// shown and the next check goes to the server again.
        /// </summary>
        public bool IsNewerVersionFound => PKLastVersion != null && CurrentVersion != null && (IsNewer(PKLastVersion, CurrentVersion));


        #region PROTECTED_METHODS

        /// <summary>
        /// Creates the service under the lock so that concurrent first callers share one instance;
        /// ConfigurationService must be resolvable by then.
        /// </summary>
        protected IUpdatabilityService UpdatabilityService
        {
            get
            {

                lock (_lock)
                {
                    if (_updatabilityService == null)
                    {
                        _updatabilityService = new UpdatabilityService(ConfigurationService.GetSettings().UpdatabilityServiceUrl);
                    }
                    return _updatabilityService;
                }
            }
        }

        /// <summary>
        /// The DevExpress POCO lookup looks for these services in parent view models first and
        /// throws if none is registered.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IMessageBoxServiceCustom MessageBoxService => this.GetRequiredService<IMessageBoxServiceCustom>();

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IConfigurationService ConfigurationService => this.GetRequiredService<IConfigurationService>();

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual IEditionService EditionService => this.GetRequiredService<IEditionService>();

        #endregion

        #region COMMAND

        /// <summary>
        /// Cached results answer before the busy flag is set; otherwise the connectivity stage and
        /// the version stage run in that order, and a failure in either ends the check with its own
        /// dialog.
        /// </summary>
        public virtual async Task CheckForUpdatesAsync()
        {
            if (IsAlreadyChecking)
                return;

            if (IsRunnningLastVersion)
            {
                LastVersionInUseShowMessage();
                return;
            }

            if (IsNewerVersionFound)
            {
                NewerVersionFoundShowMessage();
                return;
            }


            IsAlreadyChecking = true;
            try
            {
                try
                {
                    // After ConfigureAwait(false) the code may resume off the UI thread, which is
                    // why every dialog call below goes through Dispatcher.Invoke.
                    await VerifyConnetionAsync().ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    Logger.TraceInfo("Operation was aborted by the user");
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxService.CloseDialog();
                    }));
                    return;
                }
                catch (Exception exception)
                {
                    Logger.TraceError(exception);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxService.MessageBoxClosed += MessageBoxService_MessageBoxClosed;
                        MessageBoxService.MessageBoxButtonClicked += MessageBoxService_CustomButtonClicked;
                        // The error dialog offers OK and TRY AGAIN, and whichever handler fires
                        // first detaches both.
                        MessageBoxService.UpdateShow("Error while checking for update.\nPlease check your internet connection and try again.", "CHECK FOR UPDATE", Buttons.OK_TryAgain, MessageBoxType.Error);
                    }));

                    return;
                }

                try
                {
                    await GetLastVersionFromWebServerAsync().ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    Logger.TraceInfo("Operation was aborted by the user");
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxService.CloseDialog();
                    }));
                    return;
                }
                catch (Exception exception)
                {
                    Logger.TraceError(exception);
                    // A version that failed the check, such as one that does not parse, is not
                    // kept for the next check.
                    PKLastVersion = null;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxService.MessageBoxClosed += MessageBoxService_MessageBoxClosed;
                        MessageBoxService.MessageBoxButtonClicked += MessageBoxService_CustomButtonClicked;
                        MessageBoxService.UpdateShow("Error while checking for update. Please try again.", "CHECK FOR UPDATE", Buttons.OK_TryAgain, MessageBoxType.Error);
                    }));
                    return;
                }

                // Runs on whichever thread the last await resumed on; the message methods marshal
                // their dialogs through the dispatcher.
                DisplayResultsToUser();
            }
            finally
            {
                IsAlreadyChecking = false;
            }
        }

        private void LastVersionInUseShowMessage()
        {

            // Pressing OK reaches MessageBoxService_CustomButtonClicked, which closes the dialog.
            MessageBoxService.MessageBoxButtonClicked += MessageBoxService_CustomButtonClicked;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBoxService.UpdateShow("Latest version is being used.", "CHECK FOR UPDATE", Buttons.OK, MessageBoxType.Information);
            }));
        }

        /// <summary>
        /// "2.2.1" is newer than "2.2", whose missing build part counts as zero.
        /// </summary>
        private bool IsNewer(string pKLastVersion, string currentVersion)
        {
            Version cloudVersion = FullVersion(pKLastVersion);
            Version localVersion = FullVersion(currentVersion);
            return (cloudVersion > localVersion);
        }

        private static Version FullVersion(string version)
        {
            Version parsed = new Version(version);
            return new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0), Math.Max(parsed.Revision, 0));
        }

        private void NewerVersionFoundShowMessage()
        {
            // With Description "Fixes" and CurrentVersion "2.1", the text reads "Fixes", a line
            // break, then "Current version: PK 2.1"; an empty description leaves only the second
            // line.
            StringBuilder newVersionFound = new StringBuilder();

            if (!string.IsNullOrEmpty(Description)) newVersionFound.AppendLine(Description);
            newVersionFound.Append("Current version: PK " + CurrentVersion);


            MessageBoxService.MessageBoxButtonClicked += MessageBoxService_CustomButtonClicked;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Editions that show the attack window get only OK; others get VIEW, which leads
                // to Navigate.
                if (EditionService.Edition.ShowAttackWindow)
                {
                    MessageBoxService.UpdateShow(newVersionFound.ToString(), "CHECK FOR UPDATE", Buttons.OK, MessageBoxType.Information);
                }
                else
                {
                    MessageBoxService.UpdateShow(newVersionFound.ToString(), "CHECK FOR UPDATE", Buttons.View, MessageBoxType.Information);
                }
            }));

        }

        /// <summary>
        /// Opens the stored link only when one exists, then closes the dialog either way.
        /// </summary>
        private void Navigate()
        {
            if (UriToLatestVersion != null)
            {
                SATCommonMethods.HyperlinkNavigate(UriToLatestVersion);
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBoxService.CloseDialog();
            }));
        }

        private void DisplayResultsToUser()
        {
            // The newer-version case is tested first; when the server version is older than the
            // local one, neither branch runs and no result dialog appears.
            if (IsNewerVersionFound)
            {
                NewerVersionFoundShowMessage();
            }
            else if (IsRunnningLastVersion)
            {
                LastVersionInUseShowMessage();
            }
        }

        /// <summary>
        /// Detaches both handlers so they do not fire for later dialogs, then cancels any pending
        /// server call; cts is null only before the first server stage has run.
        /// </summary>
        private void MessageBoxService_MessageBoxClosed(object sender, EventArgs e)
        {
            MessageBoxService.MessageBoxClosed -= MessageBoxService_MessageBoxClosed;
            MessageBoxService.MessageBoxButtonClicked -= MessageBoxService_CustomButtonClicked;
            cts?.Cancel();
        }

        private void MessageBoxService_CustomButtonClicked(object sender, EventArgs e)
        {
            MessageBoxService.MessageBoxClosed -= MessageBoxService_MessageBoxClosed;
            MessageBoxService.MessageBoxButtonClicked -= MessageBoxService_CustomButtonClicked;
            // A result other than TryAgain, OK or View only detaches the handlers; TryAgain runs
            // the whole check again without awaiting it.
            if (MessageBoxService.GetShowResult() == CustomMessageResult.TryAgain)
            {
                _ = Task.Run(async () =>
                {
                    await CheckForUpdatesAsync().ConfigureAwait(false);
                });
            }
            else if (MessageBoxService.GetShowResult() == CustomMessageResult.OK)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                  {
                      MessageBoxService.CloseDialog();
                  }));
            }

            else if (MessageBoxService.GetShowResult() == CustomMessageResult.View)
            {
                Navigate();
            }
        }
        /// <summary>
        /// The loader has no buttons, so closing it is the only way to cancel; the ping gets the
        /// token of the source created here.
        /// </summary>
        private async Task VerifyConnetionAsync()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBoxService.MessageBoxClosed += MessageBoxService_MessageBoxClosed;
                MessageBoxService.UpdateShow("Checking for internet connectivity...", "CHECK FOR UPDATE", Buttons.None, MessageBoxType.Loader);
            }));

            cts = new CancellationTokenSource();
            await UpdatabilityService.PingUpdateServerAsync(cts.Token).ConfigureAwait(false);
        }
        private async Task GetLastVersionFromWebServerAsync()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBoxService.MessageBoxClosed += MessageBoxService_MessageBoxClosed;
                MessageBoxService.UpdateShow("Checking if latest version is being used...", "CHECK FOR UPDATE", Buttons.None, MessageBoxType.Loader);
            }));

            cts = new CancellationTokenSource();
            // The local version is read before the server call, and the server receives it
            // together with the edition.
            CurrentVersion = ConfigurationService.GetPackageVersion();
            PKLastVersion = await UpdatabilityService.GetLastPKVersionAsync(EditionService.Edition, CurrentVersion, cts.Token).ConfigureAwait(false);
            if (IsNewerVersionFound)
            {
                Content notification = await UpdatabilityService.GetContentAsync(cts.Token).ConfigureAwait(false);
                // The link and description are fetched only for a newer version; a null or
                // malformed URL makes new Uri throw, and the caller's general catch clears
                // PKLastVersion and offers a retry.
                UriToLatestVersion = new Uri(notification.Url);
                Description = notification.Description;
            }

        }

        #endregion
    }
}
