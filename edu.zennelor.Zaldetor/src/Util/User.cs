/*
 * One users row as plain public fields, filled by DataConverter.dataSet2User; it holds no logic.
 */
using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// A row of the users table (see DataConverter.dataSet2User).
	/// </summary>
	public class User
	{
		public bool GVisible;
		public string UserID;
		public string Name;
		public string Email;
		public string PWEncrypted;
		public long WebServicesID;
		public string Privileges;
		public DateTime TimeCreated;
		public long CreatedBy;
		public int EmailLevel;
		public string MyDBHost;
		public string MyDBName;
		public int MyDBMinSize;
		public int MyDBMaxSize;
		public DateTime LastModified;
	}
}
