/*
 * Shared constants: integer codes for coordinate upload layouts, and the name, alias and column
 * names of a cross-match table.
 */
namespace net.taltaza {
	public struct FORMAT {
		public const int XYZ = 0;
		public const int RA_DEC_DEGREES = 1;
		public const int RA_DEC_HMS_SINGLE = 2;
		public const int RA_DEC_HMS_MULTI = 3;
	}

	public struct XMATCH_TABLE {
		public const string NAME = "#xmatch_table";
		public const string ALIAS = "xtable";
		public const string A = "xmatch_a";
		public const string AX = "xmatch_ax";
		public const string AY = "xmatch_ay";
		public const string AZ = "xmatch_az";
		public const string CHISQ = "xmatch_chisq";
		/// <summary>
		/// The O-suffixed names drop the xmatch_ prefix; both sets name the same five quantities.
		/// </summary>
		public const string AO = "a";
		public const string AXO = "ax";
		public const string AYO = "ay";
		public const string AZO = "az";
		public const string CHISQO = "chisq";
	}
}
