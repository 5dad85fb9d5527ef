using System;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Services
{
	public class CJUserHelper
	{
		/// <summary>
		/// One line: id, user id, name, email, privileges, email level, visibility, creation time.
		/// </summary>
		public static string CJUser2String(CJUser user)
		{
			return user.WebServicesID + " " + user.UserID + " '" + user.Name + "' " + user.Email + " [" + user.Privileges + "] emaillevel=" +
				user.EmailLevel + " gvisible=" + user.GVisible + " created " + user.TimeCreated;
		}
	}
}
