/*
 * Runs SQL against the portal database named by the Portal.DBconnection setting, and copies a
 * DataWrapper's columns and rows into a new SQL table. Each query kind comes in two forms. The
 * one-argument form opens its own connection through FetchPDBCom and closes it in a finally block.
 * The two-argument form reuses the caller's open command and leaves the connection to the caller.
 * LoadDataWrapperAsXYZ first lets MakeXYZ append unit-vector columns and then builds the table, so
 * those columns become table columns too.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection.Emit;

using net.taltaza.data;
using net.taltaza.VOTable;

namespace net.taltaza {
	public abstract class DBUtil {
		/// <summary>
		/// Read once, when the class is first used; every connection FetchPDBCom opens uses this
		/// string.
		/// </summary>
		public static string pDB = ConfigurationSettings.AppSettings["Portal.DBconnection"];

        public static DataSet PDBSelect(string qry) {
			// The connection is opened here and closed in finally even when Fill throws; the
			// returned DataSet still holds its rows after the close because it keeps them in
			// memory.
			SqlCommand com = FetchPDBCom();
			
			DataSet ds = null;
			try {
				 ds = PDBSelect(qry, com );
			} finally {
				com.Connection.Close();
			}
			return ds;	
		}
            
        //The callee should call close on the connection
        public static DataSet PDBSelect(string qry, SqlCommand com ){
            com.CommandText = qry;
            // The adapter gets a command whose connection is already open, so Fill runs on it and
            // leaves it open for the caller.
            SqlDataAdapter da = new SqlDataAdapter(com);
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds;
        }

		public static void PDBExecute(string qry) {
			// Same open, delegate, close-in-finally pattern as the query overload, so a failing
			// statement still releases the connection.
			SqlCommand com = FetchPDBCom();
			try {
				PDBExecute(qry, com);
			} finally {
				com.Connection.Close();
			
			}
		}

		//The callee should call close on the connection
		public static void PDBExecute(string qry, SqlCommand com) {
			com.CommandText = qry;
			com.ExecuteNonQuery();
		}

		public static object PDBScalar(string qry) {
			// The try returns the scalar, and the finally still closes the connection before the
			// value reaches the caller.
			SqlCommand com= FetchPDBCom();
			try {
				return PDBScalar(qry,com);
			} finally {
				com.Connection.Close();
			}
		}
	
		//The callee should call close on the connection
		public static object PDBScalar(string qry, SqlCommand com) {
			com.CommandText = qry;
			// ExecuteScalar gives the first column of the first row, or null when the query
			// returns no rows.
			return com.ExecuteScalar(); 
		}
		
		//close this connection when you are done!
		private static SqlCommand FetchPDBCom() {
			// Returns a bare command on a freshly opened connection; callers set CommandText and
			// must close command.Connection, as the public one-argument methods do in their
			// finally blocks.
			SqlCommand command = new SqlCommand();
			command.Connection = new SqlConnection(pDB);
			command.Connection.Open();
			return command;
		}

		public static void LoadDataWrapperAsXYZ(DataWrapper dw, SqlCommand command, string tableName) {
			// MakeXYZ must run before LoadDataWrapper builds CREATE TABLE, because the column list
			// is read from the wrapper at that point.
			MakeXYZ(dw);
			LoadDataWrapper(dw, command, tableName);
		}


		public static void LoadDataWrapper(DataWrapper dw, SqlCommand command, string tableName) {
			// Both commands share the caller's connection: com1 runs the single CREATE TABLE and
			// com2 is reused for every row's INSERT.
			SqlCommand com1 = new SqlCommand(), com2 = new SqlCommand();
				
			// Copying the transaction keeps the new commands inside the caller's transaction;
			// SqlClient refuses to run a command on a connection with a pending local transaction
			// unless the command is enlisted in it.
			if(command.Transaction != null) {
				com1.Transaction = command.Transaction;
				com2.Transaction = command.Transaction;
			}

			com1.Connection = command.Connection;
			com2.Connection = command.Connection;
			
			// A closing bracket inside a name is doubled, so a]b becomes [a]]b] and cannot end the
			// identifier early; column names are quoted the same way.
			string quotedTable = "[" + tableName.Replace("]", "]]") + "]";

			//build up and execute the create statement
			string comString = "CREATE TABLE " + quotedTable + " (";
			for(int i = 0; i < dw.ColCount;i++) {
				// Each column's SQL type comes from VOTableUtil.GetSqlDBType applied to that
				// column's MSColType.
				comString += "[" + dw.ColName(i).Replace("]", "]]") + "] " + VOTableUtil.GetSqlDBType(dw.MSColType(i));
				if(i < dw.ColCount - 1) comString += ",";				
			}
			// For columns ra and dec this yields CREATE TABLE [t] ([ra] T1,[dec] T2), with commas
			// placed only between columns.
			comString += ")";
			com1.CommandText = comString;
			com1.ExecuteNonQuery();
			
			//insert the data

			//build up and execute the insert statement
			comString = "";
			// One INSERT per row. Each value is bound to a parameter @p0 to @p(n-1) instead of
			// being written into the text, so the statement text is the same for every row.
			for(int row = 0; row < dw.RowCount; row++) {
				comString += "insert into " + quotedTable + " values(";
				// Clears the previous row's parameters; otherwise they would stay attached beside
				// the new @p0 to @p(n-1).
				com2.Parameters.Clear();
				for(int col = 0; col < dw.ColCount;col++) {
					object val = dw[row, col];
					// A null cell is sent as DBNull.Value because SqlClient treats a null
					// parameter value as missing, not as SQL NULL.
					if(val == null) val = DBNull.Value;
					comString += "@p" + col;
					com2.Parameters.Add(new SqlParameter("@p" + col, val));
					if(col < dw.ColCount - 1) comString += ",";				
				}
				comString += ") ";
				com2.CommandText = comString;
				com2.ExecuteNonQuery();
				// Reset so the next row starts a fresh statement instead of appending to this one.
				comString = "";
			}			
		}


		//
		//will always return a point, if no 3d data can be found the object is placed in the 
		//middle of the celestial sphere (a row without ra or dec gets 0, 0, 0).
		//
		public static void MakeXYZ(DataWrapper dw) {
			// Column names match ra and dec case-insensitively; if several columns match, the last
			// one found is used.
			string raName = "ra", decName = "dec";
			int raCol = -1, decCol = -1;
			for(int i = 0; i < dw.ColCount;i++) {
				if(dw.ColName(i).ToLower().CompareTo(raName) == 0)
					raCol = i;
				if(dw.ColName(i).ToLower().CompareTo(decName) == 0)
					decCol = i;
			}
			// The cx, cy and cz columns are added only when both ra and dec exist; otherwise the
			// wrapper is left exactly as it was.
			if(raCol > -1 && decCol > -1) {
				string cxName = "cx", cyName = "cy", czName = "cz";
				// Degrees-to-radians factor; ra and dec are taken as degrees.
				double dtr = (Math.PI/180.0);
				int xCol = dw.AddCol(cxName, typeof(double));
				int yCol = dw.AddCol(cyName, typeof(double));
				int zCol = dw.AddCol(czName, typeof(double));

				for(int row = 0; row < dw.RowCount;row++) {
					// A null or DBNull in either coordinate gives that row the point 0, 0, 0.
					if(dw[row, raCol] == null || dw[row, raCol] is DBNull || dw[row, decCol] == null || dw[row, decCol] is DBNull) {
						dw[row, xCol] = dw[row, yCol] = dw[row, zCol] = 0.0;
						continue;
					}
					// Values go through ToString and Double.Parse, so numbers stored as text and
					// numbers stored as numeric types are both read.
					double dra = Double.Parse(dw[row, raCol].ToString());
					double ddec = Double.Parse(dw[row, decCol].ToString());
					// Unit vector on the sphere: ra 90, dec 0 gives cx = cos 0 · cos 90 = 0, cy =
					// 1, cz = 0, and dec 90 gives cz = 1 whatever ra is.
					dw[row, xCol] = Math.Cos(ddec*dtr)*Math.Cos(dra*dtr);
					dw[row, yCol] = Math.Cos(ddec*dtr)*Math.Sin(dra*dtr);
					dw[row, zCol] = Math.Sin(ddec*dtr);					
				}
			}
		}

		
	}
}
