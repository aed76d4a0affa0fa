using System;
using System.IO;
using System.Xml.Serialization;

namespace ObdaRel
{
    public class MUPXMLSerializer
    {
        /// <summary>
        /// Reads a mup.xml file into a MUPDefinition.
        /// </summary>
        /// <param name="mupXmlPath">Path of the mup.xml file</param>
        /// <returns>The parsed definition, or null when the file cannot be read or parsed</returns>
        public MUPDefinition MupXmlDeSerializer(string mupXmlPath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(mupXmlPath))
                {
                    return (MUPDefinition)new XmlSerializer(typeof(MUPDefinition)).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
