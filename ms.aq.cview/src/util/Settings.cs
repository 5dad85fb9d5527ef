/*
 * Holds application-wide constants; TMPPREFIX is read once from the "tmpprefix" app setting when
 * the class is first used.
 */
using System.Configuration;

namespace ms.aq.cview.util {
	public abstract class Settings {
		public const int RANGE_CAP = 5000;
		public static string TMPPREFIX = ConfigurationSettings.AppSettings["tmpprefix"];
		public const int SERIES_CAP = 10;
		public static int AXI_UNDEF = -9999999;

		public const string SESSION_SS_KEY = "SSSK";

		

		public const string XDIM_PREF = "XDIM_";
		public const string YDIM_PREF = "YDIM_";
	}


}
