/*
 * Static helpers for generated SQL and bracketed UIDs: splitting UIDs into tokens, stripping
 * brackets, quoting literals, building equality or between conditions, mapping aggregate enums to
 * SQL names and converting boxed database values to float. The column alias prefixes are shared
 * constants, so the query builders and sNumFromCAlias agree on naming.
 */
using System;
using System.Collections.Specialized;

namespace ms.aq.cview.util
{
    public abstract class common
    {
        /// <summary>
        /// Trims in a fixed order: whitespace, then ']', '[', '(' and ')'. For example "[(x)]"
        /// becomes "x".
        /// </summary>
        public static string debracket(string s)
        {
            return s.Trim().Trim(']').Trim('[').Trim('(').Trim(')');
        }

        public const string XDIM_PREFIX="XDIM_";
        public const string YDIM_PREFIX="YDIM_";
        public const string LIMIT_PREFIX="_LIMPET";

        /// <summary>
        /// Parses the text after the last underscore: "YDIM_n_3" gives 3. A non-numeric tail throws
        /// a FormatException.
        /// </summary>
        public static int sNumFromCAlias(string al)
        {
            int pos=al.LastIndexOf('_');
            return int.Parse(al.Substring(pos+1,al.Length-pos-1));
        }

        /// <summary>
        /// Values starting with LIMIT_PREFIX hold "low|high". Once the prefix is removed, "1|9"
        /// gives " between 1 and 9 ". Any other value becomes an equality test.
        /// </summary>
        public static string sqlifyCondition(string s)
        {
            if(s.StartsWith(LIMIT_PREFIX))
            {
                s=s.Replace(LIMIT_PREFIX,"");
                string[] bounds=(s.Split('|'));
                return " between "+sqlifyValue(bounds[0])+" and "+sqlifyValue(bounds[1])+" ";
            }
            else
                return " = "+sqlifyValue(s);
        }

        /// <summary>
        /// Text that parses as an invariant-culture number is returned unquoted. Anything else is
        /// single-quoted with embedded quotes doubled, so O'Neil becomes 'O''Neil'. A null fails
        /// the parse and becomes ''.
        /// </summary>
        public static string sqlifyValue(string s)
        {
            try
            {
                double.Parse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                return s;
            }catch{
            }
            return "'"+(s==null?s:s.Replace("'","''"))+"'";
        }

        /// <summary>
        /// Reads f as an OLE Automation date and returns that instant's ticks.
        /// </summary>
        public static long FloatToTicks(double f)
        {
            return DateTime.FromOADate(f).Ticks;
        }

        /// <summary>
        /// Short for objectToDouble... static helper method that takes an object
        /// and returns a double.  This eliminates hideous unboxing operations.
        /// Types handled now are DateTime, Double, Int32, Int64, Decimal, and DBNull
        /// </summary>
        public static float ObjToFloat(object obj)
        {
            // Dispatches on the runtime type name. DBNull maps to Settings.AXI_UNDEF, strings
            // raise StringTypeException, and Decimal is converted through its string form.
            switch(obj.GetType().Name)
            {
                case "Double":
                    return (float)(double)obj;
                case "DateTime":
                    DateTime dt=(DateTime)obj;
                    return (float)dt.ToOADate();
                case "Int32":
                    return (int)obj;
                case "Int64":
                    return (long)obj;
                case "Decimal":
                    return float.Parse(obj.ToString());
                case "DBNull":
                    return Settings.AXI_UNDEF;
                case "String":
                    throw new StringTypeException();
            }
            // Only a boxed float unboxes here; every other remaining type falls through to the
            // exception.
            try
            {
                return (float)obj;
            }catch{
            }
            throw new Exception("unknown type "+obj.GetType().Name);
        }

        /// <summary>
        /// Splits at each "].[" and keeps the brackets: "[D].[H].[V]" gives "[D]", "[H]" and "[V]".
        /// A string with no separator gives a single item.
        /// </summary>
        public static StringCollection UID2Tokens(string uid)
        {
            string s=uid;
            StringCollection sc=new StringCollection();
            int pos=0;
            while((pos=s.IndexOf("].["))>-1)
            {
                string token=s.Substring(0,pos+1);
                s=s.Substring(token.Length+1,s.Length-token.Length-1);
                sc.Add(token); 
            }
            sc.Add(s);
            return sc;
        }

        public static string SqlAggLookup(AggregateFunctions agg)
        {
            // Each enum value maps to its SQL aggregate name; an unlisted value throws.
            switch(agg)
            {
                case AggregateFunctions.Avg:
                    return "avg";
                case AggregateFunctions.Count:
                    return "count";
                case AggregateFunctions.Max:
                    return "max";
                case AggregateFunctions.Sum:
                    return "sum";
                case AggregateFunctions.Min:
                    return "min";
            }
            throw new Exception("Never here");
        }

        public static AggregateFunctions StringToAgg(string s)
        {
            // Matches exact, case-sensitive names; any other string throws.
            switch(s)
            {
                case "Avg":
                    return AggregateFunctions.Avg;
                case "Count":
                    return AggregateFunctions.Count;
                case "Max":
                    return AggregateFunctions.Max;
                case "Sum":
                    return AggregateFunctions.Sum;
                case "Min":
                    return AggregateFunctions.Min;
            }
            throw new Exception("Never here");
        }
    }
}
