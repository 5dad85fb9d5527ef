using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A database server as the servers and mydbhosts tables describe it (see DataConverter.dataSet2Server).
	/// </summary>
	public class Server
	{
		public string CStringExtra;
		public string Pass;
		public int Queue;
		public string Target;
		public string User;
		public string Host;
		public string Catalog;
		public string Name;
		public int ExecLimit;
		public string Priv;
		public int Rank;
		public int Type;

		/// <summary>
		/// Connection string for this server's catalog with its login; CStringExtra is appended as it is.
		/// </summary>
		public string CString
		{
			get { return "Data Source=" + Host + ";Initial Catalog=" + Catalog + ";User ID=" + User + ";Password=" + Pass + ";" + CStringExtra; }
		}
	}
}
