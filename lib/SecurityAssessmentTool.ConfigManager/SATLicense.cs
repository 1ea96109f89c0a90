using System;
using System.IO;
using Newtonsoft.Json;

namespace SecurityAssessmentTool.ConfigManager
{
    /// <summary>
    /// The licence file: the edition it grants, by name, and the file's version.
    /// </summary>
    public class SATLicense
    {
        public string Edition { get; set; }
        public string Version { get; set; }

        public static SATLicense Load(string filePath)
        {
            return JsonConvert.DeserializeObject<SATLicense>(File.ReadAllText(filePath));
        }
    }

    /// <summary>
    /// The version of the installed package, as System.Version reads it back.
    /// </summary>
    public class PackageVersion
    {
        private readonly Version version;

        public PackageVersion(Version version)
        {
            this.version = version;
        }

        public override string ToString()
        {
            return version.ToString();
        }
    }
}
