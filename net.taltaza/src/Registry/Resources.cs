namespace net.taltaza.Registry {
    using System.Xml.Serialization;

    /// <summary>
    /// A registry record as QueryRegistry and DumpRegistry return it: one flat row, its fields the
    /// record fields LoadFlatResource takes. The columns of DSQueryRegistry's table carry the same names.
    /// </summary>
    [XmlType(Namespace="http://www.us-vo.org")]
    public class SimpleResource {
        public string Title;
        public string ShortName;
        public string Publisher;
        public string Creator;
        public string Subject;
        public string Description;
        public string Identifier;
        public string ReferenceURL;
        public string ServiceURL;
        public string ContactName;
        public string ContactEmail;
        public string Type;
        public string ContentLevel;
        public string ResourceType;
        public string Compliance;
        public double Longitude;
        public double Latitude;
        public int MaxRecords;
        public string PrimaryTable;
        public string PrimaryKey;
    }

    /// <summary>The registry's stored form of a record, as Load takes and QueryResource returns it.</summary>
    [XmlType(Namespace="http://www.us-vo.org")]
    public class DBResource : SimpleResource {
    }

    /// <summary>A VOResource document: the resource's identity and its service capability.</summary>
    [XmlType(Namespace="http://www.taltaza.net/xml/VOResource/v0.10")]
    public class Resource {
        [XmlAttribute] public ResourceStatus status;
        public string Identifier;
        public string Title;
        public string ShortName;
        public string Description;
        public string ReferenceURL;
        public Capability Capability;
    }

    [XmlInclude(typeof(SIACapability))]
    [XmlType(Namespace="http://www.taltaza.net/xml/SIA/v0.7")]
    public abstract class SIACapRestriction : Capability {
    }

    /// <summary>Simple image access limits, as LoadFlatResource takes them.</summary>
    [XmlType(Namespace="http://www.taltaza.net/xml/SIA/v0.7")]
    public class SIACapability : SIACapRestriction {
        public ImageServiceType ImageServiceType;
        public float MaxQueryRegionSizeLat;
        public float MaxQueryRegionSizeLong;
        public int MaxImageExtentLat;
        public int MaxImageExtentLong;
        public int MaxImageSizeLat;
        public int MaxImageSizeLong;
        public int MaxFileSize;
        public int MaxRecords;
    }

    [XmlInclude(typeof(ConeSearchCapability))]
    [XmlType(Namespace="http://www.taltaza.net/xml/ConeSearch/v0.3")]
    public abstract class CSCapRestriction : Capability {
    }

    [XmlType(Namespace="http://www.taltaza.net/xml/ConeSearch/v0.3")]
    public class ConeSearchCapability : CSCapRestriction {
        public float MaxSR;
        public int MaxRecords;
    }
}
