/*
 * String constants naming ADQL element types matched against xsi:type values;
 * ADQLTools.GetRegionClause uses REGION to find region conditions.
 */
namespace net.taltaza
{
	public class ADQL
	{
		public const string REGION="regionSearchType";
		public const string COLUMN="columnReferenceType";
		public const string XMATCH="xMatchType";
		public const string X_DROP="dropTableType";
		public const string X_INCLUDE="includeTableType";
		public const string X_MAYBE="not defined";
		public const string SIGMA="Sigma";
	}
}
