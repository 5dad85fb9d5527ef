/*
 * Builds T-SQL text for a plot preview from a SelectionSets over one table. BuildMinMax asks for
 * the extremes and row count of every selected column, and the caller derives axis bounds from
 * them. BuildDataQuery then takes those bounds and the pixel size, bins every row into integer
 * cells and counts rows per cell, one UNION block per series. Column names are debracketed from
 * the selections and requoted with QuoteName. The constructor indexes the table's dimensions by
 * name.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace ms.aq.cview.query {
	public class table_query_monkey {
		const string TOP = "TOP 500000";
	

		/// <summary>
		/// Supplies TableName for every FROM clause and the dimensions loaded at construction.
		/// </summary>
		private util.table_cube_interface sci;

		#region Members
		public string BuildFinalQuery(ref SelectionSets ss, string intoTable) {	
			return null;
		}

		private Hashtable allhierarchies = new Hashtable();
		/// <summary>
		/// Dimensions of the table keyed by name, filled by load_hierarchies.
		/// </summary>
		private Hashtable allDimensions = new Hashtable();
		public table_query_monkey(util.table_cube_interface sci_) {
			this.sci = sci_;
			// Two dimensions with the same name make Hashtable.Add throw, so construction fails.
			load_hierarchies();
		}

		ArrayList GetSeries(ref SelectionSets ss) {
			ArrayList sh = ss.GetCollectionsByPrefix("p1s");
			ArrayList outs = new ArrayList();
			foreach (object o in sh) {
				StringCollection s = (StringCollection)o;
				if (s.Count == 1) {
					outs.Add(s[0]);
				}
			}
			outs.Sort();	
			return outs;
		}


		/// <summary>Build query for calculating pix values</summary>
		public string BuildDataQuery(ref SelectionSets ss, int pixWidth, int pixHeight, util.DBNumber xmin, util.DBNumber xmax, util.DBNumber xdif, util.DBNumber ymin, util.DBNumber ymax, util.DBNumber ydif, int block_size) {
			// Only the first range entry is used, as the x column.
			StringCollection ranges = ss.GetCollection("p1r");
			if (ranges.Count == 0) {
				throw new Exception("Cannot plot, no range selected.");
			}
			// A prefix can stay listed after its selection is cleared, so each one is checked
			// again in the loop and an all-empty result is caught after it.
			ICollection series_prefixes = ss.GetPrefixes("p1s");
			if (series_prefixes.Count == 0) {
				throw new Exception("Cannot plot, no series added");
			}

			
			StringBuilder result = new StringBuilder();
			// Each non-empty series adds one SELECT … UNION block listing the same columns in the
			// same order, real for its own series and null for the others, so the UNION lines up.
			// With p1s1 [dec] and p1s2 [mag] the first block selects [YDIM_dec_1] and null as
			// [YDIM_mag_2].
			foreach (object o in series_prefixes) {
				string s_key = (string)o;
				if (ss.GetCollection(s_key) != null && ss.GetCollection(s_key).Count != 0) {
					result.AppendLine("SELECT ");
					//X
					string xColumn = util.common.debracket(ranges[0]);
					string xValue = "XDIM_" + xColumn;
					result.AppendLine("\t" + QuoteName(xValue) + ",");

					// Only the first selection of a series is plotted; appending the series number
					// keeps aliases distinct when two series use the same column.
					string firstSeriesSelection = ss.GetCollection(s_key)[0];
					string firstSelectionAlias = util.common.debracket(firstSeriesSelection);
					int firstSeriesNumber = util.PrefixDecoder.SeriesNumFromPrefix(s_key);
					string firstSeriesYValue = "YDIM_" + firstSelectionAlias + "_" + firstSeriesNumber;

					foreach (object innerObj in series_prefixes) {
						string secondSeriesKey = (string)innerObj;
						if (ss.GetCollection(secondSeriesKey) != null && ss.GetCollection(secondSeriesKey).Count != 0) {
							string secondSelection = ss.GetCollection(secondSeriesKey)[0];
							string secondSelectionAlias = util.common.debracket(secondSelection);
							int secondSeriesNumber = util.PrefixDecoder.SeriesNumFromPrefix(secondSeriesKey);
							string secondSeriesYValue = "YDIM_" + secondSelectionAlias + "_" + secondSeriesNumber;
							result.Append("\t");
							if( firstSeriesNumber == secondSeriesNumber ) {
								result.Append(QuoteName(secondSeriesYValue)); 
							} else {
								result.Append("null as " + QuoteName(secondSeriesYValue));
							}
							result.AppendLine(",");
						}
					}

					// The inner query turns each row into integer pixel cells and the outer one
					// counts rows per cell as HITS.
					result.AppendLine("\tcount(*) as HITS FROM (");
					result.AppendLine("SELECT");
					
					result.AppendLine("\tCAST(" + floorIt(QuoteName(xColumn), xmin, xdif, pixWidth, block_size) + " AS int) as " + QuoteName(xValue) + ",");
					// The cell is subtracted from pixHeight/block_size so larger values get
					// smaller row numbers. With 115 pixels, block 1, ymin -80 and ydif 140, dec
					// -78.03 gives 115 - floor(115*1.97/140) = 115 - 1 = 114.
					result.AppendLine("\tCAST(((" + pixHeight+ '/' + block_size + ") - " + floorIt(QuoteName(firstSelectionAlias), ymin, ydif, pixHeight, block_size) + ") AS int) as " + QuoteName(firstSeriesYValue));
					result.AppendLine("FROM " + QuoteName(sci.TableName) + ") a");
					result.Append("GROUP BY ");
					result.AppendLine("a." + QuoteName(xValue) + ", a." + QuoteName(firstSeriesYValue));
					result.AppendLine("UNION");
				}
			}
			// every series prefix may have had its selection cleared
			if (result.Length == 0) {
				throw new Exception("Cannot plot, no series added");
			}
			// Removes six characters starting seven from the end; with a \r\n line ending that is
			// the last UNION and its \r, leaving the \n.
			result.Remove(result.Length - 7, 6);
			return result.ToString();
		}
		
		/// <summary>
		/// pix_span/block_size is integer division, so 215 pixels with block size 2 give 107 cells.
		/// With 215 cells, min 40 and dif 300, ra 55.79 maps to floor(215*15.79/300) = floor(11.32)
		/// = 11.
		/// </summary>
		private string floorIt(string columnName, util.DBNumber cmin, util.DBNumber cdif, int pix_span, int block_size) {
			return "floor((" + (pix_span/block_size) + "*(" + columnName + " - " + cmin + "))/" + cdif + ")";

		}

		/// <summary>
		/// Doubling ] keeps a name in one bracketed identifier: a]b becomes [a]]b].
		/// </summary>
		private static string QuoteName(string name) {
			return "[" + name.Replace("]", "]]") + "]";
		}

		private string aliasFromSelection(string selection) {
			string[] bar = selection.Split(' ');
			return bar[bar.Length-1];
		}

		/// <summary>
		/// Emits a max and min pair per token of every selection, aliased NAME_MAX and NAME_MIN,
		/// then the row count as CNT.
		/// </summary>
		public string BuildMinMax(ref SelectionSets ss) {
			StringBuilder str = new StringBuilder();
			str.AppendLine("SELECT");
			StringCollection selectedDims = ss.GetAllTokens();
			foreach (string d in selectedDims) {
				string name = util.common.debracket(d);
				str.AppendLine("\tmax(" + QuoteName(name) + ") as " + QuoteName(name + "_MAX") + ",");
				str.AppendLine("\tmin(" + QuoteName(name) + ") as " + QuoteName(name + "_MIN") + ",");
			}
			str.AppendLine("\tcount(*) as CNT");
			str.AppendLine("FROM " + QuoteName(sci.TableName));
			return str.ToString();
		}


		private void DumpSelect(StringBuilder sb, StringCollection sels, bool capIt) {
			sb.AppendLine("\nSELECT ");
			if (capIt) {
				sb.AppendLine(TOP);
			} else {
				sb.AppendLine();
			}
			for (int i = 0; i < sels.Count; i++) {
				sb.Append("\t" + sels[i]);
				if (i < sels.Count - 1) {
					sb.Append(",");
				}
				sb.AppendLine();
			}
		}
		private void DumpFrom(StringBuilder sb, ArrayList distinctTables) {
			sb.AppendLine("FROM");
			for (int i = 0; i < distinctTables.Count; i++) {
				FromTable ft = (FromTable)distinctTables[i];
				sb.Append("\t" + ft.Table + " " + ft.Alias);
				if (i < distinctTables.Count - 1) {
					sb.Append(",");
				}
				sb.AppendLine();
			}
		}
		private void DumpWhere(StringBuilder sb, ArrayList joins, StringCollection conditions) {
			if (joins.Count == 0 && conditions.Count == 0) {
				return;
			}
			sb.AppendLine("WHERE");
			for (int i = 0; i < joins.Count; i++) {
				sb.Append("\t(" + joins[i] + ")");
				if (i < joins.Count - 1) {
					sb.Append(" AND");
				}
				sb.AppendLine();
			}
			if(joins.Count > 0 && conditions.Count > 0) {
				sb.AppendLine("\tAND");
			}

			for (int i = 0; i < conditions.Count; i++) {
				sb.Append("\t(" + conditions[i] + ")");
				if (i < conditions.Count - 1) {
					sb.Append("\n\tAND");
				}
				sb.AppendLine();
			}
		}

		/// <summary>
		/// Runs once from the constructor and fills allDimensions.
		/// </summary>
		void load_hierarchies() {
			util.VDimension[] ds = sci.GetDimensions();
			foreach (util.VDimension d in ds) {
				allDimensions.Add(d.Name, d);
			}
		}
		#endregion


	}
}
