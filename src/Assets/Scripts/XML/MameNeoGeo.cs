/*
 * Describes a MAME software list of Neo Geo cartridges as classes that XmlSerializer maps to XML:
 * the list holds software entries, each with parts that hold data areas, which hold ROMs. Fields
 * marked XmlAttribute become attributes, and unmarked public fields such as description become
 * child elements. NeoGeoRom.Configure fills one ROM entry from a file on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Assets.Scripts.Compiler;

namespace Assets.Scripts.XML.MameNeoGeo
{
    /// <summary>
    /// A MAME software list of Neo Geo cartridges; values left null are not written.
    /// </summary>
    [XmlRoot("softwarelist")]
    public class NeoGeoXML
    {
        /// <summary>
        /// Written as the list's name attribute unless it is changed.
        /// </summary>
        [XmlAttribute]
        public string name = "neogeo";

        /// <summary>
        /// An XmlElement list is written as repeated elements directly under the parent, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("software")]
        public List<NeoGeoSoftware> software = new List<NeoGeoSoftware>();
    }

    public class NeoGeoSoftware
    {
        [XmlAttribute]
        public string name;
        public string description;
        public string year;
        public string publisher;

        /// <summary>
        /// Unlike the other lists, this one starts null, so a new list must be assigned before
        /// adding a feature.
        /// </summary>
        [XmlElement("sharedfeat")]
        public List<NeoGeoSharedFeat> sharedfeats;

        [XmlElement("part")]
        public List<NeoGeoPart> parts = new List<NeoGeoPart>();
    }

    public class NeoGeoSharedFeat
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string value;
    }

    public class NeoGeoPart
    {
        [XmlAttribute]
        public string name;
        /// <summary>
        /// The @ lets the keyword serve as the field name, so the attribute is still written as
        /// "interface".
        /// </summary>
        [XmlAttribute]
        public string @interface;

        [XmlElement("dataarea")]
        public List<NeoGeoDataArea> dataareas = new List<NeoGeoDataArea>();
    }

    public class NeoGeoDataArea
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string size;
        [XmlAttribute]
        public string width;
        [XmlAttribute]
        public string endianness;

        [XmlElement("rom")]
        public List<NeoGeoRom> roms = new List<NeoGeoRom>();
    }

    public class NeoGeoRom
    {
        [XmlAttribute]
        public string loadflag;
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string offset;
        [XmlAttribute]
        public string size;
        [XmlAttribute]
        public string crc;
        [XmlAttribute]
        public string sha1;

        /// <summary>
        /// Name, size, CRC and SHA-1 of the ROM file written at path.
        /// </summary>
        public void Configure(string path)
        {
            // Configure leaves loadflag and offset unchanged, so they must be set separately.
            name = Path.GetFileName(path);
            size = Compiler_NeoGeo.FormatSize(path);
            crc = Compiler_NeoGeo.FormatCRC(path);
            sha1 = Compiler_NeoGeo.FormatSHA(path);
        }
    }
}
