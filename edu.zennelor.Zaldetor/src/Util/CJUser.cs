using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// The account as the Users web service hands it out (see DataConverter.dataSet2CJUser);
	/// Password is only read by UpdateAccount, never filled from the database.
	/// </summary>
	public class CJUser
	{
		public bool GVisible;
		public string UserID;
		public string Name;
		public string Email;
		public long WebServicesID;
		public string Privileges;
		public DateTime TimeCreated;
		public int EmailLevel;
		public string Password;
	}
}
