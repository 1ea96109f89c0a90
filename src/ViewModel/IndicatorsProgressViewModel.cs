/*
 * Runs the selected security indicators and shows their live progress, grouped by category, before
 * moving on to the next page. On navigation, Initialize builds the category and indicator rows
 * from the configured results store. It then starts one background session per configured
 * environment: AD, AAD and, when both are set, Hybrid. Each session raises events for state
 * changes, completion and failure. The handlers marshal onto the UI dispatcher to update rows,
 * totals, percentage and elapsed time. Once every session reports Completed, the view model moves
 * to the next page; Abort and window closing instead tell every session to abort.
 */
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Navigation;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.Controls;
using SecurityAssessmentTool.Helpers;
using SecurityAssessmentTool.Helpers.Session;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec;
using Solbetec.Extensions;
using Solbetec.PSSecurityIndicatorResult;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SecurityAssessmentTool.Controls.MessageBoxCommon;

namespace SecurityAssessmentTool.ViewModel
{
    /// <summary>
    /// DevExpress ViewModelSource builds a runtime subclass of this type, which is why the
    /// constructor is protected and the virtual properties raise change notifications without
    /// explicit setters.
    /// </summary>
    [POCOViewModel]
    public class IndicatorsProgressViewModel : PageViewModel, INavigationSupportNext
    {
        /// <summary>
        /// Shared base for both grid row kinds, with IsCategory telling category rows apart from
        /// indicator rows.
        /// </summary>
        public class IndicatorProgressItemBase: INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public string Name { get; set; }
            public bool IsCategory { get; set; }
          
            /// <summary>
            /// CallerMemberName fills in the calling property's name, so setters can call this with
            /// no argument.
            /// </summary>
            protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Category row whose Indicators list holds its indicator rows; the passed, failed and
        /// running counts are derived from those rows.
        /// </summary>
        public class IndicatorProgressItem : IndicatorProgressItemBase
        {
            private int completedCnt;
            private int passedCount;
            private int failedCount;
            private int runningCount;

            public IndicatorProgressItem()
            {
                IsCategory = true;
            }
            public int ID { get; set; }
            /// <summary>
            /// Setting CompletedCnt recomputes the three status counts from the child rows. For
            /// example, children with 2 Success, 1 Failed, 1 FailedToRun and 1 Running give
            /// PassedCount 2, FailedCount 2 and RunningCount 1.
            /// </summary>
            public int CompletedCnt { 
                get 
                {
                    return completedCnt;
                } 
                set 
                {
                    completedCnt = value;
                    // With a null or empty Indicators list the status counts keep their previous
                    // values, and only CompletedCnt changes.
                    if (Indicators != null && Indicators.Count > 0)
                    {
                        PassedCount = IndicatorProgressVmHelper.GetIndicatorsCountByStatus(Indicators, IndicatorProgressStatus.Success);
                        // FailedCount includes both indicators that ran and failed and indicators
                        // that could not run.
                        FailedCount = IndicatorProgressVmHelper.GetIndicatorsCountByStatus(Indicators, IndicatorProgressStatus.Failed) + 
                            IndicatorProgressVmHelper.GetIndicatorsCountByStatus(Indicators, IndicatorProgressStatus.FailedToRun);
                        RunningCount = IndicatorProgressVmHelper.GetIndicatorsCountByStatus(Indicators, IndicatorProgressStatus.Running);
                    }

                    NotifyPropertyChanged();
                } 
            }
            /// <summary>
            /// TotalCnt raises no change notification, so the UI does not see later assignments.
            /// </summary>
            public int TotalCnt { get; set; }
            public int PassedCount { get {
                    {
                        return passedCount;
                    }
                }
                set { 
                    passedCount = value;
                    NotifyPropertyChanged();
                    }
                    }
            public int FailedCount 
            { 
                get => failedCount;
                set
                {
                    failedCount = value; 
                    NotifyPropertyChanged();
                }
            }
            public int RunningCount 
            { 
                get => runningCount;
                set
                {
                    runningCount = value; 
                    NotifyPropertyChanged();
                }
            }
            public List<IndicatorProgressSubItem> Indicators { get; set; }
        }
     
