using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace net.taltaza.data
{
	/// <summary>
	/// Column names and types of CSV text read line by line. The types are either learned from the
	/// lines (LearnColTypes) or read from an existing table; ParseRow turns a line into values of them.
	/// </summary>
	public class CSVStreamInfo
	{
		/// <summary>
		/// A learned column only moves rightwards: int, then long, then double, then text.
		/// </summary>
		private static readonly Type[] Ladder = { typeof(int), typeof(long), typeof(double), typeof(string) };

		public string[] ColumnNames;
		public object[] CurrentRow;
		// null until the column has seen a value
		private Type[] types;

		public CSVStreamInfo(string header)
		{
			ColumnNames = Split(header);
			types = new Type[ColumnNames.Length];
			CurrentRow = new object[ColumnNames.Length];
		}

		/// <summary>
		/// Takes the column types of the existing table. The bulk copy maps columns by position, so
		/// the header must name the table's columns in the table's order.
		/// </summary>
		public CSVStreamInfo(string header, string cstring, string tableName) : this(header)
		{
			using (SqlConnection conn = new SqlConnection(cstring))
			{
				conn.Open();
				SqlCommand c = conn.CreateCommand();
				c.CommandText = "select * from [" + CSVDataReader.EscapeName(tableName) + "] where 1=0";
				using (SqlDataReader r = c.ExecuteReader())
				{
					if (r.FieldCount != ColumnNames.Length)
						throw new ColMismatchException("The header has " + ColumnNames.Length + " columns but table " + tableName + " has " + r.FieldCount + ".");
					for (int i = 0; i < r.FieldCount; i++)
					{
						if (string.Compare(r.GetName(i), ColumnNames[i], true) != 0)
							throw new ColMismatchException("Column " + (i + 1) + " of the header is " + ColumnNames[i] + " but table " + tableName + " has " + r.GetName(i) + ".");
						types[i] = r.GetFieldType(i);
					}
				}
			}
		}

		public void LearnColTypes(string line)
		{
			string[] vals = Fields(line);
			for (int i = 0; i < vals.Length; i++)
			{
				int k = types[i] == null ? 0 : Array.IndexOf(Ladder, types[i]);
				if (k < 0)
					throw new UnknownTypeException("Column " + ColumnNames[i] + " has type " + types[i].Name + ", which cannot be learned from the value '" + vals[i] + "'.");
				while (!Fits(Ladder[k], vals[i]))
					k++;
				types[i] = Ladder[k];
			}
		}

		/// <summary>
		/// A column that has seen no value becomes text.
		/// </summary>
		public SqlDbType GetSqlType(int col)
		{
			if (types[col] == typeof(int)) return SqlDbType.Int;
			if (types[col] == typeof(long)) return SqlDbType.BigInt;
			if (types[col] == typeof(double)) return SqlDbType.Float;
			return SqlDbType.VarChar;
		}

		public void ParseRow(string line)
		{
			string[] vals = Fields(line);
			for (int i = 0; i < vals.Length; i++)
				CurrentRow[i] = Convert.ChangeType(vals[i], types[i]);
		}

		private string[] Fields(string line)
		{
			string[] vals = Split(line);
			if (vals.Length != ColumnNames.Length)
				throw new ColMismatchException("Expected " + ColumnNames.Length + " fields but found " + vals.Length + ".");
			return vals;
		}

		private static bool Fits(Type t, string val)
		{
			int i; long l; double d;
			if (t == typeof(int)) return int.TryParse(val, out i);
			if (t == typeof(long)) return long.TryParse(val, out l);
			if (t == typeof(double)) return double.TryParse(val, out d);
			return true;
		}

		/// <summary>
		/// One line split by the CSV parser, so quoted fields and blanks are read as in CSVWrapper.
		/// </summary>
		private static string[] Split(string line)
		{
			string[] vals = new CSVParser(new CSVLexer(new StringReader(line))).record();
			return vals == null ? new string[] { "" } : vals;
		}
	}

	public class ColMismatchException : Exception
	{
		public ColMismatchException(string message) : base(message) { }
	}

	public class UnknownTypeException : Exception
	{
		public UnknownTypeException(string message) : base(message) { }
	}
}
