using System;
using System.IO;
using System.Xml;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// Reads and writes the &lt;appSettings&gt; of Appsetting.config beside the executable.
    /// </summary>
    internal static class AppconfigManager
    {
        private static string ConfigFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Appsetting.config"); }
        }

        /// <summary>
        /// A missing file or key gives the default.
        /// </summary>
        internal static string GetAppSetting(string key, string defaultValue)
        {
            if (!File.Exists(ConfigFile)) return defaultValue;
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigFile);
            XmlElement node = FindSetting(doc, key);
            return node == null ? defaultValue : node.GetAttribute("value");
        }

        /// <summary>
        /// A missing key, or a value that is not a whole number, gives the default.
        /// </summary>
        internal static int GetAppSetting(string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetAppSetting(key, string.Empty), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Adds or replaces the key and saves the file.
        /// </summary>
        internal static void SetAppSetting(string key, string value)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(ConfigFile)) doc.Load(ConfigFile);
            else doc.AppendChild(doc.CreateElement("appSettings"));

            XmlElement node = FindSetting(doc, key);
            if (node == null)
            {
                node = doc.CreateElement("add");
                node.SetAttribute("key", key);
                doc.SelectSingleNode("//appSettings").AppendChild(node);
            }
            node.SetAttribute("value", value);
            doc.Save(ConfigFile);
        }

        private static XmlElement FindSetting(XmlDocument doc, string key)
        {
            foreach (XmlElement node in doc.SelectNodes("//appSettings/add"))
            {
                if (node.GetAttribute("key") == key) return node;
            }
            return null;
        }
    }
}
