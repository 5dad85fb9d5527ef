using System;
using System.Data;
using System.Net;
using System.Text;
using net.taltaza.VOTable;

namespace net.taltaza.data
{
	/// <summary>
	/// Makes a DataWrapper for a DataSet and writes the active table of a DataWrapper as HTML or CSV.
	/// </summary>
	public class WrapperFactory
	{
		public static DataWrapper GetDataWrapper(DataSet ds)
		{
			return new DataSetWrapper(ds);
		}

		/// <summary>
		/// An HTML table: a header row of the column names, then the rows, every second one (the
		/// second, fourth, ...) with altClass. A null id or class leaves its attribute out; maxRows -1
		/// writes all rows.
		/// </summary>
		public static string Wrapper2HTML(DataWrapper dw, string id, string tableClass, string headClass, string rowClass, string altClass, string cellpadding, string cellspacing, int maxRows)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<table" + Attr("id", id) + Attr("class", tableClass) + Attr("cellpadding", cellpadding) + Attr("cellspacing", cellspacing) + ">");
			sb.Append("<tr" + Attr("class", headClass) + ">");
			for (int c = 0; c < dw.ColCount; c++)
				sb.Append("<th>" + WebUtility.HtmlEncode(dw.ColName(c)) + "</th>");
			sb.Append("</tr>");
			int rows = maxRows == -1 || maxRows > dw.RowCount ? dw.RowCount : maxRows;
			for (int r = 0; r < rows; r++)
			{
				sb.Append("<tr" + Attr("class", r % 2 == 1 ? altClass : rowClass) + ">");
				for (int c = 0; c < dw.ColCount; c++)
					sb.Append("<td>" + WebUtility.HtmlEncode(VOTableUtil.Text(dw[r, c])) + "</td>");
				sb.Append("</tr>");
			}
			sb.Append("</table>");
			return sb.ToString();
		}

		private static string Attr(string name, string val)
		{
			return val == null ? "" : " " + name + "=\"" + WebUtility.HtmlEncode(val) + "\"";
		}

		/// <summary>
		/// The header line of column names, then one line per row, each line ended by newline. A value
		/// holding a comma, a quote or a line end is quoted, its quotes doubled; null is empty.
		/// </summary>
		public static string Wrapper2CSV(DataWrapper dw, string newline)
		{
			StringBuilder sb = new StringBuilder();
			for (int r = -1; r < dw.RowCount; r++)
			{
				for (int c = 0; c < dw.ColCount; c++)
				{
					sb.Append((c > 0 ? "," : "") + CSVField(r == -1 ? dw.ColName(c) : VOTableUtil.Text(dw[r, c])));
				}
				sb.Append(newline);
			}
			return sb.ToString();
		}

		/// <summary>
		/// A CSV field: quoted, its quotes doubled, when it holds a comma, a quote or a line end.
		/// </summary>
		public static string CSVField(string v)
		{
			if (v != null && v.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
				v = "\"" + v.Replace("\"", "\"\"") + "\"";
			return v;
		}
	}
}
