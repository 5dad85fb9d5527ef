namespace net.taltaza.data
{
	using System;
	using System.Collections;
	using System.IO;
	
	/// <summary> Title: DataWrapper
	/// Description: Used to hold a table (or set of tables) from a particular file
	/// (or stream) format.  Provides generic methods to access and manipulate the
	/// table rows and columns, including metadata.
	/// 
	/// </summary>
	public class CSVWrapper:DataWrapper
	{
		
		public const int PREVIEW_CHUNK = 1000;
		
		protected System.Collections.ArrayList rows;
		
		public System.Collections.ArrayList headers;
		
		public int rr;
		
		public int cc;
		
		private int table;
		
		public static CSVWrapper Stream2CSVWrapper(System.IO.Stream s)
		{
			CSVLexer l = new CSVLexer(s);
			CSVParser p = new CSVParser(l);
			
			p.file();
			return p.csvw;
		}
		
		public static CSVWrapper Stream2Schema(System.IO.StreamReader sr, ref char separator)
		{
			CSVWrapper w = new CSVWrapper();
			string line = null;
			
			separator = ',';
			string header = null;
			
			// rr starts at -1 so that AddColumn treats the first line read as the header; each
			// later NewRow moves rr on by one.
			w.rr = - 1;
			while (!sr.EndOfStream)
			{
				line = sr.ReadLine();
				w.cc = 0; // start at the beginning
				if (header == null)
				{
					// Only the header line picks the separator; every later line is split with the
					// same character.
					header = line.Trim();
					string[] commaCells = header.Split((new char[]{','}));
					string[] tabCells = header.Split((new char[]{'\t'}));
					string[] spaceCells = header.Split((new char[]{' '}));
					
					// The separator giving strictly the most cells wins; on a tie, including a
					// line with no separator at all, it falls back to a space.
					if (commaCells.Length > tabCells.Length && commaCells.Length > spaceCells.Length)
					{
						separator = ',';
					}
					else if (tabCells.Length > commaCells.Length && tabCells.Length > spaceCells.Length)
					{
						separator = '\t';
					}
					else
					{
						separator = ' ';
					}
				}
				else
				{
					// start with a fresh row
					w.NewRow();
				}
				string[] cells = line.Split((new char[]{separator}));
				
				foreach (string val in cells)
				{
					w.AddColumn(val);
				}
				
				// rr reaches 999 after the thousandth data row, so at most PREVIEW_CHUNK rows are
				// sampled for types.
				if ((header != null) && (w.rr == 999))
				{
					// we don't need to pre-determine the schema for an entire
					// file, so just read the schema for a sampling of rows
					break;
				}
			}
			
			// reset the stream
			sr.BaseStream.Position = 0;
			// After moving the base stream the reader's buffer still holds old text, so it must be
			// dropped before reading again.
			sr.DiscardBufferedData();
			
			// skip the first line...
			sr.ReadLine();
			return w;
		}
		
		
		
		public static CSVWrapper Reader2CSVWrapper(System.IO.TextReader s)
		{
			CSVLexer l = new CSVLexer(s);
			CSVParser p = new CSVParser(l);
			
			p.file();
			return p.csvw;
		}
		
		
		/// <summary> Constructor for the DataWrapper object</summary>
		public CSVWrapper()
		{
			rows = new System.Collections.ArrayList();
			headers = new System.Collections.ArrayList();
			// -2 means no line read yet; the first NewRow brings it to -1, the header state,
			// without adding a row.
			rr = - 2;
			cc = 0;
		}
		
		public int ActiveTable
		{
			get
			{
				return table;
			}
			
			set
			{
				this.table = value;
			}
		}

		public int TableCount
		{
			get
			{
				return 1;
			}
			
		}
		
		
		/// <summary> Indicates the number of rows in the active table
		/// </summary>
		public int RowCount
		{
			get
			{
				return rows.Count;
			}
			
		}
		
		public int RowCap
		{
			set
			{
				throw new System.Exception("not implemented");
			}
			
		}
		
		
		/// <summary> Returns the number of columns in the table
		/// </summary>
		public int ColCount
		{
			get
			{
				return headers.Count;
			}
			
		}
		
		/// <summary> Returns the name of the specified column.</summary>
		/// <param name="c">Column number
		/// </param>
		public string ColName(int c)
		{
			return ((ColumnHeader)headers[c]).Name;
		}
		
		public void  ColName(int c, string name)
		{
			((ColumnHeader)headers[c]).Name = name;
		}
		
		/// <summary> Returns the data type associated with a
		/// specified column
		/// </summary>
		/// <param name="c">Column number
		/// </param>
		public object ColType(int c)
		{
			return ((ColumnHeader)headers[c]).DataType;
		}
		
		public void  ColType(int c, object t)
		{
			((ColumnHeader)headers[c]).DataType = (System.Type)t;
		}
		public System.Type MSColType(int c)
		{
			return (System.Type)ColType(c);
		}
		
		public void MSColType(int c, System.Type t)
		{
			ColType(c, t);
		}
		
		public int AddCol(string name, System.Type mstype)
		{
			throw new System.Exception("not implemented");
		}
		
		public int NewRow()
		{
			rr++;
			cc = 0;
			if (rr == - 1)
			{
				return - 1;
			}
			// A new row gets one null slot per known header, so cells beyond ColCount cannot be
			// set.
			ArrayList n = new ArrayList(headers.Count);
			for (int i = 0; i < headers.Count; i++)
			{
				n.Add(null);
			}
			rows.Add(n);
			return rows.Count - 1;
		}
		
		public void AddColumn(string val)
		{
			// While rr is -1, each value is a column name rather than data.
			if (rr == - 1)
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Name = val;
				ch.DataType = null;
				headers.Add(ch);
			}
			// a cell beyond the header (a trailing separator, a separator in quotes) has no column
			else if (cc < headers.Count)
			{
				// The first value seen in a column sets its type; later values that fail to parse
				// as that type reset it to the type of the failing value.
				if (ColType(cc) == null)
				{
					ColType(cc, DetermineType(val));
				}
				this[rr, cc] = val;
				try
				{
					switch (MSColType(cc).Name)
					{
						
						
						
						case "String": 
							break;
						
						
						case "Int32": 
							int.Parse(val);
							break;
						
						
						case "Int64": 
							long.Parse(val);
							break;
						
						
						
						case "Double": 
							double.Parse(val);
							break;
						}
				}
				catch
				{
					// The new type comes from this value alone, so a column can move from long
					// back to int if an int-sized value fails the current type.
					ColType(cc, DetermineType(val));
				}
			}
			cc++;
		}
		
		private System.Type DetermineType(string val)
		{
			try
			{
				// Types are tried narrowest first: "42" is int, "3000000000" is long, "1.5" is
				// double, anything else string.
				int.Parse(val);
				return typeof(int);
			}
			catch
			{
			}

			try
			{
				long.Parse(val);
				return typeof(long);
			}
			catch
			{
			}

			try
			{
				double.Parse(val);
				return typeof(double);
			}
			catch
			{
			}
			return typeof(string);
		}
		/// <summary> Returns the value for the specified row/column
		/// </summary>
		public System.Object this[int r, int c]
		{
			get
			{
				ArrayList row = (ArrayList) rows[r];
				return row[c];
			}
			
			set
			{
				ArrayList row = (ArrayList) rows[r];
				row[c] = value;
			}
		}

		
		private int NewColHeader(string name, System.Type mstype)
		{
			throw new System.Exception("not implemented");
		}
		
		private int NewEmptyCol()
		{
			throw new System.Exception("not implemented");
		}
		
		protected class ColumnHeader
		{
			public string Name;
			public System.Type DataType;
			
			
			public ColumnHeader()
			{
			}
		}
	}
}
