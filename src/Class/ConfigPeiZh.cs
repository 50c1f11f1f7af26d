/*
 * Parses an XML string of Parameter elements under a Parameters root into a name-to-value
 * dictionary for lookup by name. Parsing errors are written to the console instead of thrown, so a
 * bad string leaves an empty or partial lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CloudBiddingFileTool.Class
{
    public class ConfigPeiZh
    {
        private Dictionary<string, string> _configDict; // 存储所有的 Key-Value 对

        public ConfigPeiZh(string xmlString)
        {
            _configDict = new Dictionary<string, string>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlString);
                XmlNodeList parameterNodes = xmlDoc.SelectNodes("/Parameters/Parameter");
                foreach (XmlNode node in parameterNodes)
                {
                    XmlNode nameNode = node.SelectSingleNode("Name");
                    XmlNode valueNode = node.SelectSingleNode("Value");
                    if (nameNode != null && valueNode != null)
                    {
                        // Parameters missing Name or Value are skipped, and a repeated name keeps
                        // its last value.
                        _configDict[nameNode.InnerText] = valueNode.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error parsing XML: {ex.Message}");
            }
        }

        public string GetValue(string key)
        {
            // Null means the name was absent. A null key throws ArgumentNullException.
            return _configDict.ContainsKey(key) ? _configDict[key] : null;
        }
    }
}
