namespace net.taltaza.data
{
	using System;
	
	/// <summary> Title: DataWrapper
	/// Description: Used to hold a table (or set of tables) from a particular file
	/// (or stream) format.  Provides generic methods to access and manipulate the
	/// table rows and columns, including metadata.
	/// 
	/// This interface is implemented for each format (i.e. CSVWrapper).
	/// </summary>
	public interface DataWrapper
	{
		
		/// <summary> Gets or sets the active table.
		/// </summary>
		int ActiveTable
		{
			get;
			
			set;
		}

		/// <summary> Returns the number of tables.
		/// </summary>
		int TableCount
		{
			get;
			
		}

		
		/// <summary> Returns the number of rows in the active table.
		/// </summary>
		int RowCount
		{
			get;
			
		}

		/// <summary> Returns the number of columns in the active table.
		/// </summary>
		int ColCount
		{
			get;
			
		}

		/// <summary> Limit the number of rows.  Useful when manipulating
		/// extremely large results (i.e. for reading data for just
		/// pagination, and then going back to get another segment.
		/// </summary>
		int RowCap
		{
			set;
		}

		/// <summary>
		/// Returns the name of column c, taken from the header line.
		/// </summary>
		string ColName(int c);

		void  ColName(int c, string name);
		
		
		/// <summary> Returns the data type associated with a
		/// specified column
		/// </summary>
		System.Object ColType(int c);

		/// <summary>
		/// The value must be a System.Type; it is cast without checking.
		/// </summary>
		void ColType(int c, System.Object t);

		/// <summary>
		/// The column type as a .NET type, the same value ColType returns.
		/// </summary>
		System.Type MSColType(int c);

		void MSColType(int c, System.Type t);


		/// <summary>
		/// Returns the index of the new row, or -1 when the call only moves to the header line.
		/// </summary>
		int NewRow();

		/// <summary>
		/// Adds a column with the given name and .NET type and returns its index.
		/// </summary>
		int AddCol(string name, System.Type mstype);

		/// <summary> Returns an Object value for a specified cell, or null
		/// if the cell is empty
		/// </summary>
		System.Object this[int r, int c]
		{
			get;
			set;
		}
	}
}
