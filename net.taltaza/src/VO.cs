/*
 * VOData is the abstract result holder. The XmlInclude list tells XmlSerializer the four
 * subclasses a VOData value may be, so it can write and read them by type name. Every result may
 * carry messages from nodes.
 */
using System.Data;
using System.Xml.Serialization;

using net.taltaza.VOTable;


/// <summary>
/// VOData defines the general data holder for federated access.  
/// It is ready for anythign, now things can move faster!
/// </summary>
namespace net.taltaza {
	[
	    XmlInclude(typeof(ErrorData)), 
	    XmlInclude(typeof(StringData)), 
	    XmlInclude(typeof(DataSetData)), 
	    XmlInclude(typeof(VOTableData))
	]
	public abstract class VOData {
		public NodeMessage[] NodeMessages;
	}

	public class NodeMessage {
		public string Node;
		public string Message;
	}

	public class ErrorData : VOData {
		public string Error = "";
	}
 
	public class VOTableData : VOData {
		public VOTABLE VOTABLE;
	}
 
	public class DataSetData : VOData {
		public DataSet DataSet;
	}  

	public class StringData : VOData {
		public string TheString;
	}
}
