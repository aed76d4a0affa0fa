/*
 * Maps mup.xml onto classes that XmlSerializer fills in. A package holds content nodes, and each
 * content node holds device groups keyed by a supported OS build. Each group holds devices with a
 * component ID, and each device holds images that list their files.
 */
using System.Xml.Serialization;

namespace ObdaRel
{
    /// <summary>
    /// The package description read from mup.xml.
    /// </summary>
    [XmlRoot("MUPDefinition")]
    public class MUPDefinition
    {
        /// <summary>
        /// The element has no XmlElement attribute, so it must be spelled exactly like this
        /// lowercase field name.
        /// </summary>
        public T_PackageInformation packageinformation;
    }

    public class T_PackageInformation
    {
        /// <summary>
        /// On an array, XmlElement reads each repeated &lt;content&gt; element with no wrapping
        /// element around them.
        /// </summary>
        [XmlElement("content")]
        public T_Content[] content;
    }

    public class T_Content
    {
        [XmlAttribute]
        public bool dchSupport;

        /// <summary>
        /// Stays null when the attribute is absent.
        /// </summary>
        [XmlAttribute]
        public string baseOSBuildNumber;

        [XmlAttribute]
        public bool infdirinstall;

        /// <summary>
        /// Set by XmlSerializer when the infdirinstall attribute is present.
        /// </summary>
        [XmlIgnore]
        public bool infdirinstallSpecified;

        [XmlElement("DeviceGroup")]
        public T_ContentDeviceGroup[] Items;
    }

    public class T_ContentDeviceGroup
    {
        [XmlAttribute]
        public ulong supportedOSBuildNumber;

        [XmlElement("Device")]
        public T_ContentDeviceGroupDevice[] Device;
    }

    public class T_ContentDeviceGroupDevice
    {
        /// <summary>
        /// Program treats the whole package as a BIOS update when any device in any group has
        /// componentID 159.
        /// </summary>
        [XmlAttribute]
        public int componentID;

        [XmlElement("Generic")]
        public string[] Generic;

        [XmlElement("Image")]
        public T_ContentDeviceGroupDeviceImage[] Image;
    }

    public class T_ContentDeviceGroupDeviceImage
    {
        [XmlAttribute]
        public string type;

        [XmlAttribute]
        public string packagefullname;

        [XmlAttribute]
        public string inftype;

        [XmlAttribute]
        public string delay;

        [XmlElement("file")]
        public T_ContentDeviceGroupDeviceImageFile[] file;
    }

    public class T_ContentDeviceGroupDeviceImageFile
    {
        /// <summary>
        /// Values used by the package include "license" and "dependency"; files without either
        /// value are the app itself.
        /// </summary>
        [XmlAttribute]
        public string appxtype;

        /// <summary>
        /// Holds the file's path relative to the package folder, for example base/base.inf.
        /// </summary>
        [XmlText]
        public string Value;
    }
}
