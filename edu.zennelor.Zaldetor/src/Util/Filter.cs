using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A query filter rule (see DataConverter.dataSet2Filter).
	/// </summary>
	public class Filter
	{
		public string MatchThis;
		public string ReplaceWith;
		public string Target;
		public int Queue;
		public bool CaseInsensitive;
		public bool FailOnMatch;
	}
}
