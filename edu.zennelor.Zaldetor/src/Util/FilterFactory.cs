/*
 * Copies the query character by character into a builder, tracking whether it is inside a literal
 * or bracketed name so comment markers there are kept.
 */
using System;
using System.Text;

namespace edu.zennelor.Zaldetor.Util
{
	public class FilterFactory
	{
		/// <summary>
		/// Strips -- comments (to the end of the line, which stays) and /* */ comments, except
		/// inside '...' literals and [...] names.
		/// </summary>
		public static string KillComments(string qry)
		{
			StringBuilder sb = new StringBuilder(qry.Length);
			char quote = '\0';
			for (int i = 0; i < qry.Length; i++)
			{
				char c = qry[i];
				if (quote != '\0')
				{
					if (c == quote) { quote = '\0'; }
				}
				else if (c == '\'' || c == '[')
				{
					quote = c == '[' ? ']' : c;
				}
				else if (c == '-' && i + 1 < qry.Length && qry[i + 1] == '-')
				{
					while (i < qry.Length && qry[i] != '\n') { i++; }
					// The loop stopped on the newline, so it is appended here and the for's i++
					// skips it; a -- comment at the very end adds nothing.
					if (i < qry.Length) { sb.Append('\n'); }
					continue;
				}
				else if (c == '/' && i + 1 < qry.Length && qry[i + 1] == '*')
				{
					int end = qry.IndexOf("*/", i + 2);
					i = end < 0 ? qry.Length : end + 1;
					sb.Append(' ');
					continue;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
