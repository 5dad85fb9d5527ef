using System;
using System.Data;
using System.Data.SqlClient;

using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Jobs
{
	/// <summary>
	/// Direct reads of a user's MyDB.
	/// </summary>
	public class MyDBJobs
	{
		public string[] Tables(long wsid)
		{
			return Tables(wsid, "MYDB");
		}

		/// <summary>
		/// The user tables of the user's MyDB, or of the catalog of the context's quick server.
		/// </summary>
		public string[] Tables(long wsid, string context)
		{
			DataTable t = select(server(wsid, context), "select name from sysobjects where xtype = 'U' order by name", 0, int.MaxValue);
			string[] names = new string[t.Rows.Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = t.Rows[i][0].ToString();
			}
			return names;
		}

		/// <summary>
		/// The table's first rows.
		/// </summary>
		public DataSet PreviewTable(long wsid, string table, int rows, string context)
		{
			DataSet ds = new DataSet();
			ds.Tables.Add(select(server(wsid, context), "select * from [" + table.Replace("]", "]]") + "]", 0, rows));
			return ds;
		}

		private Server server(long wsid, string context)
		{
			if (ZaldetorJobs.IsMyDB(context)) { return new ZaldetorUsers().MyDBServerObject(wsid); }
			return new edu.zennelor.Zaldetor.Servers.ZaldetorServers().ClosestQueue(ID.SERVICE_ID, wsid, context, 0);
		}

		private DataTable select(Server s, string qry, int start, int max)
		{
			using (SqlConnection con = new SqlConnection(s.CString))
			{
				DataTable t = new DataTable("Table");
				new SqlDataAdapter(qry, con).Fill(start, max, t);
				return t;
			}
		}
	}
}
