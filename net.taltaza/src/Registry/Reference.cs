/*
 * Wraps a registry's SOAP web service as a client proxy. RegistryAdmin turns each call into a
 * document-literal SOAP request through its SoapHttpClientProtocol base class, then casts the
 * reply back to a typed result. The remaining classes define the XML shapes the serializer maps
 * between messages and objects. Every operation comes in three forms that share one wire name: a
 * blocking call through Invoke, and a Begin/End pair through BeginInvoke and EndInvoke, where End
 * must receive the IAsyncResult returned by the matching Begin. RegistryAdmin declares no fields
 * of its own; it relies on base-class state, chiefly Url, which the constructor sets. Capability
 * and its subclasses form a hierarchy whose subtypes are registered with XmlInclude, so the
 * serializer can read and write them polymorphically.
 */
namespace net.taltaza.Registry {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Data;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these proxy methods instead of into them,
    /// and DesignerCategory("code") opens the class as code rather than in a designer.
    /// WebServiceBinding names the binding that every SoapDocumentMethod below belongs to.
    /// XmlInclude(typeof(Capability)) registers Capability with the serializer built for these
    /// messages, so Capability-typed data inside them can be read and written.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegistryAdminSoap", Namespace="http://www.us-vo.org")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Capability))]
    public class RegistryAdmin : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The base class keeps the endpoint. Setting Url here gives each new instance a default
        /// address, and assigning Url afterwards redirects every later call made through that
        /// instance.
        /// </summary>
        public RegistryAdmin() {
            this.Url = "https://voservices.net/registry/registryadmin.asmx";
        }
        
