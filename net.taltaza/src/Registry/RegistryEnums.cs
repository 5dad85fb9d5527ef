/*
 * Enumerations that XmlSerializer reads and writes in registry resource documents. Each type's
 * XmlType attribute places it in its own schema namespace, so its values serialize under
 * VOResource, SIA or VODataService.
 */
namespace net.taltaza.Registry {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/VOResource/v0.10")]
    public enum ResourceStatus {
        
        active,
        
        inactive,
        
        deleted,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/VOResource/v0.10")]
    public enum AccessURLUse {
        
        full,
        
        /// <summary>
        /// The @ only lets the keyword base serve as an identifier; the name of the member, and so
        /// its serialized value, is still base.
        /// </summary>
        @base,
        
        dir,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/VOResource/v0.10")]
    public enum RelationshipType {
        
        /// <summary>
        /// XmlEnum maps each value to a hyphenated XML name that a C# identifier cannot hold, so
        /// mirrorof is written and read as mirror-of.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("mirror-of")]
        mirrorof,
        
        [System.Xml.Serialization.XmlEnumAttribute("service-for")]
        servicefor,
        
        [System.Xml.Serialization.XmlEnumAttribute("derived-from")]
        derivedfrom,
        
        [System.Xml.Serialization.XmlEnumAttribute("related-to")]
        relatedto,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/SIA/v0.7")]
    public enum ImageServiceType {
        
        Cutout,
        
        Mosaic,
        
        Atlas,

		Pointed,

    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/VODataService/v0.5")]
    public enum CoordFrame {
        
        ICRS,
        
        FK5,
        
        FK4,
        
        ECL,
        
        GAL,
        
        SGAL,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/VODataService/v0.5")]
    public enum HTTPQueryType {
        
        GET,
        
        POST,
    }
}
