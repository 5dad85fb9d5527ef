/*
 * Public methods build a SqlCommand from raw text, a SqlJob's entries or parallel arrays of names,
 * types, sizes and values, then pass it to the internal select or nonselect. Those attach a fresh
 * connection, then fill a DataSet or return the affected-row count.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// Static helpers that run statements on the jobs catalog (BatchAdmin), one connection per call.
	/// </summary>
	public class SqlFactory
	{
		/// <summary>
		/// Read once when the class is first used; every call below connects with it.
		/// </summary>
		public static string JOBS_STRING = ConfigurationManager.AppSettings["BatchAdminCSTRING"];

		public static DataSet select(string qry)
		{
			return select(new SqlCommand(qry));
		}

		/// <summary>
		/// The job's entries all become parameters of the statement.
		/// </summary>
		public static DataSet select(SqlJob job, string qry)
		{
			SqlCommand com = new SqlCommand(qry);
			job.AddParameters(com);
			return select(com);
		}

		public static DataSet select_param(string qry, string[] names, SqlDbType[] types, int[] sizes, object[] values)
		{
			return select(command(qry, names, types, sizes, values));
		}

		public static void nonselect_param(string qry, string[] names, SqlDbType[] types, int[] sizes, object[] values)
		{
			nonselect(command(qry, names, types, sizes, values));
		}

		public static object scalar(string qry)
		{
			using (SqlConnection con = new SqlConnection(JOBS_STRING))
			{
				SqlCommand com = new SqlCommand(qry, con);
				con.Open();
				// The scalar is returned before the using block disposes the connection.
				return com.ExecuteScalar();
			}
		}

		public static void insert(string qry)
		{
			nonselect(new SqlCommand(qry));
		}

		internal static SqlCommand command(string qry, string[] names, SqlDbType[] types, int[] sizes, object[] values)
		{
			SqlCommand com = new SqlCommand(qry);
			// The four arrays are read in parallel by index, so each must be at least as long as
			// names.
			for (int i = 0; i < names.Length; i++)
			{
				// A null value is sent as DBNull.Value.
				com.Parameters.Add(names[i], types[i], sizes[i]).Value = values[i] == null ? DBNull.Value : values[i];
			}
			return com;
		}

		internal static DataSet select(SqlCommand com)
		{
			return select(com, 0, 0);
		}

		/// <summary>
		/// With max above 0 only max rows of the first result, from row start, are kept.
		/// </summary>
		internal static DataSet select(SqlCommand com, int start, int max)
		{
			using (SqlConnection con = new SqlConnection(JOBS_STRING))
			{
				// Any connection the command already had is replaced, so it always runs on the
				// jobs catalog.
				com.Connection = con;
				DataSet ds = new DataSet();
				// No Open here: SqlDataAdapter.Fill opens and closes a closed connection itself.
				if (max > 0) { new SqlDataAdapter(com).Fill(ds, start, max, "Table"); }
				else { new SqlDataAdapter(com).Fill(ds); }
				return ds;
			}
		}

		internal static int nonselect(SqlCommand com)
		{
			using (SqlConnection con = new SqlConnection(JOBS_STRING))
			{
				com.Connection = con;
				con.Open();
				// Returns the number of rows the statement affected.
				return com.ExecuteNonQuery();
			}
		}
	}
}
