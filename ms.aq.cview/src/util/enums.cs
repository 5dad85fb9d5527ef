namespace ms.aq.cview.util
{
	/// <summary>The aggregates a series can apply (common.SqlAggLookup, StringToAgg).</summary>
	public enum AggregateFunctions { Avg, Count, Max, Min, Sum }

	/// <summary>The kinds of p2 prefix that PrefixDecoder.BuildP2Prefix builds.</summary>
	public enum P2PrefixType { Selection, Constraint, Relationship, Container }

	/// <summary>Dimension types, numbered as the dimensions table's type column (0, 1, 2).</summary>
	public enum VDType { SHALLOW, DEEP, MEASURE }

	/// <summary>Hierarchy types: SHALLOW 0 and DEEP 1 as object2vhtype reads them; FLAT lists its members directly.</summary>
	public enum VHType { SHALLOW, DEEP, FLAT }
}
