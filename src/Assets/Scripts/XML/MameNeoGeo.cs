using System;
using System.Collections.Generic;

namespace Assets.Scripts.XML.MameNeoGeo
{
    public class NeoGeoXML
    {
        public List<NeoGeoSoftware> software = new List<NeoGeoSoftware>();
    }

    public class NeoGeoSoftware
    {
        public string name, description, year, publisher;
        public List<NeoGeoSharedFeat> sharedfeats;
        public List<NeoGeoPart> parts = new List<NeoGeoPart>();
    }

    public class NeoGeoSharedFeat
    {
        public string name, value;
    }

    public class NeoGeoPart
    {
        public string name, @interface;
        public List<NeoGeoDataArea> dataareas = new List<NeoGeoDataArea>();
    }

    public class NeoGeoDataArea
    {
        public string name, endianness, size, width;
        public List<NeoGeoRom> roms = new List<NeoGeoRom>();
    }

    public class NeoGeoRom
    {
        public string offset, loadflag;
        public void Configure(string path) => throw new NotImplementedException("issue 7: Neo Geo output");
    }
}
