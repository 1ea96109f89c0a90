using System;
using System.IO;
using System.Xml.Serialization;

namespace SecurityAssessmentTool.ConfigManager
{
    /// <summary>
    /// The tenant and application of AzureCredentials.xml.
    /// </summary>
    public class AADTenantCredentials
    {
        public string TenantID { get; set; }
        public string AppID { get; set; }
        public string AppSecret { get; set; }
    }

    public class XmlDeserializer<T>
    {
        public T GetContentFromFile(string filePath)
        {
            using (Stream stream = File.OpenRead(filePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    public static class FileSystemHelper
    {
        /// <summary>
        /// The folder under the application's folder; an absolute path stays as it is.
        /// </summary>
        public static string GetFullFolderPath(string folderName, bool createIfNotExists)
        {
            string path = Path.Combine(AppContext.BaseDirectory, folderName);
            if (createIfNotExists)
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
