namespace SecurityAssessmentTool.ConfigManager
{
    /// <summary>
    /// The settings that an indicators run reads: the attack window bounds and the Azure AD sign-in and Graph base
    /// URLs that the scripts call.
    /// </summary>
    public interface ISettings
    {
        int AttackWindowDefaultNumOfDays { get; }
        int AttackWindowMaxNumOfDays { get; }
        string AADLoginBaseUrl { get; }
        string GraphBaseUrl { get; }
    }

    /// <summary>
    /// The settings file. MaxNumScriptResultsInReport is how many result objects an indicator shows in the report
    /// before they go to an appendix.
    /// </summary>
    public class Settings : ISettings
    {
        public int AttackWindowDefaultNumOfDays { get; set; }
        public int AttackWindowMaxNumOfDays { get; set; }
        public int MaxNumScriptResultsInReport { get; set; }
        public string UpdatabilityServiceUrl { get; set; }
        public string AADLoginBaseUrl { get; set; } = "https://login.microsoftonline.com";
        public string GraphBaseUrl { get; set; } = "https://graph.microsoft.com";
    }

    /// <summary>
    /// The inner settings file: the feature flags, and how many runs were started, kept in the same file.
    /// </summary>
    public class InnerSettings
    {
        public FeatureFlags FeatureFlags { get; set; } = new FeatureFlags();
        public int NumberOfExecutions { get; set; }
    }

    public class FeatureFlags
    {
        public bool CustomIndicators { get; set; }
        public bool AllowAzureCredentials { get; set; }
    }
}
