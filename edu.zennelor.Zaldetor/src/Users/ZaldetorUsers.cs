using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Users
{
	public class ZaldetorUsers
	{
		/// <summary>
		/// The user's MyDB host with its login, and the user's MyDB as catalog.
		/// </summary>
		public const string MyDBServerObjectStatement =
			"\r\nselect m.mydbhost as name,m.server as host,u.mydbname as cat,m.usr,m.pass as password" +
			"\r\nfrom mydbhosts m,users u" +
			"\r\nwhere u.webservicesid = @WebServicesID and u.mydbhost = m.mydbhost";

		/// <summary>
		/// The form a password is kept in (users.pwencrypted): the SHA-1 of its UTF-8 bytes in hex.
		/// </summary>
		public static string HashPassword(string password)
		{
			return HexEncoding.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
		}

		/// <summary>
		/// where is a condition on the users table; any id but ID.SERVICE_ID sees only its own row.
		/// </summary>
		public User[] FindUser(long id, string where)
		{
			string qry = JobUsers.FindUserStatement + "where (" + where + ")";
			if (id != ID.SERVICE_ID) { qry += " and webservicesid = @ID"; }
			return DataConverter.dataSet2User(SqlFactory.select_param(qry, new string[] { "@ID" }, new SqlDbType[] { SqlDbType.BigInt },
				new int[] { 0 }, new object[] { id }));
		}

		public long GetWebServiceId(long id, string userId)
		{
			JobUsers ju = new JobUsers();
			ju.SetValue(JobUsers.USERID, userId);
			DataSet ds = SqlFactory.select(ju, JobUsers.GetUniqueUserIdStatement);
			if (ds.Tables[0].Rows.Count == 0) { throw new ZaldetorJobsException("Unknown user " + userId); }
			return Convert.ToInt64(ds.Tables[0].Rows[0][0]);
		}

		public Server MyDBServerObject(long wsid)
		{
			JobUsers ju = new JobUsers();
			ju.SetValue(JobUsers.WEB_SERVICES_ID, wsid);
			Server[] s = DataConverter.dataSet2Server(SqlFactory.select(ju, MyDBServerObjectStatement));
			if (s.Length == 0) { throw new ZaldetorJobsException("No MyDB for " + wsid); }
			return s[0];
		}
	}
}
