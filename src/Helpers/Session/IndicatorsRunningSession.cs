/*
 * Runs a session of security indicators through a handler and relays results-store events to the
 * session's own listeners. RunIndicators validates and initializes, which subscribes to the
 * store's events. If the store returns no indicators, it completes at once; otherwise it marks the
 * session in progress and starts the handler, reporting a start failure through
 * SessionRunningFailed. Store events then drive the state: ExecutionCompleted sets Completed and
 * raises SessionCompleted, while IndicatorStateChanged updates the completed count on ReportResult
 * and forwards the event. Abort stops the handler unless the session has already completed.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.Common;
using Solbetec.Extensions;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.Helpers.Session
{
    public class IndicatorsRunningSession 
    {
        private readonly IPSHandlerSecurityIndicator psHandler;
        private readonly ISettings settings;
        private readonly Dictionary<string, object> connectionParameters;

        public IndicatorsRunningSession(Dictionary<string, object> parameters, IResultsStore store, ISettings settings, IPSHandlerSecurityIndicator psHandlerSecurityIndicator)
        {
            // A new session starts in None until RunIndicators moves it to InProgress or
            // Completed.
            this.IndicatorProgressState = IndicatorProgressState.None;
            this.ResultsStore = store;
            this.psHandler = psHandlerSecurityIndicator;
            this.settings = settings;
            this.connectionParameters = parameters;
        }

        public event EventHandler<IndicatorStateChangedEventArgs> SessionIndicatorStateChanged;
        public event EventHandler SessionCompleted;
        public event EventHandler<IndicatorSessionFailedEventArgs> SessionRunningFailed;

        public IndicatorProgressState IndicatorProgressState { get; set; }
        public virtual ReportResult ReportResult { get; set; }
        public IResultsStore ResultsStore { get; set; }
        
        /// <summary>
        /// Read from the handler, so it reflects whatever start time the handler holds.
        /// </summary>
        public DateTime StartTime => psHandler.StartTime;

        public void Initialize(bool isOptInAllowed)
        {
            if (ResultsStore == null || settings == null)
            {
                throw new ArgumentException("Indicators Session store and settings must be provided");
            }

            if (!connectionParameters.HasItems())
            {
                throw new ArgumentException("Indicators Session parameters must be provided");
            }

            if (psHandler == null)
            {
                throw new ArgumentException("Indicators Session PSHandler is null");
            }
            // ReportResult is assigned before the store events are subscribed, because the
            // progress handler writes into it on every state change.
            ReportResult = ResultsStore.GetTotalResult();
            psHandler.Initialize(connectionParameters, ResultsStore, settings, isOptInAllowed);
            ResultsStore.ExecutionCompleted += ResutlsStore_ExecutionCompleted;
            ResultsStore.IndicatorStateChanged += ResutlsStore_IndicatorStateChanged;
        }

        public void Start()
        {
            psHandler.RunIndicators();
        }

        public void Abort()
        {
            // After completion Abort does nothing. It removes only the progress subscription, so a
            // later ExecutionCompleted still marks the session Completed.
            if (IndicatorProgressState != IndicatorProgressState.Completed)
            {
                ResultsStore.IndicatorStateChanged -= ResutlsStore_IndicatorStateChanged;
                psHandler.AbortRunningIndicators();
            }
        }

        public void RunIndicators(bool isOptInAllowed)
        {
            Initialize(isOptInAllowed);
            // When this query returns no indicators, completion is signalled directly without
            // starting the handler, so the state goes from None straight to Completed.
            if (ResultsStore.GetResultIndicators(true, false, false).Count == 0)
            {
                // Called with null event args, which the handler does not read.
                ResutlsStore_ExecutionCompleted(this, null);
            }
            else
            {
                // InProgress is set before Start, so a completion event raised during the run
                // replaces it with Completed.
                IndicatorProgressState = IndicatorProgressState.InProgress;
                try
                {
                    Start();
                }
                catch (Exception ex)
                {
                    // Only the exception message is passed on. The exception is not rethrown, and
                    // the state stays InProgress.
                    if (SessionRunningFailed != null)
                    {
                        SessionRunningFailed(this, new IndicatorSessionFailedEventArgs()
                        {
                            Error = ex.Message
                        });
                    }
                }
            }
        }

        private void ResutlsStore_ExecutionCompleted(object sender, EventArgs e)
        {
            IndicatorProgressState = IndicatorProgressState.Completed;
            SessionCompleted?.Invoke(this, null);
        }

        private void ResutlsStore_IndicatorStateChanged(object sender, IndicatorStateChangedEventArgs e)
        {
            // The store's running total replaces the count rather than adding to it, e.g. a report
            // of 7 completed sets CompletedCount to 7.
            ReportResult.CompletedCount = e.TotalCompletedCount;
            SessionIndicatorStateChanged?.Invoke(this, e);
        }
    }
}
