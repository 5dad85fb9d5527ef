/*
 * Turns selection identifiers into text. NitPick groups uid strings by the hierarchy formed from
 * their first two tokens. PInfoFactory renders an HTML plot summary from a selection set, a cube
 * interface and an optional series legend. SS2HTML is the entry point: it wraps the output and
 * dispatches on plot type to DumpP1HTML. DumpP1HTML reads the "p1s" series prefixes, the "p1r"
 * range and the per-series "p1c<n>" collections, and reports through canPlot whether the selection
 * is complete. Every member is static, and the only state passed between them is the
 * StringBuilder.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace ms.aq.cview.query {
	public abstract class NitPick {


		/// <summary>
		/// This is a plain substring search, so the marker counts in any token position.
		/// </summary>
		public static bool IsMeasure(string uid) {
			return uid.IndexOf("[Measure]") > -1;
		}

		/// <summary>
		/// Joins the first two tokens from UID2Tokens with a dot; a uid that yields fewer than two
		/// tokens makes the StringCollection indexer throw.
		/// </summary>
		public static string GetHierarchy(string uid) {
			StringCollection tokens = util.common.UID2Tokens(uid);
			return tokens[0] + "." + tokens[1];
		}
		/// <summary>
		/// Writes one tab-indented "{...}" entry per hierarchy, with a comma after every entry but
		/// the last. For example, a in h1 and b, c in h2 yields "{\t{a},\n\t{b,c}\n}". The order of
		/// entries follows the dictionary's key order, and sc is only read.
		/// </summary>
		public static void DumpDimensionList(System.Text.StringBuilder sb, ref System.Collections.Specialized.StringCollection sc) {
			StringDictionary hcount = GroupByHierarchy(sc);
			int ci = 0;
			sb.Append("{");
			foreach( string s in hcount.Keys ) { 
				ci++;
				sb.Append("\t{" + hcount[s] + "}");
				if( ci < hcount.Keys.Count ) {
					sb.Append(",");
				}
				sb.AppendLine();
					
			}
			sb.Append("}");
		}
		public static string Constrain(string uid, int cap) {
			return uid;
		}
		/// <summary>
		/// Joins the uids of each hierarchy with commas in input order. StringDictionary stores its
		/// keys in lowercase, so hierarchies that differ only in case share one group.
		/// </summary>
		public static StringDictionary GroupByHierarchy(StringCollection uids) {
			StringDictionary sd = new StringDictionary();
			string h = null;
			string fixed_uid = null;
			foreach (string uid in uids) {
				h = GetHierarchy(uid);
				fixed_uid = Constrain(uid, 100);
				if (sd.ContainsKey(h) ) {
					sd[h] = sd[h] + "," + fixed_uid;
				} else {
					sd.Add(h, fixed_uid);
				}
			}
			return sd;
		}

		/// <summary>
		/// Groups the same way as GroupByHierarchy but joins with " or " and skips Constrain. For
		/// example, a and b under one hierarchy give "a or b".
		/// </summary>
		public static StringDictionary GroupByHierarchy2(StringCollection uids) {
			StringDictionary sd = new StringDictionary();
			string h = null;
			foreach (string uid in uids) {
				h = GetHierarchy(uid);
				if (sd.ContainsKey(h) ) {
					sd[h] = sd[h] + " or " + uid;
				} else {
					sd.Add(h, uid);
				}
			}
			return sd;
		}

	}
	public abstract class PInfoFactory {

		/// <summary>
		/// Shows only the first entry of the collection, debracketed and HTML-encoded; an empty
		/// collection yields the red "Selection Required" marker instead.
		/// </summary>
		private static void DumpRequiredSingleSelection(System.Text.StringBuilder sb, string id, SelectionSets ss) {
			if (ss.GetCollection(id).Count > 0) {
				sb.Append(System.Web.HttpUtility.HtmlEncode(util.common.debracket(ss.GetCollection(id)[0])));
			} else {
				sb.Append("<font style=\"color:Red\">Selection Required</font>");
			}
		}
		/// <summary>
		/// Requires exactly three tokens and renders the second and third as "name = value",
		/// encoding the text after debracketing; any other token count throws.
		/// </summary>
		private static string UIDValue2Text(string uid) {
			StringCollection tokens = util.common.UID2Tokens(uid);
			if (tokens.Count != 3) {
				throw new Exception("uh oh, dunno how to handle this");
			}
			return System.Web.HttpUtility.HtmlEncode(util.common.debracket(tokens[1]) + " = " + util.common.debracket(tokens[2]));
		}




		/// <summary>
		/// A rows value of -1 hides the point-count rows, an eSeconds value of -1 hides the timing
		/// rows, and a null legend gives plain series headers instead of coloured ones.
		/// </summary>
		private static void DumpP1HTML(util.table_cube_interface ci, SelectionSets ss, System.Text.StringBuilder sb, ms.aq.cview.util.Serie[] legend, int rows, double eSeconds, double rSeconds, out bool canPlot) {
			bool vRange   = false;
			bool serSel   = false;
			sb.Append("<div id=\"plotSummary\" style=\"margin:2 0 0 2;\">");
			sb.Append("<table cellpadding=\"5\" cellspacing=\"0\">");

			//SERIES
			StringCollection series = new System.Collections.Specialized.StringCollection();
			// The prefixes are copied into an ArrayList so they can be sorted, which fixes the
			// column order. The sort is string order, so "p1s10" comes before "p1s2".
			ICollection sc = ss.GetPrefixes("p1s");
			ArrayList sc2 = new System.Collections.ArrayList();
			foreach (object o in sc) {
				sc2.Add(o);
			}
			sc2.Sort();
			foreach(object o in sc2) {
				series.Add((string)o);
			}
			int sNum = 0;
			Hashtable slist = null;
			// Keys slist by the series number parsed from each legend name. Hashtable.Add throws
			// if two legend entries give the same number.
			if (legend != null) {
				slist = new System.Collections.Hashtable();
				foreach (ms.aq.cview.util.Serie s in legend) {
					slist.Add(ms.aq.cview.util.common.sNumFromCAlias(s.Name), s);
				}
			}

//COUNT
			sb.Append("<tr><th colspan=\"" + (2 + series.Count) +  "\">Plot Summary</th></tr>");
			if (rows > -1) { 
				sb.Append("<tr><th colspan=\"" + (2 + series.Count) + "\"><h5>" + rows + " points</h5></th></tr>");
			} 

			//RANGE
			sb.Append("<tr><td></td><td>Range</td>");
			// With no series prefixes, a placeholder column keeps the range row aligned.
			if (series.Count == 0) {
				sb.Append("<td>Series</td>");
			}
			
			//SERIES ROW
			foreach (string s in series) {
				sNum = util.PrefixDecoder.SeriesNumFromPrefix(s);
				// Only series with a selected value get a header cell. When a legend is given, it
				// must contain an entry for every such series number, because the WColor lookup
				// reads through slist.
				if (ss.GetCollection(s).Count > 0) {
					if (legend != null) {
						sb.Append("<td style=\"color:#eeeeff;background-color:" + ((ms.aq.cview.util.Serie)slist[sNum]).WColor.ToString() + "\">Series" + sNum + "</td>");
					} else {
						sb.Append("<th>Series" + sNum + "</th>");
					}
				}
			}
			if (rows > -1) {
				sb.Append("<tr><th>Points</th><th></th>");
				foreach (string s in series) {
					sNum = util.PrefixDecoder.SeriesNumFromPrefix(s);
					if (ss.GetCollection(s).Count > 0) {
						if (legend != null) {
							sb.Append("<td>" + ((ms.aq.cview.util.Serie)slist[sNum]).SCount + "</td>");
						} else {
							sb.Append("<th>Series" + sNum + "</th>");
						}
						
					}
				}
				sb.Append("</tr>");
			}
			sb.Append("</tr><tr><th></th>");
			
			sb.Append("<td>");
			// The range check is taken before the cell is written and feeds canPlot below.
			vRange = ss.GetCollection("p1r").Count > 0;
			DumpRequiredSingleSelection(sb, "p1r", ss);
			sb.Append("</td>");
			if (series.Count == 0) {
				sb.Append("<td><font style=\"color:Red\">Selection Required</font></td>");
			}			
			foreach (string s in series) {
				sNum = util.PrefixDecoder.SeriesNumFromPrefix(s);
				StringCollection val = ss.GetCollection(s);
				if (val.Count > 0) {
					sb.Append("<td>" + System.Web.HttpUtility.HtmlEncode(util.common.debracket(val[0])) + "</td>");
					serSel = true;
				}
			}
			// Plotting needs both a range selection and at least one series with a value.
			canPlot = vRange && serSel;
			sb.Append("</tr>");

			//DIMENSION ROWS
			util.VDimension[] dims = ci.GetDimensions();
			foreach (util.VDimension d in dims) {
				if (d.Type != util.VDType.MEASURE) {					
					sb.Append("<tr>");
					sb.Append("<th>");
					sb.Append(System.Web.HttpUtility.HtmlEncode(d.Name));
					sb.Append("</th>");
					sb.Append("<td>&nbsp;</td>");
					foreach (string s in series) {
						sNum = util.PrefixDecoder.SeriesNumFromPrefix(s);
						StringCollection sels = ss.GetCollection("p1c" + sNum);
						StringCollection val = ss.GetCollection(s);
						string tempStr = "";
						if (val.Count != 0) {
							sb.Append("<td>");
							foreach (string uid in sels) {
								if (uid.StartsWith(d.UID)) {
									tempStr += "<div>" + UIDValue2Text(uid) + "</div>";
								}
							}
							if (tempStr == "") {
								tempStr = "All";
							}
							sb.Append(tempStr);
							sb.Append("</td>");
						}
					}
					sb.Append("</tr>");
				}
			}
			// The render time is shown only together with the query time, under the same -1 check.
			if (eSeconds != -1) {
				sb.Append("<tr><th colspan=\"" + (2 + series.Count) + "\">Query Time: " + eSeconds + " seconds</th></tr>");
				sb.Append("<tr><th colspan=\"" + (2 + series.Count) + "\"><h5>Render Time: " + rSeconds + " seconds</h5></th></tr>");
			}
			
			sb.Append("</table>");
		}		
		
		



		public static string SS2HTML(util.table_cube_interface ci, SelectionSets ss, ms.aq.cview.util.Serie[] legend, int rows, double eSeconds, double rSeconds, out bool canPlot) {
			// canPlot is an out parameter, so it must be assigned before the early return for a
			// null selection set.
			canPlot = false;
			if (ss == null) {
				return "<div>Nothing selected.</div>";
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<div id=\"plotSummary\">");
			switch (ss.PlotType) {
				case "p1":
					DumpP1HTML(ci, ss, sb, legend, rows, eSeconds, rSeconds, out canPlot);
					break;
				default :
					throw new Exception("UNKNOWN PLOT TYPE");
			}
			sb.Append("</div>");
			return sb.ToString();
		}


		

	}


}
