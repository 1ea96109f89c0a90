using System;
using System.Collections.Generic;
using SecurityAssessmentTool.Common;

namespace SecurityAssessmentTool.IndicatorsStore
{
    /// <summary>
    /// One security indicator of the configuration. Selected is the persisted selection; CustomIndicator marks a
    /// customer script. Permissions look like "AAD.GraphAPI/User.Read.All". ScriptPath is the indicator's script,
    /// relative to the configuration folder until the indicators are loaded; IsSigned tells whether its signature
    /// was verified.
    /// </summary>
    public class Indicator
    {
        public Guid UUID { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public int CategoryID { get; set; }
        public bool Selected { get; set; }
        public int Weight { get; set; }
        public Severity Severity { get; set; }
        public string LikelihoodOfCompromise { get; set; }
        public List<SecurityFramework> SecurityFrameworks { get; set; }
        public List<IndicatorsADType> Targets { get; set; }
        public List<string> Permissions { get; set; } = new List<string>();
        public bool CustomIndicator { get; set; }
        public string ScriptPath { get; set; }
        public bool IsSigned { get; set; }

        internal Indicator Copy()
        {
            return (Indicator)MemberwiseClone();
        }
    }

    /// <summary>
    /// Least severe first, so that ordering by descending value lists the most severe first.
    /// </summary>
    public enum Severity
    {
        Informational,
        Warning,
        Critical
    }

    /// <summary>
    /// A framework an indicator maps to, e.g. "ANSSI" with tags such as "vuln3_xxx".
    /// </summary>
    public class SecurityFramework
    {
        public string Name { get; set; }
        public List<string> Tags { get; set; }
    }
}
