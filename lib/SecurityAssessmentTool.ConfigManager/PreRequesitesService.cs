/*
 * Reads and sets the PowerShell execution policy, creating a new PowerShell instance for each
 * call. Setting uses the Process scope with -Force, so the change lasts only for the current
 * process.
 */
using System;
using System.Linq;
using System.Management.Automation;
using Solbetec;

namespace SecurityAssessmentTool.ConfigManager
{
    public interface IPreRequesitesService
    {
        string GetPowershellExecutionPolicy();

        bool SetPowershellExecutionPolicy(string policy);
    }

    /// <summary>
    /// Reads and sets the PowerShell execution policy of this process through PowerShell.
    /// </summary>
    public class PreRequesitesService : IPreRequesitesService
    {
        public string GetPowershellExecutionPolicy()
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                // The name of the effective policy, or null when the command returns no output.
                return powerShell.AddCommand("Get-ExecutionPolicy").Invoke().FirstOrDefault()?.ToString();
            }
        }

        public bool SetPowershellExecutionPolicy(string policy)
        {
            try
            {
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.AddCommand("Set-ExecutionPolicy").AddParameter("ExecutionPolicy", policy)
                        .AddParameter("Scope", "Process").AddParameter("Force").Invoke();
                    // Errors written without an exception also count as failure; a thrown
                    // exception is logged and returns false as well.
                    return !powerShell.HadErrors;
                }
            }
            catch (Exception ex)
            {
                Logger.TraceWarning("Failed to set the execution policy to " + policy, ex);
                return false;
            }
        }
    }
}