        /// <summary>
        /// Indicator row, matched to incoming state events by UUID.
        /// </summary>
        public class IndicatorProgressSubItem : IndicatorProgressItemBase
        {
            
            IndicatorProgressStatus? state;

            public IndicatorProgressSubItem()
            {
                IsCategory = false;
            }
            public Guid UUID { get; set; }
            /// <summary>
            /// State stays null until the first state event arrives for this indicator.
            /// </summary>
            public IndicatorProgressStatus? State
            {
                get => state; set
                {
                    state = value;
                    NotifyPropertyChanged();
                }
            }            
        }
        /// <summary>
        /// The lock is static, so it serializes state updates from every session across all
        /// instances of this view model.
        /// </summary>
        private static readonly object UpdateStateLock = new object();
        /// <summary>
        /// One entry per started session; the completion, abort and totals logic iterate over this
        /// list.
        /// </summary>
        private List<IndicatorsRunningSession> indicatorsRunningSessionsList;
        private IndicatorProgressVmHelper helper;
        private DispatcherTimer timer;
        /// <summary>
        /// Taken from the first session's StartTime when the run starts, and used by the timer tick
        /// to compute the elapsed time.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Sets the idle state, so CanRunIndicators is true and CanAbort is false until the first
        /// indicator event.
        /// </summary>
        protected IndicatorsProgressViewModel() : base(PageType.IndicatorsProgress)
        {
            helper = new IndicatorProgressVmHelper();
            StatusText = "Running";
            IndicatorProgressState = IndicatorProgressState.None;
            IndicatorStates = Enum.GetNames(typeof(IndicatorProgressStatus)).ToList();
            // Registers with the module manager so that leaving the page detaches the session
            // handlers and stops the timer.
            ModuleManager.DefaultManager.GetEvents(this).NavigatedAway += IndicatorProgressViewModel_NavigatedAway;
        }

        /// <summary>
        /// Detaches the handlers so that session events arriving after navigation no longer update
        /// this page or trigger navigation, stops the timer and closes any open message box.
        /// </summary>
        private void IndicatorProgressViewModel_NavigatedAway(object sender, NavigationEventArgs e)
        {
            foreach (var session in indicatorsRunningSessionsList)
            {
                session.SessionCompleted -= IndicatorsSession_ExecutionCompleted;
                session.SessionIndicatorStateChanged -= IndicatorsSession_IndicatorStateChanged;
            }
            timer?.Stop();
            MessageBoxService.CloseDialog();
        }
        public ObservableCollectionCore<IndicatorProgressItem> Items { get; set; }

        /// <summary>
        /// Names of all IndicatorProgressStatus values, in declaration order.
        /// </summary>
        public List<string> IndicatorStates
        {
            get;
            set;
        }

        public virtual IndicatorProgressState IndicatorProgressState { get; set; }

        public virtual int TotalCount { get; set; }

        public virtual IndicatorProgressStatus? SelectedStatusFilter { get; set; }

        public virtual TimeSpan ElapsedTime { get; set; }

        public virtual int ElapsedTimeHours { get; set; }
        public virtual string StatusText { get; set; }

       
        /// <summary>
        /// A computed property with no setter, so its change notification is raised by hand in the
        /// state-changed handler.
        /// </summary>
        public virtual int TotalReportResultCompleted
        {
            get
            {
                return GetAllReportsCompletedCount();
            }
        }

        public virtual int CompletedPercentage
        {
            get
            {
                // Division by zero is avoided by dividing by 1 when nothing is selected. The
                // result is truncated: for example, 37 completed of 120 gives 30.83, which becomes
                // 30.
                int total = TotalCount == 0 ? 1 : TotalCount;
                return (int)(TotalReportResultCompleted / (double)total * 100);
            }
        }

