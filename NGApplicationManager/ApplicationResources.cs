using System;
using System.IO;
using System.Xml;

namespace NGApplicationManager
{
    /// <summary>
    /// The program's settings, read from the settings XML file that ships with this assembly.
    /// </summary>
    public class ApplicationResources
    {
        private XmlDocument _Settings = new XmlDocument();

        /// <summary>
        /// Loads the settings file; a missing file leaves every setting empty.
        /// </summary>
        internal ApplicationResources(string settingsFile)
        {
            if (File.Exists(settingsFile))
            {
                _Settings.Load(settingsFile);
            }
        }

        /// <summary>
        /// Returns the inner text of the node at the given XPath, or "" when there is no such node.
        /// A node marked type="path" holds a path relative to the program's folder: its full path
        /// is returned (an empty value gives the program's folder itself).
        /// </summary>
        public string GetSettingNode(string xpath)
        {
            XmlNode node = _Settings.SelectSingleNode(xpath);
            if (node == null)
            {
                return "";
            }

            string value = node.InnerText.Trim();
            XmlElement element = node as XmlElement;
            if (element != null && element.GetAttribute("type") == "path")
            {
                value = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, value));
            }
            return value;
        }
    }
}
