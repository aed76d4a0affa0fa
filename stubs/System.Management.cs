// Stand-in for WMI (System.Management), which is a Windows service. It answers
// "SELECT * FROM <Class>" from the XML file named by the environment variable WMI_DATA:
// one ManagementObject per element named <Class>, whose attributes are its properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            className = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public List<ManagementObject> Get()
        {
            string dataPath = Environment.GetEnvironmentVariable("WMI_DATA") ?? throw new InvalidOperationException("WMI_DATA does not name a WMI data file");
            return XDocument.Load(dataPath).Descendants(className).Select(element => new ManagementObject(element)).ToList();
        }
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        internal ManagementObject(XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                Properties[attribute.Name.LocalName] = new PropertyData(attribute.Value);
            }
        }
    }

    public class PropertyData
    {
        public object Value { get; }

        internal PropertyData(object value)
        {
            Value = value;
        }
    }
}
