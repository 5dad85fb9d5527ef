using System;
using System.Data;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Users
{
	/// <summary>
	/// Parameters and statements for the groups a user belongs to.
	/// </summary>
	public class JobGroups : SqlJob
	{
		public const string WEB_SERVICES_ID = "@WebServicesID";

		/// <summary>
		/// The tables published in the groups the user is a member of (status 2), with their
		/// owner's MyDB and user id and the group name.
		/// </summary>
		public static string ListGroupTablesStatement =
			"\r\nselect gt.tablename,u.mydbname,u.userid,u.webservicesid,g.name as groupname" +
			"\r\nfrom grouptables gt, groupmembers gm, users u, groups g" +
			"\r\nwhere gm.webservicesid = @WebServicesID and gm.status = 2" +
			"\r\nand gm.gid = gt.gid and g.gid = gt.gid and gt.webservicesid = u.webservicesid";

		public JobGroups() : base()
		{
			Add(WEB_SERVICES_ID, new JobInfo(SqlDbType.BigInt, 0, 0));
		}
	}
}
