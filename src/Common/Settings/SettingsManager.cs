/*
 * Keeps application settings in XML files next to the executable: one file per profile, plus a
 * "profiles" file that records which profile is current. The static constructor first builds the
 * profiles manager and reads General/CurrentProfile, using "default" if it is absent. It then
 * builds the current manager for that profile and calls SetProfile, which reloads the profile
 * through the base InitializeSettings. Writes go into the inherited in-memory document m_settings
 * through AddSetting, and the whole document is then saved to disk. Primitives and strings are
 * stored as text, and other values as XmlSerializer output tagged with a type attribute.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Printing;
using DomainModel.Core.Common.Utility;
using DomainModel.Core.Common.Settings;

namespace DomainModel.Core.Common.Settings {
    public class SettingsManager : ReadOnlySettings, IDisposable {

        private static readonly SettingsManager s_settingsManager;
        private static readonly SettingsManager s_profileSettingsManager;

        static SettingsManager() {
            // Rename the old single settings file to the default profile's file before anything is
            // loaded, so the default profile picks up the existing values. An existing default
            // profile file is kept and the old file left in place.
            string oldSettingsPath = string.Format("{0}settings.xml", FileAndPathFunctions.GetExecutingPath());
            string newSettingsPath = string.Format("{0}default.xml", FileAndPathFunctions.GetExecutingPath());

            if (File.Exists(oldSettingsPath) && !File.Exists(newSettingsPath)) {
                File.Move(oldSettingsPath, newSettingsPath);
            }

            // The profiles manager must exist first, because its stored CurrentProfile value
            // decides which file the main manager loads.
            s_profileSettingsManager = new SettingsManager("profiles");

            string profile = s_profileSettingsManager.LoadString("General", "CurrentProfile", "default");

            s_settingsManager = new SettingsManager(profile);
            // SetProfile works on s_settingsManager, so it can only run after that field is
            // assigned on the line above.
            SetProfile(profile);
        }

        private SettingsManager(string fileName)  : base(fileName) {
            EnsureProfileSettingsDocExists(fileName);
        }

        public static SettingsManager Current {
            get { return s_settingsManager; }
        }

        public static SettingsManager ProfileSettings {
            get { return s_profileSettingsManager; }
        }

        public static void SetProfile(string profileName) {
            // A bare name such as "work" becomes "work.xml". A name that already has an extension,
            // such as "my.work", is left unchanged.
            if (Path.GetExtension(profileName) == string.Empty) {
                profileName += ".xml";
            }

            s_settingsManager.EnsureProfileSettingsDocExists(profileName);
            s_settingsManager.InitializeSettings(profileName);
            // The name is stored without its extension, so the next start reads "work" and builds
            // the same file name again. SaveSetting writes the profiles file to disk at once.
            s_profileSettingsManager.SaveSetting("CurrentProfile", Path.GetFileNameWithoutExtension(profileName));
        }

        public void SaveSetting(string key, object value) {
            SaveSetting("General", key, value);
        }

        public void SaveSetting(string section, string key, object value) {
            // Section and key are used as element names, so both pass through EscapeName before
            // any lookup.
            section = EscapeName(section);
            key = EscapeName(key);

            AddSetting(section, key, value);
            // Each call rewrites the entire settings file, not just the changed value.
            Save();
        }

        public void RemoveSetting(string section, string key) {
            section = EscapeName(section);
            key = EscapeName(key);

            XmlElement sectionElement = null;

            // GetElementsByTagName searches every descendant, so the first element with that name
            // anywhere in the document is treated as the section.
            XmlNodeList nodes = m_settings.GetElementsByTagName(section);

            if (nodes.Count > 0) {
                sectionElement = nodes[0] as XmlElement;

                nodes = sectionElement.GetElementsByTagName(key);

                if (nodes.Count > 0) {
                    // Only the first matching key element is removed. If the section is missing,
                    // the method returns without saving; if the key is missing, it still saves.
                    sectionElement.RemoveChild(nodes[0]);
                }
            }
            else return;

            Save();
        }

        private void Save() {
            // Nothing is written while no document is loaded.
            if (m_settings != null) { m_settings.Save(GetSettingsDocumentPath()); }
        }

        private void EnsureProfileSettingsDocExists(string profileName) {
            // The path is the executable's folder plus the profile name, and ".xml" is added when
            // the name has no extension.
            string profile = string.Format("{0}{1}",FileAndPathFunctions.GetExecutingPath(),profileName);
            if (Path.GetExtension(profile) == string.Empty) {
                profile += ".xml";
            }

            // An existing file is never overwritten; only a missing one gets the empty skeleton
            // with a Settings root and a General section.
            if (!File.Exists(profile)) {
                XmlDocument doc = new XmlDocument();
                XmlElement settings = doc.CreateElement("Settings");
                doc.AppendChild(settings);
                XmlElement generalSection = doc.CreateElement("General");
                settings.AppendChild(generalSection);
                doc.Save(profile);
            }

        }


        private void AddSetting(string section, string key, object value) {
            section = EscapeName(section);
            key = EscapeName(key);         

            XmlElement sectionElement = null;
            
            XmlNodeList nodes = m_settings.GetElementsByTagName(section);

            // A missing section is created under SettingsRoot. An existing key element is reused,
            // so saving the same key again replaces its value rather than duplicating it.
            if (nodes.Count == 0) {
                sectionElement = CreateNewSection(section);
            }
            else {
                sectionElement = nodes[0] as XmlElement;
            }

            nodes = sectionElement.GetElementsByTagName(key);

            XmlElement settingElement;

            if (nodes.Count > 0) {
                settingElement = nodes[0] as XmlElement;
            }
            else {
                settingElement = m_settings.CreateElement(key);
                sectionElement.AppendChild(settingElement);
            }

            // This attribute is appended at the end for every branch. Appending an attribute with
            // the same name replaces the old one.
            XmlAttribute isObjAttribute = m_settings.CreateAttribute("isObject");

            if (value.GetType().IsPrimitive || value is string) {
                if (!value.GetType().IsEnum) {
                    isObjAttribute.Value = "false";
                    settingElement.InnerText = value.ToString();
                }
                else {
                    XmlAttribute valueTypeAttribute = m_settings.CreateAttribute("type");
                    valueTypeAttribute.Value = value.GetType().AssemblyQualifiedName;
                    isObjAttribute.Value = "true";

                    //Serialize value
                    MemoryStream stream = SerializeValue(value);
                    stream.Position = 0;

                    StreamReader reader = new StreamReader(stream);
                    string xmlValue = reader.ReadToEnd();
                    reader.Close();


                    XmlDocument valueDoc = new XmlDocument();
                    valueDoc.LoadXml(xmlValue);

                    XmlElement importElement = valueDoc.ChildNodes[1] as XmlElement;

                    XmlNode objectNode = m_settings.CreateElement(importElement.Name, importElement.NamespaceURI);

                    objectNode.InnerXml = importElement.InnerXml;

                    settingElement.RemoveAll();
                    settingElement.Attributes.Append(valueTypeAttribute);
                    settingElement.AppendChild(objectNode);
                }
            }
            else {
                XmlAttribute valueTypeAttribute = m_settings.CreateAttribute("type");
                // The assembly-qualified type name is recorded so that a reader can choose the
                // type to deserialize with.
                valueTypeAttribute.Value = value.GetType().AssemblyQualifiedName;
                isObjAttribute.Value = "true";

                //Serialize value
                MemoryStream stream = SerializeValue(value);
                // Serialize leaves the stream at its end, so it must be rewound before it is read
                // back as text.
                stream.Position = 0;

                StreamReader reader = new StreamReader(stream);
                string xmlValue = reader.ReadToEnd();
                reader.Close();


                XmlDocument valueDoc = new XmlDocument();
                valueDoc.LoadXml(xmlValue);

                // XmlSerializer output begins with an XML declaration, so child 0 is the
                // declaration and child 1 is the root element of the value.
                XmlElement importElement = valueDoc.ChildNodes[1] as XmlElement;

                // A node from another XmlDocument cannot be appended directly, so a new element
                // owned by m_settings is created and the inner XML is copied into it.
                XmlNode objectNode = m_settings.CreateElement(importElement.Name, importElement.NamespaceURI);

                objectNode.InnerXml = importElement.InnerXml;

                // RemoveAll clears the old children and attributes, so a previous value and its
                // type do not remain.
                settingElement.RemoveAll();
                settingElement.Attributes.Append(valueTypeAttribute);
                settingElement.AppendChild(objectNode);
            }

            settingElement.Attributes.Append(isObjAttribute);
        }

        private MemoryStream SerializeValue(object value) {
            MemoryStream stream = new MemoryStream(1024);

            if (value is Color) {
                Color color = (Color)value;
                // A Color is stored as an "A:R:G:B" string; opaque red, for example, becomes
                // "255:255:0:0". The type attribute still names Color, because AddSetting takes
                // the type from the original value.
                value = string.Format("{0}:{1}:{2}:{3}",color.A,color.R,color.G,color.B);
            }

            XmlSerializer serializer = new XmlSerializer(value.GetType());

            serializer.Serialize(stream, value);

            return stream;
        }

        private XmlElement CreateNewSection(string section) {
            section = EscapeName(section);

            XmlElement sectionElement = m_settings.CreateElement(section);
            SettingsRoot.AppendChild(sectionElement);

            return sectionElement;
        }

        private void InitNewSettingsDoc() {
            m_settings = new XmlDocument();

            XmlElement settings = m_settings.CreateElement("Settings");
            m_settings.AppendChild(settings);

            XmlElement generalSection = m_settings.CreateElement("General");
            settings.AppendChild(generalSection);

            // The in-memory settings are replaced with an empty skeleton, which is saved over the
            // current file at once.
            m_settings.Save(GetSettingsDocumentPath());  
        }

        // Implementation of Dispose pattern.
        private void Dispose(bool disposing) {
            // Both Dispose and the finalizer save the current document; the disposing flag is not
            // consulted.
            Save();
        }

        #region IDisposable Members

        public void Dispose() {
            Dispose(true);
            // After an explicit Dispose, the finalizer is suppressed so the document is not saved
            // a second time.
            GC.SuppressFinalize(this);
        }

        ~SettingsManager() {
            Dispose(false);
        }

        #endregion

    }
}
