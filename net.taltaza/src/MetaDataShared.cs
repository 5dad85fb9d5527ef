/*
 * Field-only classes that describe catalog metadata: tables with key, row count, rank and
 * relations, columns with unit, UCD and VOTable type, and functions with typed parameters.
 */
using System.Xml.Serialization;


namespace net.taltaza {
	public class MetaColumn {
		public string Name;
		public string Unit;
		public string Description;
		public string UCD;
		public string DataType; //votable types
		public int Precision;	//only for realy datatypes
		public int ByteSize;	//can be used for short and long DataTypes 
		//but for strings this is variable so Bytesize is the max size
		//for a non constant char array.
		public int Rank;
	}

	public class MetaFunction {
		public string name;
		public string description;
		public Parameter[] parameters;
	}

	public class Parameter {
		public string name;
		public string type;
		public string description;
	}

	/// <summary>
	/// Links a foreign key to the table it refers to; MetaTable.Relations holds these.
	/// </summary>
	public class RelationShip {
		public string ForeignKey;
		public string Table;
	}

	public class MetaTable {
		public string Name;
		public string Description;
		public string PrimaryKey;
		public int Rows;
		public int Rank;
		public RelationShip[] Relations;

	}
}
