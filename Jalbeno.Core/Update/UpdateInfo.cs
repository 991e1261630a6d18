using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Jalbeno.Update.Config
{
    /// <summary>
    /// The update info file in the update location: &lt;UpdateInfo&gt;&lt;UpdateVersion&gt;1.2.3.4&lt;/UpdateVersion&gt;&lt;/UpdateInfo&gt;.
    /// </summary>
    public class UpdateInfo
    {
        public const string DefaultFileName = "UpdateInfo.xml";

        public Version UpdateVersion { get; set; }

        public static UpdateInfo LoadFromFile(string path, Encoding encoding)
        {
            var root = XDocument.Parse(File.ReadAllText(path, encoding)).Root;
            return new UpdateInfo { UpdateVersion = Version.Parse(root.Element(nameof(UpdateVersion)).Value.Trim()) };
        }
    }

    public static class PathTools
    {
        /// <summary>
        /// The path of the file in the directory. Only the requested name's last part is used, so that no
        /// name reaches a file outside the directory.
        /// </summary>
        public static string GetFilePathWithinDirectory(string directory, string fileName)
        {
            return Path.Combine(directory, Path.GetFileName(fileName ?? string.Empty));
        }
    }
}
