/*
 * Runs a results store's selected indicators in sequence and records each outcome on its
 * ResIndicator. Initialize must come first: it merges the connection parameters with the settings'
 * base URLs and keeps the store and the opt-in choice. RunIndicators blocks while each script
 * runs. AbortRunningIndicators, called from another thread, shares isAborted and running with it
 * under runningLock, which stops the current script and marks the rest as aborted. Every indicator
 * reached ends with Completed, Failed or Aborted, and Fail or ToResult fills its result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Language;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec;
using Solbetec.PSSecurityIndicatorResult;

namespace SecurityAssessmentTool.PoSh
{
    public interface IPSHandlerSecurityIndicator
    {
        DateTime StartTime { get; }

        void Initialize(Dictionary<string, object> connectionParameters, IResultsStore store, ISettings settings, bool isOptInAllowed);

        void RunIndicators();

        void AbortRunningIndicators();
    }

    /// <summary>
    /// Runs the selected indicators of a results store, one after another, each script in a runspace of its own.
    /// A script gets those of the connection parameters and of the settings' base URLs that its param block
    /// declares, and its last output object (Status, Score, ResultMessage, Remediation, ResultObjects) becomes the
    /// indicator's result. Unsigned and custom scripts run only when opted in.
    /// </summary>
    public class PSHandlerSecurityIndicator : IPSHandlerSecurityIndicator
    {
        /// <summary>
        /// Guards isAborted and running, which the abort call and the running loop touch from
        /// different threads.
        /// </summary>
        private readonly object runningLock = new object();
        private Dictionary<string, object> parameters;
        private IResultsStore store;
        private bool isOptInAllowed;
        private bool isAborted;
        /// <summary>
        /// The instance currently invoking a script, or null between scripts, so an abort has
        /// something to stop only while a script runs.
        /// </summary>
        private PowerShell running;

        public DateTime StartTime { get; private set; }

        public void Initialize(Dictionary<string, object> connectionParameters, IResultsStore store, ISettings settings, bool isOptInAllowed)
        {
            // A copy of the caller's dictionary; the two URL keys overwrite any connection
            // parameters of the same name.
            parameters = new Dictionary<string, object>(connectionParameters)
            {
                ["AADLoginBaseUrl"] = settings.AADLoginBaseUrl,
                ["GraphBaseUrl"] = settings.GraphBaseUrl
            };
            this.store = store;
            this.isOptInAllowed = isOptInAllowed;
        }

        /// <summary>
        /// Returns when every selected indicator is in a completed state.
        /// </summary>
        public void RunIndicators()
        {
            StartTime = DateTime.UtcNow;
            // Only the selected indicators are run, in the order the store returns them.
            foreach (ResIndicator indicator in store.GetResultIndicators(true))
            {
                // After an abort, the remaining indicators are marked Aborted without being read
                // or started.
                if (isAborted)
                {
                    indicator.State = ExecutionState.Aborted;
                }
                else if (!isOptInAllowed && (indicator.CustomIndicator || !indicator.IsSigned))
                {
                    Fail(indicator, "The script is not signed, and running unsigned and custom scripts was not allowed.");
                }
                else
                {
                    Run(indicator);
                }
            }
        }

        /// <summary>
        /// Stops the running script; it and the indicators still waiting end as aborted.
        /// </summary>
        public void AbortRunningIndicators()
        {
            lock (runningLock)
            {
                isAborted = true;
                // BeginStop does not wait. The blocked EndInvoke in Run returns, and the Stopped
                // state check there marks the indicator Aborted.
                running?.BeginStop(null, null);
            }
        }

        private void Run(ResIndicator indicator)
        {
            indicator.State = ExecutionState.InProgress;
            try
            {
                string script = File.ReadAllText(indicator.ScriptPath);
                // The script is parsed before it runs, so syntax errors fail the indicator without
                // executing anything, and the param block can be read.
                ScriptBlockAst ast = Parser.ParseInput(script, out Token[] tokens, out ParseError[] errors);
                if (errors.Length > 0)
                {
                    throw new ParseException(errors);
                }

                using (PowerShell powerShell = PowerShell.Create().AddScript(script))
                {
                    // Only the names declared in the param block are bound, e.g. a script
                    // declaring $GraphBaseUrl gets that one value; a script without a param block
                    // gets no parameters.
                    foreach (string name in ast.ParamBlock?.Parameters.Select(p => p.Name.VariablePath.UserPath) ?? Enumerable.Empty<string>())
                    {
                        if (parameters.TryGetValue(name, out object value))
                        {
                            powerShell.AddParameter(name, value);
                        }
                    }

                    IAsyncResult invocation;
                    lock (runningLock)
                    {
                        // An abort that landed after the loop's check but before this lock is
                        // caught here, so the script is never started.
                        if (isAborted)
                        {
                            throw new PipelineStoppedException();
                        }
                        // Started under the lock, so an abort finds the script running and stops it.
                        invocation = powerShell.BeginInvoke();
                        running = powerShell;
                    }
                    // Blocks until the script ends or is stopped.
                    PSDataCollection<PSObject> output = powerShell.EndInvoke(invocation);
                    if (powerShell.InvocationStateInfo.State == PSInvocationState.Stopped)
                    {
                        throw new PipelineStoppedException();
                    }
                    // No output means no result object, so the first error record's text, if there
                    // is one, becomes the failure message.
                    if (output.Count == 0)
                    {
                        throw new InvalidOperationException(powerShell.Streams.Error.FirstOrDefault()?.ToString() ?? "The script returned no result.");
                    }
                    // Only the last output object counts; anything written earlier in the pipeline
                    // is ignored.
                    indicator.ExecutionResult = ToResult(output.Last());
                    indicator.State = ExecutionState.Completed;
                }
            }
            catch (PipelineStoppedException)
            {
                indicator.State = ExecutionState.Aborted;
            }
            catch (Exception ex)
            {
                Logger.TraceError("Indicator '" + indicator.Name + "' failed to run", ex);
                Fail(indicator, ex.Message);
            }
            finally
            {
                lock (runningLock)
                {
                    // Cleared under the lock so a later abort does not stop an instance that has
                    // already been disposed.
                    running = null;
                }
            }
        }

        private static void Fail(ResIndicator indicator, string message)
        {
            // Failed means the script did not produce a usable result; the Error status and
            // message are what the report then shows.
            indicator.ExecutionResult = new SecurityIndicatorResult { Status = ScriptStatus.Error, ResultMessage = message };
            indicator.State = ExecutionState.Failed;
        }

        private static SecurityIndicatorResult ToResult(PSObject output)
        {
            // A missing property yields null instead of throwing.
            Func<string, object> value = name => output.Properties[name]?.Value;
            object resultObjects = value("ResultObjects");
            // An unparsable, missing or Unknown status becomes Error. A Score that cannot be
            // converted throws, and Run's catch turns that into a failure.
            bool isStatus = Enum.TryParse(value("Status")?.ToString(), true, out ScriptStatus status) && status != ScriptStatus.Unknown;
            return new SecurityIndicatorResult
            {
                Status = isStatus ? status : ScriptStatus.Error,
                Score = LanguagePrimitives.ConvertTo<int>(value("Score")),
                ResultMessage = value("ResultMessage")?.ToString(),
                Remediation = value("Remediation")?.ToString(),
                ResultObjects = resultObjects == null ? null :
                    (LanguagePrimitives.GetEnumerable(resultObjects)?.Cast<object>() ?? new[] { resultObjects }).Select(PSObject.AsPSObject).ToArray()
            };
        }
    }
}
