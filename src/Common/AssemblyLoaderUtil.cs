using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Solbetec;

namespace SecurityAssessmentTool.Common
{
    public static class AssemblyLoaderUtil
    {
        /// <summary>
        /// Writes each named file into targetFolder from the embedded resource of source whose name ends with it. A
        /// name with no such resource is logged and skipped; without overwrite a file already there is kept.
        /// </summary>
        public static void CopyEmbeddedResource(List<string> fileNames, string targetFolder, Assembly source, bool overwrite)
        {
            Directory.CreateDirectory(targetFolder);
            var resourceNames = source.GetManifestResourceNames();
            foreach (var fileName in fileNames)
            {
                var resourceName = resourceNames.FirstOrDefault(r => r.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
                var targetPath = Path.Combine(targetFolder, fileName);
                if (resourceName == null)
                {
                    Logger.TraceWarning($"Embedded resource {fileName} not found in {source.GetName().Name}");
                    continue;
                }
                if (!overwrite && File.Exists(targetPath))
                {
                    continue;
                }
                using (var stream = source.GetManifestResourceStream(resourceName))
                using (var file = File.Create(targetPath))
                {
                    stream.CopyTo(file);
                }
            }
        }
    }
}
