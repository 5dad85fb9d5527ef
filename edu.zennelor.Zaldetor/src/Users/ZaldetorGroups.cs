using System;
using System.Data;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Users
{
	/// <summary>
	/// Groups of users that share MyDB tables. A member has a groupmembers row with status 2.
	/// </summary>
	public class ZaldetorGroups
	{
		private const string GroupExistsStatement = "select gid from groups where name = @Name";

		private const string CreateGroupStatement =
			"\r\ninsert into groups (name, description, owner) values (@Name, @Description, @WebServicesID)" +
			"\r\ninsert into groupmembers (gid, webservicesid, status) values (scope_identity(), @WebServicesID, 2)";

		private const string MemberGroupsStatement =
			"\r\nselect g.gid,g.name,g.description,g.owner,u.userid as adminid,1 as ismember" +
			"\r\nfrom groups g, groupmembers gm, users u" +
			"\r\nwhere gm.gid = g.gid and gm.webservicesid = @WebServicesID and gm.status = 2 and u.webservicesid = g.owner";

		private const string OtherGroupsStatement =
			"\r\nunion" +
			"\r\nselect g.gid,g.name,g.description,g.owner,u.userid as adminid,0 as ismember" +
			"\r\nfrom groups g, users u" +
			"\r\nwhere u.webservicesid = g.owner and g.gid not in" +
			"\r\n(select gid from groupmembers where webservicesid = @WebServicesID and status = 2)";

		private const string CanReadTableStatement =
			"\r\nselect count(*) from grouptables gt, groupmembers gm" +
			"\r\nwhere gt.webservicesid = @Owner and gt.tablename = @Table" +
			"\r\nand gm.gid = gt.gid and gm.webservicesid = @WebServicesID and gm.status = 2";

		private static string[] names = new string[] { "@WebServicesID", "@Name", "@Description" };
		private static SqlDbType[] types = new SqlDbType[] { SqlDbType.BigInt, SqlDbType.VarChar, SqlDbType.VarChar };
		private static int[] sizes = new int[] { 0, 100, 1000 };

		/// <summary>
		/// The owner becomes the first member; a name already taken throws.
		/// </summary>
		public void CreateGroup(long wsid, string name, string description)
		{
			object[] values = new object[] { wsid, name, description };
			if (SqlFactory.select_param(GroupExistsStatement, names, types, sizes, values).Tables[0].Rows.Count > 0)
			{
				throw new ZaldetorJobsException("A group called '" + name + "' already exists.");
			}
			SqlFactory.nonselect_param(CreateGroupStatement, names, types, sizes, values);
		}

		/// <summary>
		/// The groups wsid is a member of (ismember 1); unless memberOnly, also all other groups (ismember 0).
		/// </summary>
		public Group[] FindGroups(long wsid, bool memberOnly)
		{
			string qry = MemberGroupsStatement + (memberOnly ? "" : OtherGroupsStatement);
			return DataConverter.dataSet2Group(SqlFactory.select_param(qry, new string[] { "@WebServicesID" },
				new SqlDbType[] { SqlDbType.BigInt }, new int[] { 0 }, new object[] { wsid }));
		}

		/// <summary>
		/// The reader owns the table, or is a member of a group the table is published in.
		/// </summary>
		public bool CanReadTable(long wsid, long ownerWsid, string table)
		{
			if (wsid == ownerWsid) { return true; }
			object n = SqlFactory.select_param(CanReadTableStatement, new string[] { "@WebServicesID", "@Owner", "@Table" },
				new SqlDbType[] { SqlDbType.BigInt, SqlDbType.BigInt, SqlDbType.VarChar }, new int[] { 0, 0, 100 },
				new object[] { wsid, ownerWsid, table }).Tables[0].Rows[0][0];
			return Convert.ToInt64(n) > 0;
		}
	}
}