        /// <summary>
        /// Instances must come from here so that the generated POCO subclass, not this base type,
        /// is used.
        /// </summary>
        public static IndicatorsProgressViewModel Create()
        {
            return ViewModelSource.Create(() => new IndicatorsProgressViewModel());
        }

        public void Next()
        {
            GoToNextPage();
        }

        /// <summary>
        /// Next is never enabled as a command; moving forward happens only through
        /// CompleteExecution calling GoToNextPage.
        /// </summary>
        public bool CanNext()
        {
            return false;
        }

        /// <summary>
        /// True only while idle, before the first indicator event moves the state to InProgress.
        /// </summary>
        public bool CanRunIndicators()
        {
            return IndicatorProgressState == IndicatorProgressState.None;
        }

        /// <summary>
        /// Asks for confirmation, showing the completed and total counts. It then switches to the
        /// Aborting state and aborts every session. The page advances only later, once each session
        /// reports completion through CompleteExecution.
        /// </summary>
        public void Abort()
        {
            try
            {
                var totalCount = TotalCount;
                var totalCompleted = GetAllReportsCompletedCount();

                string message = string.Format(Resources.UserMessages.AbortTestsRunConfirmationMessage,
                    totalCompleted,
                    totalCount);

                // The timer tick keeps updating the elapsed time in the Aborting state, until
                // CompleteExecution stops it.
                if (MessageBoxService.ShowDialog(message, "STOP NOTIFICATION", Buttons.Yes_No, MessageBoxType.Warning) == CustomMessageResult.Yes)
                {
                    StatusText = "Cancelling";
                    IndicatorProgressState = IndicatorProgressState.Aborting;
                    Logger.TraceDebug("Aborting..");
                    AbortAllSessions();
                }
            }
            catch (Exception ex)
            {
                // On an error, shows it and calls CompleteExecution, which navigates only if all
                // sessions are already Completed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBoxService.ShowDialog(ex.Message, "Error", MessageBoxType.Error);
                    CompleteExecution();
                });
            }
        }

        public bool CanAbort()
        {
            return IndicatorProgressState == IndicatorProgressState.InProgress;
        }

        /// <summary>
        /// Returns true to keep the window open. While a run is in progress, answering Yes detaches
        /// the handlers, aborts the sessions and allows closing; answering No keeps the window
        /// open. Outside a run, closing is always allowed.
        /// </summary>
        public virtual bool AvoidWindowClosing()
        {
            //send abort signal to script in case uses user goes back.
            if (IndicatorProgressState == IndicatorProgressState.InProgress)
            {
                // Detaching before aborting means the sessions' completion events can no longer
                // trigger navigation while the window closes.
                if (MessageBoxService.ShowDialog(Resources.UserMessages.AvoidWindowCloseDuringScriptsExecution, "Warning", Buttons.Yes_No, MessageBoxType.Warning) == CustomMessageResult.Yes)
                {
                    foreach (var session in indicatorsRunningSessionsList)
                    {
                        session.SessionCompleted -= IndicatorsSession_ExecutionCompleted;
                        session.SessionIndicatorStateChanged -= IndicatorsSession_IndicatorStateChanged;
                    }
                    AbortAllSessions();
                    return false;
                }
                else return true;
            }
            else return false;
        }

        protected override void OnNavigated(object sender, NavigationEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// Runs on each navigation to this page. It replaces the session list, rebuilds Items and
        /// starts fresh sessions.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                // TotalCount is reset here because StartIndicatorsRunningSession adds each new
                // session's selected counts to it.
                TotalCount = 0;
                indicatorsRunningSessionsList = new List<IndicatorsRunningSession>();

                // Items is built from the configured store's selected categories and indicators
                // before the sessions below are started, since their state changes update it.
                Items = helper.BuildDataItems(
                    ResultsService.GetStoreByAdType(ConnectionService.GetConfiguredAdType()).GetResultCategories(true), 
                    ResultsService.GetStoreByAdType(ConnectionService.GetConfiguredAdType()).GetResultIndicators(true)
                );

                StatusText = "Running";
                IndicatorProgressState = IndicatorProgressState.None;
                // Dispatch timer to update elapsed time.
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background, UpdateElapsedTime_Tick, System.Windows.Threading.Dispatcher.CurrentDispatcher);

                // AD runs when a forest is selected and AAD runs when a tenant is set. Hybrid is
                // started only when both are present.
                if (ConnectionService.GetSelectedForestName() != null)
                {
                    IndicatorsRunningSession adRunningSession = CreateADIndicatorsRunningSession();
                    if (adRunningSession != null) { indicatorsRunningSessionsList.Add(adRunningSession); }
                }
                if (ConnectionService.GetTenantId() != null)
                {
                    IndicatorsRunningSession aadRunningSession = CreateAADIndicatorsRunningSession();
                    if (aadRunningSession != null) { indicatorsRunningSessionsList.Add(aadRunningSession); }
                    // Hybrid is added after AAD, so with both configured the list order is AD,
                    // AAD, Hybrid.
                    if (ConnectionService.GetSelectedForestName() != null)
                    {
                        IndicatorsRunningSession hybridRunningSession = CreateHybridIndicatorsRunningSession();
                        if (hybridRunningSession != null) { indicatorsRunningSessionsList.Add(hybridRunningSession); }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error, stops the timer and reports the message. Any sessions already added
                // keep running.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    timer?.Stop();
                    MessageBoxService.ShowDialog("Error occured: " + ex.Message, "Error", MessageBoxType.Error);
                    return;
                });
            }
        }

        /// <summary>
        /// Builds the on-premises parameters: forest, the selected domains as an array, and the
        /// attack-window bounds.
        /// </summary>
        private IndicatorsRunningSession CreateADIndicatorsRunningSession()
        {
            Dictionary<string, object> connectionParameters = new Dictionary<string, object>();
            connectionParameters.Add("ForestName", ConnectionService.GetSelectedForestName());
            connectionParameters.Add("DomainNames", ConnectionService.GetSelectedDomains().ToArray());
            connectionParameters.Add("StartAttackWindow", AttackWindowService.GetStartDate());
            connectionParameters.Add("EndAttackWindow", AttackWindowService.GetEndDate());

            return StartIndicatorsRunningSession(IndicatorsADType.AD, connectionParameters);
        }

        /// <summary>
        /// Builds the cloud parameters: the attack-window bounds plus the tenant ID and app
        /// credentials from ConnectionService.
        /// </summary>
        private IndicatorsRunningSession CreateAADIndicatorsRunningSession()
        {
            Dictionary<string, object> connectionParameters = new Dictionary<string, object>();
            connectionParameters.Add("StartAttackWindow", AttackWindowService.GetStartDate());
            connectionParameters.Add("EndAttackWindow", AttackWindowService.GetEndDate());
            connectionParameters.Add("TenantId", ConnectionService.GetTenantId());
            connectionParameters.Add("TenantAppId", ConnectionService.GetTenantAppId());
            connectionParameters.Add("TenantAppSecret", ConnectionService.GetTenantAppSecret());

            return StartIndicatorsRunningSession(IndicatorsADType.AAD, connectionParameters);
        }

        /// <summary>
        /// Hybrid receives the union of the AD and AAD parameters under the same keys.
        /// </summary>
        private IndicatorsRunningSession CreateHybridIndicatorsRunningSession()
        {
            Dictionary<string, object> connectionParameters = new Dictionary<string, object>();
            connectionParameters.Add("ForestName", ConnectionService.GetSelectedForestName());
            connectionParameters.Add("DomainNames", ConnectionService.GetSelectedDomains().ToArray());
            connectionParameters.Add("StartAttackWindow", AttackWindowService.GetStartDate());
            connectionParameters.Add("EndAttackWindow", AttackWindowService.GetEndDate());
            connectionParameters.Add("TenantId", ConnectionService.GetTenantId());
            connectionParameters.Add("TenantAppId", ConnectionService.GetTenantAppId());
            connectionParameters.Add("TenantAppSecret", ConnectionService.GetTenantAppSecret());

            return StartIndicatorsRunningSession(IndicatorsADType.Hybrid, connectionParameters);
        }

        /// <summary>
        /// Sums completed counts across sessions, treating a session with no ReportResult yet as 0.
        /// </summary>
        private int GetAllReportsCompletedCount()
        {
            int res = 0;
            foreach (var session in indicatorsRunningSessionsList)
            {
                res += session.ReportResult == null ? 0 : session.ReportResult.CompletedCount;
            }
            return res;
        }

        /// <summary>
        /// Uses the results store for the given AD type. It creates, wires up and starts a session
        /// only when that store returns indicators; otherwise it returns null and the caller skips
        /// it.
        /// </summary>
        private IndicatorsRunningSession StartIndicatorsRunningSession(IndicatorsADType type, Dictionary<string, object> connectionParameters)
        {
            IndicatorsRunningSession indicatorsRunningSession = null;

            var resultsStore = ResultsService.GetStoreByAdType(type);

            var indicators = resultsStore.GetResultIndicators(true);
            if (indicators.Count > 0)
            {
                indicatorsRunningSession = new IndicatorsRunningSession(connectionParameters, resultsStore, ConfigurationService.GetSettings(), new PSHandlerSecurityIndicator());
                // Both the standard and custom selected totals feed TotalCount, which is the
                // denominator of CompletedPercentage.
                TotalCount += indicatorsRunningSession.ResultsStore.GetTotalResult().TotalSelectedCount;
                TotalCount += indicatorsRunningSession.ResultsStore.GetCustomTotalResult().TotalSelectedCount;
                indicatorsRunningSession.SessionCompleted += IndicatorsSession_ExecutionCompleted;
                indicatorsRunningSession.SessionRunningFailed += IndicatorsSession_ExecutionFailed;
                indicatorsRunningSession.SessionIndicatorStateChanged += IndicatorsSession_IndicatorStateChanged;
                // RunIndicators runs on a thread-pool task and is not awaited. Its events may
                // therefore arrive off the UI thread, which is why the handlers go through
                // Application.Current.Dispatcher.
                Task.Run(() => indicatorsRunningSession.RunIndicators(ConfigurationService.IsOptInAllowed));
            }
            return indicatorsRunningSession;
        }

        /// <summary>
        /// Timer callback on the dispatcher; it updates only while running or aborting, so other
        /// states leave the displayed time unchanged.
        /// </summary>
        private void UpdateElapsedTime_Tick(object sender, EventArgs e)
        {
            if (IndicatorProgressState == IndicatorProgressState.InProgress || IndicatorProgressState == IndicatorProgressState.Aborting)
            {
                ElapsedTime = DateTime.UtcNow - startTime;
                // Whole hours are shown separately because TimeSpan formatting wraps hours at a
                // day; for example, 1 h 45 min gives 1 and 26 h gives 26.
                ElapsedTimeHours = (int)Math.Floor(ElapsedTime.TotalHours);
            }
        }

        /// <summary>
        /// Called whenever one of the indicators execution state is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IndicatorsSession_IndicatorStateChanged(object sender, IndicatorStateChangedEventArgs e)
        {
            // The lock plus synchronous Invoke applies one session's update to the rows before
            // another's. The category is found by CategoryID and the row by UUID.
            lock (UpdateStateLock)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var item = Items.FirstOrDefault(x => x.ID == e.Indicator.CategoryID);
                    var subItem = item.Indicators.FirstOrDefault(i => i.UUID.Equals(e.Indicator.UUID));
                    // When the event carries no execution result, ScriptStatus.Unknown is passed,
                    // and the helper maps it together with the session state to a row status.
                    subItem.State = helper.GetStatus(e.State, e.Indicator?.ExecutionResult?.Status ?? ScriptStatus.Unknown);
                    // Only completion events advance the category count, and that setter also
                    // refreshes the category's passed, failed and running counts.
                    if (e.IsCompletedState)
                        item.CompletedCnt++;
                    Logger.TraceInfo($"'{subItem.Name}' is {subItem.State} category completed count: {item.CompletedCnt} completed count:{e.TotalCompletedCount}");
                });
            }

            // The first state event of a run is what marks the run as started; later events see
            // InProgress and skip this step.
            if (IndicatorProgressState == IndicatorProgressState.None)
            {
                RunStarted();
            }

            // These properties are computed or otherwise not notified automatically, so bindings
            // refresh only through these explicit notifications.
            this.RaisePropertyChanged(d => d.Items);
            this.RaisePropertyChanged(d => d.TotalReportResultCompleted);
            this.RaisePropertyChanged(d => d.CompletedPercentage);
        }

        /// <summary>
        /// A failure in any session is treated as fatal: the timer stops, the error is shown with
        /// exit instructions, and the application shuts down after the dialog.
        /// </summary>
        private void IndicatorsSession_ExecutionFailed(object sender, IndicatorSessionFailedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                timer?.Stop();
                string message = e.Error + Environment.NewLine + Resources.UserMessages.ExitWithOkButtonInstruction;
                MessageBoxService.ShowDialog(message, "Error", Buttons.OK, MessageBoxType.Error);
                Application.Current.Shutdown();
                return;
            });
        }

        //Updates the UI ( IndicatorsProgressViewModel ) that the script has began execution.
        private void RunStarted()
        {
            // Switches to InProgress, which enables Abort and the elapsed-time updates. The clock
            // starts from the first session in the list, and failures here are only logged, so
            // indicator processing continues.
            try
            {
                IndicatorProgressState = IndicatorProgressState.InProgress;
                // With AD and AAD both configured, the AD session's StartTime is used.
                startTime = indicatorsRunningSessionsList.FirstOrDefault().StartTime;
                timer.IsEnabled = true;
                ConfigurationService.ExecutionStarted();
            }
            catch (Exception ex)
            {
                Logger.TraceWarning("Failed to execute:" + ex.ToLogFormat());
            }
        }

        /// <summary>
        /// Called whenever execution has completed, in every case.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResutlsStore_ExecutionCompleted(object sender, EventArgs e)
        {
            // Takes the same static lock as the state handler before marshalling to the UI thread
            // to evaluate completion.
            lock (UpdateStateLock)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CompleteExecution();
                    return;
                });
            }
        }

        /// <summary>
        /// Raised by each session as it finishes; CompleteExecution decides whether the run as a
        /// whole is over.
        /// </summary>
        private void IndicatorsSession_ExecutionCompleted(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CompleteExecution();
                return;
            });
        }

        /// <summary>
        /// Acts only once every session is Completed. For example, with three sessions, the first
        /// two completion events change nothing, and the third sets Completed, disables Abort,
        /// stops the timer and navigates.
        /// </summary>
        private void CompleteExecution()
        {
            if (AllSessionsCompleted())
            {
                Logger.TraceDebug("AllSessionsCompleted..");
                IndicatorProgressState = IndicatorProgressState.Completed;
                this.RaiseCanExecuteChanged(c => c.Abort());
                this.timer.Stop();
                GoToNextPage();
            }
        }

        /// <summary>
        /// Checks every session instead of stopping at the first incomplete one, so each unfinished
        /// state is logged. An empty list counts as all completed.
        /// </summary>
        private bool AllSessionsCompleted()
        {
            bool allCompleted = true;
            foreach (var session in indicatorsRunningSessionsList)
            {
                if (session.IndicatorProgressState != IndicatorProgressState.Completed)
                {
                    Logger.TraceDebug($"found session with state = {session.IndicatorProgressState}");
                    allCompleted = false;
                }
            } 
            return allCompleted;
        }

        /// <summary>
        /// Only requests the abort; the final state change comes through each session's completion
        /// event.
        /// </summary>
        private void AbortAllSessions()
        {
            foreach (var session in indicatorsRunningSessionsList)
            {
                session.Abort();
            }
        }
    }
}
