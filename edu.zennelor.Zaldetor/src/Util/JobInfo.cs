using System;
using System.Data;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// One parameter of a SqlJob: its SQL type, size and value.
	/// </summary>
	public class JobInfo
	{
		public SqlDbType Type;
		public int Size;
		public object Value;

		public JobInfo(SqlDbType type, int size, object value)
		{
			Type = type;
			Size = size;
			Value = value;
		}
	}
}
