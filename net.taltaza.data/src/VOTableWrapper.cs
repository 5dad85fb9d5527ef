/*
 * Presents a VOTABLE object model as a DataWrapper, and builds one from any DataWrapper. Only the
 * first RESOURCE is used; ActiveTable picks which of its TABLEs every other member reads or
 * changes. Rows and columns are plain arrays that are resized and reassigned on each append, and a
 * table lacking DATA gets empty row containers when first read.
 */
using System;
using net.taltaza.VOTable;

namespace net.taltaza.data
{
	/// <summary>
	/// A DataWrapper over the tables of a VOTABLE's first RESOURCE. Cells are held as TD text, so
	/// values read back are strings, and an empty TD reads as null.
	/// </summary>
	public class VOTableWrapper : DataWrapper
	{
		private VOTABLE vot;
		/// <summary>
		/// Index into the first RESOURCE's TABLE array; it is not range checked, so a bad value
		/// throws on the next access.
		/// </summary>
		private int table;

		public VOTableWrapper(VOTABLE vot)
		{
			this.vot = vot;
		}

		/// <summary>
		/// Every table of dw becomes a TABLE of one RESOURCE.
		/// </summary>
		public static VOTABLE Wrapper2VOTable(DataWrapper dw)
		{
			VOTABLE vot = new VOTABLE();
			vot.RESOURCE = new RESOURCE[] { new RESOURCE() };
			vot.RESOURCE[0].TABLE = new TABLE[dw.TableCount];
			// Stepping ActiveTable through every table would leave dw on the last one, so the
			// caller's choice is saved and restored.
			int active = dw.ActiveTable;
			for (int t = 0; t < dw.TableCount; t++)
			{
				dw.ActiveTable = t;
				TABLE tab = vot.RESOURCE[0].TABLE[t] = new TABLE();
				tab.FIELD = new FIELD[dw.ColCount];
				for (int c = 0; c < dw.ColCount; c++)
					tab.FIELD[c] = VOTableUtil.NewField(dw.ColName(c), dw.MSColType(c));
				tab.DATA = new DATA();
				tab.DATA.TABLEDATA = new TABLEDATA();
				tab.DATA.TABLEDATA.TR = new TR[dw.RowCount];
				for (int r = 0; r < dw.RowCount; r++)
				{
					// Each TR gets one TD per column before its values are filled.
					TR tr = tab.DATA.TABLEDATA.TR[r] = NewTR(dw.ColCount);
					for (int c = 0; c < dw.ColCount; c++)
						tr.TD[c].Value = VOTableUtil.Text(dw[r, c]);
				}
			}
			dw.ActiveTable = active;
			return vot;
		}

		/// <summary>
		/// Every TD is created up front so cells can be assigned without null checks.
		/// </summary>
		private static TR NewTR(int cols)
		{
			TR tr = new TR();
			tr.TD = new TD[cols];
			for (int c = 0; c < cols; c++)
				tr.TD[c] = new TD();
			return tr;
		}

		private TABLE Table
		{
			get { return vot.RESOURCE[0].TABLE[table]; }
		}

		/// <summary>The rows of the active table; a table without DATA gets an empty one.</summary>
		private TR[] Rows
		{
			get
			{
				if (Table.DATA == null)
					Table.DATA = new DATA();
				if (Table.DATA.TABLEDATA == null)
					Table.DATA.TABLEDATA = new TABLEDATA();
				if (Table.DATA.TABLEDATA.TR == null)
					Table.DATA.TABLEDATA.TR = new TR[0];
				return Table.DATA.TABLEDATA.TR;
			}
			// Assumes DATA and TABLEDATA exist; RowCap and NewRow read Rows first, which creates
			// them.
			set { Table.DATA.TABLEDATA.TR = value; }
		}

		public int ActiveTable
		{
			get { return table; }
			set { table = value; }
		}

		public int TableCount
		{
			get { return vot.RESOURCE[0].TABLE.Length; }
		}

		public int RowCount
		{
			get { return Rows.Length; }
		}

		public int ColCount
		{
			// A table with no FIELD array has zero columns.
			get { return Table.FIELD == null ? 0 : Table.FIELD.Length; }
		}

		/// <summary>Drops the rows after the first value.</summary>
		public int RowCap
		{
			set
			{
				// Only shrinks: with 10 rows, a cap of 3 keeps rows 0 to 2 and a cap of 12 does
				// nothing.
				if (value < RowCount)
				{
					TR[] rows = Rows;
					Array.Resize(ref rows, value);
					Rows = rows;
				}
			}
		}

		public string ColName(int c)
		{
			return Table.FIELD[c].name;
		}

		public void ColName(int c, string name)
		{
			Table.FIELD[c].name = name;
		}

		public object ColType(int c)
		{
			return MSColType(c);
		}

		public void ColType(int c, object t)
		{
			MSColType(c, (Type)t);
		}

		public Type MSColType(int c)
		{
			return VOTableUtil.MSType(Table.FIELD[c]);
		}

		public void MSColType(int c, Type t)
		{
			// Builds a fresh FIELD from the name and type alone, so other attributes of the old
			// FIELD are not kept.
			Table.FIELD[c] = VOTableUtil.NewField(ColName(c), t);
		}

		public int NewRow()
		{
			TR[] rows = Rows;
			Array.Resize(ref rows, rows.Length + 1);
			// The new row gets one empty TD per current column; the returned index is the old row
			// count.
			rows[rows.Length - 1] = NewTR(ColCount);
			Rows = rows;
			return rows.Length - 1;
		}

		public int AddCol(string name, Type mstype)
		{
			FIELD[] fields = Table.FIELD == null ? new FIELD[0] : Table.FIELD;
			Array.Resize(ref fields, fields.Length + 1);
			fields[fields.Length - 1] = VOTableUtil.NewField(name, mstype);
			Table.FIELD = fields;
			// Each existing row grows by one empty TD so rows keep one cell per field.
			foreach (TR tr in Rows)
			{
				Array.Resize(ref tr.TD, fields.Length);
				tr.TD[fields.Length - 1] = new TD();
			}
			return fields.Length - 1;
		}

		public object this[int r, int c]
		{
			get
			{
				string v = Rows[r].TD[c].Value;
				return v == null || v.Length == 0 ? null : v;
			}
			// Values are stored as text through VOTableUtil.Text, so a number set here reads back
			// as a string.
			set { Rows[r].TD[c].Value = VOTableUtil.Text(value); }
		}
	}
}
