using System;

namespace edu.zennelor.Zaldetor
{
	/// <summary>
	/// A MyDB table, with its owner and the group it is published in (see DataConverter.dataSet2Table).
	/// </summary>
	public class Table
	{
		public string Name;
		public string MyDBName;
		public string UserID;
		public long OwnerWSID;
		public string GroupName;
	}
}
