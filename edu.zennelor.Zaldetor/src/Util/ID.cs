using System;

namespace edu.zennelor.Zaldetor.Util
{
	public class ID
	{
		/// <summary>
		/// The system's own id: calls made with it see every user's rows.
		/// </summary>
		public const long SERVICE_ID = -1;

		/// <summary>
		/// The most rows a statement holds in memory.
		/// </summary>
		public const int QUERY_MEM_CAP = 100000;
	}
}
