using System.IO;
using System.Xml.Serialization;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// What an increment backup must know to restore the version file, kept as
    /// BackVersionTemp\BackUpInfo.xml inside the backup.
    /// </summary>
    public class BackInfo
    {
        /// <summary>
        /// Folder that holds fileversion.xml and filelist.xml.
        /// </summary>
        public string FileVersionPath { get; set; }

        public string Serialize()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(BackInfo)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static BackInfo Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (BackInfo)new XmlSerializer(typeof(BackInfo)).Deserialize(reader);
            }
        }
    }
}