        /// <summary>
        /// Wrapped and Literal mean the array and the pass phrase travel as child elements of a
        /// wrapper element named Load in the request namespace, written as plain schema XML; the
        /// reply carries a single string.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/Load", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Load(DBResource[] resources, string PassPhrase) {
            // Invoke looks up this method by the name "Load", serializes the object array in the
            // same order as the parameters, and posts the request synchronously. On failure it
            // throws, for a SOAP fault a SoapException, instead of returning.
            object[] results = this.Invoke("Load", new object[] {
                        resources,
                        PassPhrase});
            // results holds the return value first, followed by any out or ref values; this
            // operation has none, so index 0 is the whole reply, and a null reply stays null
            // through the cast.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends the same request without blocking and returns at once; callback is run when the
        /// reply arrives, and asyncState comes back through IAsyncResult.AsyncState. Neither value
        /// is sent to the service.
        /// </summary>
        public System.IAsyncResult BeginLoad(DBResource[] resources, string PassPhrase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Load", new object[] {
                        resources,
                        PassPhrase}, callback, asyncState);
        }
        
        /// <summary>
        /// Must be given the IAsyncResult from BeginLoad on this same instance. EndInvoke blocks
        /// until the reply is in and rethrows any failure that happened while the call was
        /// outstanding.
        /// </summary>
        public string EndLoad(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Passes one resource as 43 separate values instead of as an object, and each becomes its
        /// own element named after its parameter. A float, int, double or DateTime is always
        /// written, so the caller cannot leave one out; passing 0 still sends 0.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/LoadFlatResource", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string LoadFlatResource(string Title, string ShortName, string Publisher, string Creator, string Subject, string Description, string Contributor, string Version, string Identifier, string ReferenceURL, string ServiceURL, string ContactName, string ContactEmail, string Type, string CoverageSpatial, string CoverageSpectral, string CoverageTemporal, float EntrySize, float MaxSR, int MaxRecords, string ContentLevel, string Facility, string Instrument, string Format, string ResourceType, string Compliance, double Longitude, double Latitude, string PrimaryTable, string PrimaryKey, string ImageServiceType, float MaxQueryRegionSizeLat, float MaxQueryRegionSizeLong, int MaxImageExtentLat, int MaxImageExtentLong, int MaxFileSize, int MaxImageSizeLat, int MaxImageSizeLong, System.DateTime Date, string VOTableColumns, string harvestedfrom, string footprint, string PassPhrase) {
            // Invoke maps values to elements by position, Title first and PassPhrase last. Adding
            // or reordering a parameter without making the same change here would send values
            // under the wrong element names.
            object[] results = this.Invoke("LoadFlatResource", new object[] {
                        Title,
                        ShortName,
                        Publisher,
                        Creator,
                        Subject,
                        Description,
                        Contributor,
                        Version,
                        Identifier,
                        ReferenceURL,
                        ServiceURL,
                        ContactName,
                        ContactEmail,
                        Type,
                        CoverageSpatial,
                        CoverageSpectral,
                        CoverageTemporal,
                        EntrySize,
                        MaxSR,
                        MaxRecords,
                        ContentLevel,
                        Facility,
                        Instrument,
                        Format,
                        ResourceType,
                        Compliance,
                        Longitude,
                        Latitude,
                        PrimaryTable,
                        PrimaryKey,
                        ImageServiceType,
                        MaxQueryRegionSizeLat,
                        MaxQueryRegionSizeLong,
                        MaxImageExtentLat,
                        MaxImageExtentLong,
                        MaxFileSize,
                        MaxImageSizeLat,
                        MaxImageSizeLong,
                        Date,
                        VOTableColumns,
                        harvestedfrom,
                        footprint,
                        PassPhrase});
            // The single string reply is the only result this operation returns.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Takes the same 43 values plus callback and asyncState. The two parameter lists and the
        /// array below must be kept in step with LoadFlatResource.
        /// </summary>
        public System.IAsyncResult BeginLoadFlatResource(string Title, string ShortName, string Publisher, string Creator, string Subject, string Description, string Contributor, string Version, string Identifier, string ReferenceURL, string ServiceURL, string ContactName, string ContactEmail, string Type, string CoverageSpatial, string CoverageSpectral, string CoverageTemporal, float EntrySize, float MaxSR, int MaxRecords, string ContentLevel, string Facility, string Instrument, string Format, string ResourceType, string Compliance, double Longitude, double Latitude, string PrimaryTable, string PrimaryKey, string ImageServiceType, float MaxQueryRegionSizeLat, float MaxQueryRegionSizeLong, int MaxImageExtentLat, int MaxImageExtentLong, int MaxFileSize, int MaxImageSizeLat, int MaxImageSizeLong, System.DateTime Date, string VOTableColumns, string harvestedfrom, string footprint, string PassPhrase, System.AsyncCallback callback, object asyncState) {
            // Same positional order as the synchronous call; only the name "LoadFlatResource"
            // links this request to the method's SOAP attribute.
            return this.BeginInvoke("LoadFlatResource", new object[] {
                        Title,
                        ShortName,
                        Publisher,
                        Creator,
                        Subject,
                        Description,
                        Contributor,
                        Version,
                        Identifier,
                        ReferenceURL,
                        ServiceURL,
                        ContactName,
                        ContactEmail,
                        Type,
                        CoverageSpatial,
                        CoverageSpectral,
                        CoverageTemporal,
                        EntrySize,
                        MaxSR,
                        MaxRecords,
                        ContentLevel,
                        Facility,
                        Instrument,
                        Format,
                        ResourceType,
                        Compliance,
                        Longitude,
                        Latitude,
                        PrimaryTable,
                        PrimaryKey,
                        ImageServiceType,
                        MaxQueryRegionSizeLat,
                        MaxQueryRegionSizeLong,
                        MaxImageExtentLat,
                        MaxImageExtentLong,
                        MaxFileSize,
                        MaxImageSizeLat,
                        MaxImageSizeLong,
                        Date,
                        VOTableColumns,
                        harvestedfrom,
                        footprint,
                        PassPhrase}, callback, asyncState);
        }
        
        /// <summary>
        /// Pair only with the IAsyncResult that BeginLoadFlatResource returned.
        /// </summary>
        public string EndLoadFlatResource(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Sends one predicate string and gets a DataSet back. The serializer rebuilds the DataSet
        /// from the schema and data in the reply, so its tables and columns depend entirely on what
        /// the service returns.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/DSQueryRegistry", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet DSQueryRegistry(string predicate) {
            object[] results = this.Invoke("DSQueryRegistry", new object[] {
                        predicate});
            // A reply with no data element leaves a null here, and the cast keeps it null.
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking form of DSQueryRegistry; the result is read with EndDSQueryRegistry.
        /// </summary>
        public System.IAsyncResult BeginDSQueryRegistry(string predicate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DSQueryRegistry", new object[] {
                        predicate}, callback, asyncState);
        }
        
        public System.Data.DataSet EndDSQueryRegistry(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Sends the statement text and the password as two plain string elements; the proxy
        /// neither checks nor alters either one.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/DSQuery", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet DSQuery(string sqlStmnt, string password) {
            object[] results = this.Invoke("DSQuery", new object[] {
                        sqlStmnt,
                        password});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Starts DSQuery without blocking; the array order matches sqlStmnt then password.
        /// </summary>
        public System.IAsyncResult BeginDSQuery(string sqlStmnt, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DSQuery", new object[] {
                        sqlStmnt,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the DataSet for the matching BeginDSQuery arrives, or rethrows its error.
        /// </summary>
        public System.Data.DataSet EndDSQuery(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// from is a DateTime written as an XML dateTime. Its Kind decides whether a time-zone
        /// marker is written: Utc adds Z, Local adds an offset, and Unspecified adds none.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/HarvestOAI", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HarvestOAI(string url, System.DateTime from, string passphrase) {
            object[] results = this.Invoke("HarvestOAI", new object[] {
                        url,
                        from,
                        passphrase});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Same three values in the same order as HarvestOAI; callback and asyncState stay on the
        /// client.
        /// </summary>
        public System.IAsyncResult BeginHarvestOAI(string url, System.DateTime from, string passphrase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HarvestOAI", new object[] {
                        url,
                        from,
                        passphrase}, callback, asyncState);
        }
        
        public string EndHarvestOAI(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Puts the pass phrase first, unlike HarvestOAI and HarvestRecord, where it comes last;
        /// the array below keeps that order.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/HarvestVizier", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HarvestVizier(string passphrase, string resumptionTokenID) {
            object[] results = this.Invoke("HarvestVizier", new object[] {
                        passphrase,
                        resumptionTokenID});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The argument order here must follow HarvestVizier's, passphrase before
        /// resumptionTokenID.
        /// </summary>
        public System.IAsyncResult BeginHarvestVizier(string passphrase, string resumptionTokenID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HarvestVizier", new object[] {
                        passphrase,
                        resumptionTokenID}, callback, asyncState);
        }
        
        public string EndHarvestVizier(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// In wrapped literal style each child element is named after its parameter, so TALTAZA_id
        /// is sent under exactly that name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/HarvestRecord", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HarvestRecord(string url, string TALTAZA_id, string passphrase) {
            object[] results = this.Invoke("HarvestRecord", new object[] {
                        url,
                        TALTAZA_id,
                        passphrase});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking form of HarvestRecord; finish it with EndHarvestRecord.
        /// </summary>
        public System.IAsyncResult BeginHarvestRecord(string url, string TALTAZA_id, string passphrase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HarvestRecord", new object[] {
                        url,
                        TALTAZA_id,
                        passphrase}, callback, asyncState);
        }
        
        public string EndHarvestRecord(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Takes only a pass phrase, so the request holds one child element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/HarvestAstroGrid", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HarvestAstroGrid(string passphrase) {
            object[] results = this.Invoke("HarvestAstroGrid", new object[] {
                        passphrase});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts HarvestAstroGrid without blocking.
        /// </summary>
        public System.IAsyncResult BeginHarvestAstroGrid(string passphrase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HarvestAstroGrid", new object[] {
                        passphrase}, callback, asyncState);
        }
        
        public string EndHarvestAstroGrid(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The parameter is passPhrase with a lower-case p, so its element name differs from Load's
        /// PassPhrase; XML names are case-sensitive.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/DeleteEntry", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DeleteEntry(string identifier, string passPhrase) {
            object[] results = this.Invoke("DeleteEntry", new object[] {
                        identifier,
                        passPhrase});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The array order identifier, then passPhrase, must match DeleteEntry's.
        /// </summary>
        public System.IAsyncResult BeginDeleteEntry(string identifier, string passPhrase, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteEntry", new object[] {
                        identifier,
                        passPhrase}, callback, asyncState);
        }
        
        public string EndDeleteEntry(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// andKeys is written as an XML boolean, true or false. keywords stays a single string, and
        /// the proxy does not split it into words.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/DSKeywordSearch", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet DSKeywordSearch(string keywords, bool andKeys) {
            object[] results = this.Invoke("DSKeywordSearch", new object[] {
                        keywords,
                        andKeys});
            return ((System.Data.DataSet)(results[0]));
        }
        
        public System.IAsyncResult BeginDSKeywordSearch(string keywords, bool andKeys, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DSKeywordSearch", new object[] {
                        keywords,
                        andKeys}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the DataSet for the matching BeginDSKeywordSearch.
        /// </summary>
        public System.Data.DataSet EndDSKeywordSearch(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <summary>
        /// Has no inputs, yet the empty wrapper element is still sent; the reply is deserialized as
        /// a string array.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/ListDBColumns", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ListDBColumns() {
            // The empty array matches the method's zero parameters.
            object[] results = this.Invoke("ListDBColumns", new object[0]);
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginListDBColumns(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListDBColumns", new object[0], callback, asyncState);
        }
        
        public string[] EndListDBColumns(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Takes nothing and returns the reply deserialized as a SimpleResource array.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/DumpRegistry", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SimpleResource[] DumpRegistry() {
            object[] results = this.Invoke("DumpRegistry", new object[0]);
            return ((SimpleResource[])(results[0]));
        }
        
        public System.IAsyncResult BeginDumpRegistry(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DumpRegistry", new object[0], callback, asyncState);
        }
        
        public SimpleResource[] EndDumpRegistry(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SimpleResource[])(results[0]));
        }
        
        /// <summary>
        /// Takes nothing and returns the reply deserialized as a Resource array.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/DumpVOResources", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Resource[] DumpVOResources() {
            object[] results = this.Invoke("DumpVOResources", new object[0]);
            return ((Resource[])(results[0]));
        }
        
        public System.IAsyncResult BeginDumpVOResources(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DumpVOResources", new object[0], callback, asyncState);
        }
        
        public Resource[] EndDumpVOResources(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Resource[])(results[0]));
        }
        
        /// <summary>
        /// QueryVOResource, QueryResource and QueryRegistry each send one predicate string but
        /// deserialize into different element types: Resource, DBResource and SimpleResource
        /// respectively. Choose by the result shape the caller needs.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/QueryVOResource", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Resource[] QueryVOResource(string predicate) {
            object[] results = this.Invoke("QueryVOResource", new object[] {
                        predicate});
            return ((Resource[])(results[0]));
        }
        
        public System.IAsyncResult BeginQueryVOResource(string predicate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("QueryVOResource", new object[] {
                        predicate}, callback, asyncState);
        }
        
        public Resource[] EndQueryVOResource(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Resource[])(results[0]));
        }
        
        /// <summary>
        /// Returns DBResource, the same element type that Load accepts, so its results have the
        /// shape Load takes as input.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/QueryResource", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DBResource[] QueryResource(string predicate) {
            object[] results = this.Invoke("QueryResource", new object[] {
                        predicate});
            return ((DBResource[])(results[0]));
        }
        
        public System.IAsyncResult BeginQueryResource(string predicate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("QueryResource", new object[] {
                        predicate}, callback, asyncState);
        }
        
        public DBResource[] EndQueryResource(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DBResource[])(results[0]));
        }
        
        /// <summary>
        /// Predicate query whose reply is read as SimpleResource, the same type DumpRegistry
        /// returns.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/QueryRegistry", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SimpleResource[] QueryRegistry(string predicate) {
            object[] results = this.Invoke("QueryRegistry", new object[] {
                        predicate});
            return ((SimpleResource[])(results[0]));
        }
        
        public System.IAsyncResult BeginQueryRegistry(string predicate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("QueryRegistry", new object[] {
                        predicate}, callback, asyncState);
        }
        
        public SimpleResource[] EndQueryRegistry(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SimpleResource[])(results[0]));
        }
        
        /// <summary>
        /// Same inputs as DSKeywordSearch, but the reply is typed as a Resource array instead of a
        /// DataSet.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/KeywordSearch", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Resource[] KeywordSearch(string keywords, bool andKeys) {
            object[] results = this.Invoke("KeywordSearch", new object[] {
                        keywords,
                        andKeys});
            return ((Resource[])(results[0]));
        }
        
        public System.IAsyncResult BeginKeywordSearch(string keywords, bool andKeys, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("KeywordSearch", new object[] {
                        keywords,
                        andKeys}, callback, asyncState);
        }
        
        public Resource[] EndKeywordSearch(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Resource[])(results[0]));
        }
        
        /// <summary>
        /// Takes no inputs and returns a string array.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.us-vo.org/Revisions", RequestNamespace="http://www.us-vo.org", ResponseNamespace="http://www.us-vo.org", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] Revisions() {
            object[] results = this.Invoke("Revisions", new object[0]);
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginRevisions(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Revisions", new object[0], callback, asyncState);
        }
        
        public string[] EndRevisions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
    }

    /// <summary>
    /// The three string fields become child elements, in declaration order, in the namespace set by
    /// XmlType. A null field is left out of the XML, and a missing element reads back as null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.us-vo.org")]
    public class ResourceRelation {

        public string relatedResourceIvoId;

        public string relationshipType;

        public string relatedResourceName;
    }

    /// <summary>
    /// Root of the capability hierarchy. Each XmlInclude lets the serializer accept the named
    /// subtype wherever a Capability is declared and mark it with xsi:type on output, which is why
    /// both the abstract OSNCapRestriction and the concrete OSNCapability are listed.
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SIACapability))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConeSearchCapability))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OSNCapability))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/VOResource/v0.10")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SIACapRestriction))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CSCapRestriction))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OSNCapRestriction))]
    public class Capability {

        /// <summary>
        /// standardID and standardURL are written as attributes of the capability element, not as
        /// child elements. anyURI sets the schema type, while the C# value stays a plain string.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string standardID;

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string standardURL;
    }

    /// <summary>
    /// Abstract and without members, so it cannot be created directly and only joins Capability to
    /// OSNCapability; it uses an XML namespace different from Capability's.
    /// </summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OSNCapability))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/OpenSkyNode/v0.1")]
    public abstract class OSNCapRestriction : Capability {
    }

    /// <summary>
    /// Concrete subtype. Its own fields are child elements in its namespace, while the inherited
    /// standardID and standardURL stay attributes.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.taltaza.net/xml/OpenSkyNode/v0.1")]
    public class OSNCapability : OSNCapRestriction {

        /// <summary>
        /// A null string is omitted when writing and reads back as null when absent.
        /// </summary>
        public string Compliance;

        /// <summary>
        /// Latitude and Longitude are doubles, so a missing element reads back as 0, not as a
        /// missing value.
        /// </summary>
        public double Latitude;

        public double Longitude;

        /// <summary>
        /// Declared as long, so values beyond the int range survive the round trip.
        /// </summary>
        public long MaxRecords;

        /// <summary>
        /// PrimaryTable and PrimaryKey are plain strings, serialized in this order after
        /// MaxRecords.
        /// </summary>
        public string PrimaryTable;

        public string PrimaryKey;
    }
}
