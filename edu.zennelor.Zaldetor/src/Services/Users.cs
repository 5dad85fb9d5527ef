using System;
using System.Data;
using System.Web.Services;

using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Services
{
	/// <summary>
	/// Reading and changing accounts. The caller's password must match; only an account with the
	/// admin privilege may read or change another account.
	/// </summary>
	[WebService(Namespace = "Users.Zaldetor.zennelor.edu",
		Description = "This is an <b>XML Web Services</b> interface to the <b>ZALDETOR</b> accounts.")]
	public class Users : System.Web.Services.WebService
	{
		public const string ADMIN_PRIVILEGE = "admin";

		/// <summary>
		/// filter is "wsid : N" for account N, or null or empty for the caller's own.
		/// </summary>
		[WebMethod(Description = "Return the accounts the filter names (\"wsid : N\", or empty for your own)")]
		public CJUser[] GetUsers(long wsid, string password, string filter)
		{
			long target = wsid;
			if (filter != null && filter.Trim().Length > 0)
			{
				string[] parts = filter.Split(':');
				if (parts.Length != 2 || parts[0].Trim().ToLower() != "wsid")
				{
					throw new ZaldetorJobsException("Unknown filter " + filter);
				}
				target = long.Parse(parts[1].Trim());
			}
			Authorize(wsid, password, target);
			return DataConverter.dataSet2CJUser(Account(target));
		}

		/// <summary>
		/// Stores the account's fields; a null Password keeps the stored one. Only an admin's update
		/// sets privileges.
		/// </summary>
		[WebMethod(Description = "Change an account")]
		public bool UpdateAccount(long wsid, string password, CJUser user)
		{
			User caller = Authorize(wsid, password, user.WebServicesID);
			User old = DataConverter.dataSet2User(Account(user.WebServicesID))[0];
			JobUsers ju = new JobUsers();
			ju.SetValue(JobUsers.USERID, user.UserID);
			ju.SetValue(JobUsers.NAME, user.Name);
			ju.SetValue(JobUsers.EMAIL, user.Email);
			ju.SetValue(JobUsers.PASSWORD, user.Password == null ? old.PWEncrypted : ZaldetorUsers.HashPassword(user.Password));
			ju.SetValue(JobUsers.WEB_SERVICES_ID, user.WebServicesID);
			ju.SetValue(JobUsers.PRIVILEGES, user.Privileges);
			ju.SetValue(JobUsers.EMAIL_LEVEL, user.EmailLevel);
			ju.SetValue(JobUsers.GVISIBLE, user.GVisible);
			SqlFactory.select(ju, IsAdmin(caller) ? JobUsers.UpdateAccountAdminStatement : JobUsers.UpdateAccountStatement);
			return true;
		}

		/// <summary>
		/// Returns the caller's account if the password matches and the caller may reach account target.
		/// </summary>
		private User Authorize(long wsid, string password, long target)
		{
			User[] u = DataConverter.dataSet2User(Account(wsid));
			if (u.Length == 0 || password == null || u[0].PWEncrypted != ZaldetorUsers.HashPassword(password))
			{
				throw new ZaldetorJobsException("Wrong user id or password.");
			}
			if (target != wsid && !IsAdmin(u[0]))
			{
				throw new ZaldetorJobsException("You may not access account " + target + ".");
			}
			return u[0];
		}

		/// <summary>
		/// The users row of account wsid.
		/// </summary>
		private static DataSet Account(long wsid)
		{
			JobUsers ju = new JobUsers();
			ju.SetValue(JobUsers.WEB_SERVICES_ID, wsid);
			return SqlFactory.select(ju, JobUsers.FindUserStatement + "where webservicesid = @WebServicesID");
		}

		private static bool IsAdmin(User u)
		{
			return u.Privileges != null && u.Privileges.ToLower().IndexOf(ADMIN_PRIVILEGE) > -1;
		}
	}
}
