using System;
using System.Data;
using System.Globalization;
using System.Xml.Serialization;
using net.taltaza.data;

namespace net.taltaza.VOTable
{
	/// <summary>
	/// The part of a VOTable 1.1 document that holds tables: VOTABLE / RESOURCE / TABLE (FIELD, DATA /
	/// TABLEDATA / TR / TD), as XmlSerializer writes and reads it.
	/// </summary>
	[XmlRoot(Namespace = VOTableUtil.NS)]
	[XmlType(Namespace = VOTableUtil.NS)]
	public class VOTABLE
	{
		[XmlAttribute]
		public string version = "1.1";
		[XmlElement("RESOURCE")]
		public RESOURCE[] RESOURCE;
	}

	[XmlType(Namespace = VOTableUtil.NS)]
	public class RESOURCE
	{
		[XmlElement("TABLE")]
		public TABLE[] TABLE;
	}

	[XmlType(Namespace = VOTableUtil.NS)]
	public class TABLE
	{
		[XmlElement("FIELD")]
		public FIELD[] FIELD;
		public DATA DATA;
	}

	[XmlType(Namespace = VOTableUtil.NS)]
	public class FIELD
	{
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string datatype;
		/// <summary>"*" for text, whose length varies.</summary>
		[XmlAttribute]
		public string arraysize;
	}

	[XmlType(Namespace = VOTableUtil.NS)]
	public class DATA
	{
		public TABLEDATA TABLEDATA;
	}

	[XmlType(Namespace = VOTableUtil.NS)]
	public class TABLEDATA
	{
		[XmlElement("TR")]
		public TR[] TR;
	}

	[XmlType(Namespace = VOTableUtil.NS)]
	public class TR
	{
		[XmlElement("TD")]
		public TD[] TD;
	}

	/// <summary>One cell as text; an empty TD is a null value.</summary>
	[XmlType(Namespace = VOTableUtil.NS)]
	public class TD
	{
		[XmlText]
		public string Value;
	}

	public class VOTableUtil
	{
		public const string NS = "http://www.ivoa.net/xml/VOTable/v1.1";

		// VOTable datatypes and the .NET types they are read as; other .NET types are written as text
		private static readonly string[] VOTypes = { "boolean", "unsignedByte", "short", "int", "long", "float", "double", "char" };
		private static readonly Type[] MSTypes = { typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(string) };

		/// <summary>Every table of the DataSet becomes a TABLE of one RESOURCE.</summary>
		public static VOTABLE DataSet2VOTable(DataSet ds)
		{
			return VOTableWrapper.Wrapper2VOTable(new DataSetWrapper(ds));
		}

		/// <summary>
		/// The SQL Server column type for values of a .NET type; text for any type not listed.
		/// </summary>
		public static string GetSqlDBType(Type t)
		{
			switch (Type.GetTypeCode(t))
			{
				case TypeCode.Boolean: return "bit";
				case TypeCode.Byte: return "tinyint";
				case TypeCode.Int16: return "smallint";
				case TypeCode.Int32: return "int";
				case TypeCode.Int64: return "bigint";
				case TypeCode.Single: return "real";
				case TypeCode.Double: return "float";
				case TypeCode.DateTime: return "datetime";
				default: return "varchar(max)";
			}
		}

		internal static FIELD NewField(string name, Type t)
		{
			FIELD f = new FIELD();
			f.name = name;
			int i = Array.IndexOf(MSTypes, t);
			f.datatype = VOTypes[i < 0 ? VOTypes.Length - 1 : i];
			f.arraysize = f.datatype == "char" ? "*" : null;
			return f;
		}

		internal static Type MSType(FIELD f)
		{
			int i = Array.IndexOf(VOTypes, f.datatype);
			return i < 0 ? typeof(string) : MSTypes[i];
		}

		/// <summary>A value as culture-free text (a decimal point, not a comma); null stays null.</summary>
		internal static string Text(object o)
		{
			return o == null || o is DBNull ? null : Convert.ToString(o, CultureInfo.InvariantCulture);
		}
	}
}
