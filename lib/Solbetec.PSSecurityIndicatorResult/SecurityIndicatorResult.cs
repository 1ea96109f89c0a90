using System.Management.Automation;

namespace Solbetec.PSSecurityIndicatorResult
{
    /// <summary>
    /// What one indicator script returned: its status, score, the objects it found, and the texts shown for them.
    /// </summary>
    public class SecurityIndicatorResult
    {
        public ScriptStatus Status { get; set; }
        public int Score { get; set; }
        public PSObject[] ResultObjects { get; set; }
        public string Remediation { get; set; }
        public string ResultMessage { get; set; }
    }
}
