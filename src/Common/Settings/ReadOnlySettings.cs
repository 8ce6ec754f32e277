using System.IO;
using System.Xml;
using DomainModel.Core.Common.Utility;

namespace DomainModel.Core.Common.Settings {
    /// <summary>
    /// Settings read from an XML file beside the program: &lt;Settings&gt;&lt;Section&gt;&lt;Key&gt;value.
    /// </summary>
    public class ReadOnlySettings {
        protected XmlDocument m_settings;
        private string m_fileName;

        public ReadOnlySettings(string fileName) {
            InitializeSettings(fileName);
        }

        /// <summary>
        /// Loads the file (".xml" is added to a name without extension); a file not yet written
        /// starts as an empty document with a General section.
        /// </summary>
        protected void InitializeSettings(string fileName) {
            m_fileName = Path.GetExtension(fileName) == string.Empty ? fileName + ".xml" : fileName;
            m_settings = new XmlDocument();
            if (File.Exists(GetSettingsDocumentPath())) {
                m_settings.Load(GetSettingsDocumentPath());
            }
            else {
                m_settings.LoadXml("<Settings><General/></Settings>");
            }
        }

        public string LoadString(string section, string key, string defaultValue) {
            XmlElement sectionElement = m_settings.GetElementsByTagName(EscapeName(section))[0] as XmlElement;
            XmlNode setting = sectionElement == null ? null : sectionElement.GetElementsByTagName(EscapeName(key))[0];
            return setting == null ? defaultValue : setting.InnerText;
        }

        /// <summary>
        /// Gives the same name when applied again, as the settings manager escapes a name more
        /// than once on the way to the file.
        /// </summary>
        protected static string EscapeName(string name) {
            return XmlConvert.EncodeLocalName(XmlConvert.DecodeName(name));
        }

        protected string GetSettingsDocumentPath() {
            return FileAndPathFunctions.GetExecutingPath() + m_fileName;
        }

        protected XmlElement SettingsRoot {
            get { return m_settings.DocumentElement; }
        }
    }
}
