/*
 * Builds SQL text for a PlotTable by concatenating column names with the float bounds. One query
 * selects the bounds as constant columns, and the other selects table rows whose X and Y columns
 * lie within the bounds. BuildInitQuery and BuildFinalQuery return null.
 */
using System.Text;
using ms.aq.cview.util;

namespace ms.aq.cview.query {
	public class PostQueryFactory 
	{
		public static string BuildInitQuery(PlotTable ct, float xmin, float xmax, float ymin, float ymax) {
			return null;
		}
		public static string BuildMinMax(PlotTable ct, float xmin, float xmax, float ymin, float ymax) {
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("SELECT");
			for(int i = 0; i<ct.XCols.Count; i++) {
				sb.AppendLine("\t"+xmax+" as "+ct.XCols[i]+"_MAX,");
				sb.AppendLine("\t"+xmin+" as "+ct.XCols[i]+"_MIN,");
			}
			for(int j = 0; j<ct.YCols.Count; j++) {
				sb.AppendLine("\t"+ymax+" as "+ct.YCols[j]+"_MAX,");
				sb.AppendLine("\t"+ymin+" as "+ct.YCols[j]+"_MIN,");
			}
			// Removes the comma that ends the last column line, which sits just before the
			// trailing newline.
			sb.Remove(sb.Length-System.Environment.NewLine.Length-1,1);
			return sb.ToString();
		}
		public static string BuildDataQuery(PlotTable ct, float xmin, float xmax, float ymin, float ymax) {
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("SELECT * FROM "+ct.TableName);
			sb.AppendLine("WHERE");
			sb.Append(BuildConstraints(ct, xmin, xmax, ymin, ymax));
			return sb.ToString();
		}
		public static string BuildFinalQuery(PlotTable ct, float xmin, float xmax, float ymin, float ymax) {
			return null;
		}

		// here every range is queried
		private static string BuildConstraints(PlotTable ct, float xmin, float xmax, float ymin, float ymax) {
			StringBuilder sb = new StringBuilder();
			// Every X condition ends in AND because the Y conditions follow it; only the last Y
			// condition goes without one.
			for(int i = 0; i<ct.XCols.Count; i++) {
				sb.AppendLine(ct.XCols[i]+" between "+xmin+" and "+xmax+" AND");
			}
			for(int j = 0; j<ct.YCols.Count; j++) {
				sb.Append(ct.YCols[j]+" between "+ymin+" and "+ymax);
				if(j<ct.YCols.Count-1) {
					sb.Append(" AND");
				}
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}
}
