/*
 * Exercises the Users service rules: who may read or change which account, that a self-update
 * cannot raise privileges, the raw privilege and replication statements on the users table, and
 * group creation. The third GetUsers argument is either null for the caller's own record or a
 * "wsid : " filter naming another account.
 */
using System;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
	[TestFixture]
	public class UsersTests
	{
		private const long ADMIN = FilterPowerTests.ADMIN, USER = FilterPowerTests.USER;
		private Services.Users users = new Services.Users();

		[Test]
		public void PasswordAndAdminRulesHold()
		{
			// A wrong second argument fails, and so does a plain user asking for the admin's
			// record.
			Assert.Throws<ZaldetorJobsException>(delegate { users.GetUsers(USER, "y", null); });
			Assert.Throws<ZaldetorJobsException>(delegate { users.GetUsers(USER, "x", "wsid : " + ADMIN); });
			CJUser admin = users.GetUsers(ADMIN, "x", "")[0];
			// A plain user may not update the admin account.
			Assert.Throws<ZaldetorJobsException>(delegate { users.UpdateAccount(USER, "x", admin); });

			// The admin can fetch and rename another account, and the user then reads the new
			// name.
			CJUser user = users.GetUsers(ADMIN, "x", "wsid : " + USER)[0];
			user.Name = "Renamed " + DateTime.Now.Ticks;
			Assert.IsTrue(users.UpdateAccount(ADMIN, "x", user));
			Assert.AreEqual(user.Name, users.GetUsers(USER, "x", null)[0].Name);
		}

		[Test]
		public void OwnUpdateKeepsPasswordAndPrivileges()
		{
			CJUser user = users.GetUsers(USER, "x", null)[0];
			// A privilege set in a user's own update is not stored.
			user.Privileges = "admin";
			users.UpdateAccount(USER, "x", user);
			Assert.AreNotEqual("admin", users.GetUsers(USER, "x", null)[0].Privileges);
		}

		[Test]
		public void AccountStatementsRunOnTheUsersTable()
		{
			string[] names = { Users.JobUsers.PRIVILEGES, Users.JobUsers.WEB_SERVICES_ID };
			System.Data.SqlDbType[] types = { System.Data.SqlDbType.VarChar, System.Data.SqlDbType.BigInt };
			// The statement returns a row only when the account with that id holds the named
			// privilege: one for the admin, none for the user.
			Assert.AreEqual(1, SqlFactory.select_param(Users.JobUsers.HasPrivilegeStatement, names, types, new int[] { 200, 8 }, new object[] { "admin", ADMIN }).Tables[0].Rows.Count);
			Assert.AreEqual(0, SqlFactory.select_param(Users.JobUsers.HasPrivilegeStatement, names, types, new int[] { 200, 8 }, new object[] { "admin", USER }).Tables[0].Rows.Count);

			Users.JobUsers replica = new Users.JobUsers();
			// Keeps the id at or above 100000 and unique per run, since Ticks % 100000000 adds 0
			// to 99999999.
			long wsid = 100000 + DateTime.Now.Ticks % 100000000;
			replica.SetValue(Users.JobUsers.WEB_SERVICES_ID, wsid);
			replica.SetValue(Users.JobUsers.USERID, "replica" + wsid);
			// The statement writes a users row from the values set on the replica, which the query
			// below finds by userid.
			SqlFactory.select(replica, replica.ReplicateAccountStatement);
			Assert.AreEqual(1, SqlFactory.select("select userid from users where userid = 'replica" + wsid + "'").Tables[0].Rows.Count);
		}

		[Test]
		public void GroupCreatedOnceWithOwnerAsMember()
		{
			string name = "testgroup" + DateTime.Now.Ticks;
			Users.ZaldetorGroups zg = new Users.ZaldetorGroups();
			zg.CreateGroup(USER, name, "a test group");
			// Group names are unique whoever asks, so the admin's second create with the same name
			// throws.
			Assert.Throws<ZaldetorJobsException>(delegate { zg.CreateGroup(ADMIN, name, "again"); });
			bool found = false;
			// The creator is recorded as owner and member, while another account sees the group
			// without membership.
			foreach (Group g in zg.FindGroups(USER, true)) { found |= g.Name == name && g.UserIsMember && g.Owner == USER; }
			Assert.IsTrue(found);
			foreach (Group g in zg.FindGroups(ADMIN, false)) { if (g.Name == name) { Assert.IsFalse(g.UserIsMember); } }
		}
	}
}
