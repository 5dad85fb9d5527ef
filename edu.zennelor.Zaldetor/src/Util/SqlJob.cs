using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// The parameters of a statement, kept by name in the order they were added; SqlFactory turns
	/// them into SqlParameters.
	/// </summary>
	public class SqlJob
	{
		private OrderedDictionary infos = new OrderedDictionary();

		public ICollection Keys
		{
			get { return infos.Keys; }
		}

		/// <summary>
		/// Adding a name twice replaces its entry.
		/// </summary>
		public void Add(string key, JobInfo info)
		{
			infos[key] = info;
		}

		public void SetValue(string key, object value)
		{
			((JobInfo)infos[key]).Value = value;
		}

		internal void AddParameters(SqlCommand com)
		{
			foreach (DictionaryEntry e in infos)
			{
				JobInfo info = (JobInfo)e.Value;
				SqlParameter p = com.Parameters.Add((string)e.Key, info.Type, info.Size);
				p.Value = info.Value == null ? DBNull.Value : info.Value;
			}
		}
	}
}
