using System;
using System.Data;

namespace net.taltaza.data
{
	/// <summary>
	/// A DataWrapper over the tables of a DataSet; reads and writes go straight to its DataTables.
	/// </summary>
	public class DataSetWrapper : DataWrapper
	{
		private DataSet ds;
		private int table;

		public DataSetWrapper(DataSet ds)
		{
			this.ds = ds;
		}

		/// <summary>
		/// Copies every table of dw into a new DataSet; DataRow converts each value to its column's type.
		/// </summary>
		public static DataSet Wrapper2DataSet(DataWrapper dw)
		{
			DataSet ds = new DataSet();
			int active = dw.ActiveTable;
			for (int t = 0; t < dw.TableCount; t++)
			{
				dw.ActiveTable = t;
				DataTable dt = ds.Tables.Add();
				for (int c = 0; c < dw.ColCount; c++)
					dt.Columns.Add(dw.ColName(c), dw.MSColType(c));
				for (int r = 0; r < dw.RowCount; r++)
				{
					DataRow dr = dt.NewRow();
					for (int c = 0; c < dw.ColCount; c++)
						dr[c] = dw[r, c] == null ? DBNull.Value : dw[r, c];
					dt.Rows.Add(dr);
				}
			}
			dw.ActiveTable = active;
			return ds;
		}

		private DataTable Table
		{
			get { return ds.Tables[table]; }
		}

		public int ActiveTable
		{
			get { return table; }
			set { table = value; }
		}

		public int TableCount
		{
			get { return ds.Tables.Count; }
		}

		public int RowCount
		{
			get { return Table.Rows.Count; }
		}

		public int ColCount
		{
			get { return Table.Columns.Count; }
		}

		/// <summary>Removes the rows after the first value from the DataTable.</summary>
		public int RowCap
		{
			set
			{
				while (Table.Rows.Count > value)
					Table.Rows.RemoveAt(Table.Rows.Count - 1);
			}
		}

		public string ColName(int c)
		{
			return Table.Columns[c].ColumnName;
		}

		public void ColName(int c, string name)
		{
			Table.Columns[c].ColumnName = name;
		}

		public object ColType(int c)
		{
			return Table.Columns[c].DataType;
		}

		public void ColType(int c, object t)
		{
			Table.Columns[c].DataType = (Type)t;
		}

		public Type MSColType(int c)
		{
			return Table.Columns[c].DataType;
		}

		public void MSColType(int c, Type t)
		{
			ColType(c, t);
		}

		public int NewRow()
		{
			Table.Rows.Add(Table.NewRow());
			return Table.Rows.Count - 1;
		}

		public int AddCol(string name, Type mstype)
		{
			Table.Columns.Add(name, mstype);
			return Table.Columns.Count - 1;
		}

		/// <summary>DBNull reads as null, and null is written as DBNull.</summary>
		public object this[int r, int c]
		{
			get
			{
				object o = Table.Rows[r][c];
				return o is DBNull ? null : o;
			}
			set { Table.Rows[r][c] = value == null ? DBNull.Value : value; }
		}
	}
}
