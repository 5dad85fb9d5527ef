using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A row of the groups table with the reader's membership flag (see DataConverter.dataSet2Group).
	/// </summary>
	public class Group
	{
		public bool UserIsMember;
		public string Name;
		public string Description;
		public long Owner;
		public long GID;
		public string AdminID;
	}
}
