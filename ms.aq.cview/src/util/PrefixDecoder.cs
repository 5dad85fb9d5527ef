/*
 * Decodes the prefix strings that key selection sets. A leading "p" plus digits gives the plot
 * type. For p1, the third character r, s or c marks range, series or constraint. p2 prefixes take
 * the form "p2_<axis>_<kind>". Instance properties classify one stored prefix, and static helpers
 * build p2 prefixes and extract series numbers.
 */
using System;
using System.Text.RegularExpressions;

namespace ms.aq.cview.util
{
	public class PrefixDecoder
	{
		private static Regex snumRegex = 
			new Regex(@"^p1s(?<1>\d+)",RegexOptions.ExplicitCapture | RegexOptions.Compiled);
		public string Prefix;
		public PrefixDecoder(string prefix)
		{
			Prefix = prefix;
		}

		public const string P1 = "p1";
		public const string P1_RANGE_PREFIX = "p1r";
		public const string P1_SERIES_PREFIX = "p1s";
		public const string P1_CONSTRAINT_PREFIX = "p1c";

		public const string P2 = "p2";
		
		public const string P2_SELECTION = "s";
		public const string P2_CONSTRAINT = "c";
		public const string P2_RELATION = "r";

		public const string P2_SELECTION1_PREFIX = "p2_1_s";
		public const string P2_CONSTRAINT1_PREFIX = "p2_1_c";
		public const string P2_SELECTION2_PREFIX = "p2_2_s";
		public const string P2_CONSTRAINT2_PREFIX = "p2_2_c";
		public const string P2_RELATION_PREFIX = "p2_3_r";

		/// <summary>
		/// Parses the piece after the first 's'. For example, "p1s12" splits into "p1" and "12" and
		/// returns 12.
		/// </summary>
		public static int SeriesNumFromPrefix(string prefix)
		{
			return int.Parse(prefix.Split('s')[1]);		
		}


		/// <summary>
		/// For example, Constraint with axis 2 gives "p2_2_c". Container, or any other value,
		/// leaves the bare "p2_2_".
		/// </summary>
		public static string BuildP2Prefix(P2PrefixType type, int axisNum)
		{
			string ret = "p2_" + axisNum + "_";
			switch(type)
			{
				case P2PrefixType.Constraint:
					ret+="c";
					break;
				case P2PrefixType.Relationship:
					ret+="r";
					break;
				case P2PrefixType.Selection:
					ret+="s";
					break;
				case P2PrefixType.Container:
					break;
				default:
					break;
			}
			return ret;
		}

		private static Regex ptypeRegex = 
			new Regex(@"^(?<1>p\d+)",RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		/// <summary>
		/// Under p1, only the "p1c" constraint prefix expands. Under p2, any prefix ending in "c"
		/// expands. Any other plot type throws.
		/// </summary>
		public bool ShouldExpandHierarchy
		{
			get
			{
				switch(this.PType)
				{
					case "p1":
						switch(Prefix.Substring(0,3))
						{
							case P1_CONSTRAINT_PREFIX:
								return true;
							default:
								return false;
						}
					case "p2":
						if(Prefix.EndsWith("c"))
						{
							return true;
						}
						else
						{
							return false;
						}
					default:
						throw new Exception("unknown plot type");
					
				}
			}
		}

		/// <summary>
		/// The exact opposite of ShouldExpandHierarchy for p1 and p2 prefixes. Any other plot type
		/// throws.
		/// </summary>
		public bool HierarchiesAreSelectable
		{
			get
			{
				switch(PType)
				{
					case "p1":
						switch(Prefix.Substring(0,3))
						{
							case P1_CONSTRAINT_PREFIX:
								return false;
							default:
								return true;
						}
					case "p2":
						if(Prefix.EndsWith("c"))
							return false;
						else
							return true;
					default:
						throw new Exception("unknown plot type");
					
				}
			}
		}

		public string PType
		{
			get
			{
				// Returns the leading "p" and digits. For example, "p2_1_s" gives "p2".
				return ptypeRegex.Match(Prefix).Result("$1");
			}
		}

		public int SeriesNum
		{
			get
			{
				if(Prefix.StartsWith(P1_SERIES_PREFIX)){
					// For example, "p1s3" gives 3.
					return int.Parse(snumRegex.Match(Prefix).Result("$1"));
				}else
				{
					throw new Exception("This is not a series.");
				}
			}
		}

	}
}
