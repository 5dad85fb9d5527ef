using System;
using System.Collections;
using System.IO;
using System.Text;

namespace net.taltaza.data
{
	/// <summary>
	/// Splits CSV text into fields, commas and line ends. Blanks around a field are dropped; a quoted
	/// field keeps everything between its quotes (commas, line ends, blanks), with "" read as one quote.
	/// </summary>
	public class CSVLexer
	{
		public const int EOF = 0;
		public const int FIELD = 1;
		public const int COMMA = 2;
		public const int NEWLINE = 3;

		private TextReader r;

		/// <summary>The text of the last FIELD token.</summary>
		public string Text;

		public CSVLexer(Stream s) : this(new StreamReader(s))
		{
		}

		public CSVLexer(TextReader r)
		{
			this.r = r;
		}

		public int NextToken()
		{
			while (r.Peek() == ' ' || r.Peek() == '\t')
				r.Read();
			int c = r.Peek();
			if (c == -1)
				return EOF;
			if (c == ',')
			{
				r.Read();
				return COMMA;
			}
			if (c == '\r' || c == '\n')
			{
				r.Read();
				// CR LF is one line end
				if (c == '\r' && r.Peek() == '\n')
					r.Read();
				return NEWLINE;
			}
			StringBuilder sb = new StringBuilder();
			if (c == '"')
			{
				r.Read();
				// stops at a quote that is not doubled, or at the end of the text
				while ((c = r.Read()) != -1 && (c != '"' || r.Peek() == '"'))
				{
					if (c == '"')
						r.Read();
					sb.Append((char)c);
				}
				Text = sb.ToString();
			}
			else
			{
				while ((c = r.Peek()) != -1 && c != ',' && c != '\r' && c != '\n')
					sb.Append((char)r.Read());
				Text = sb.ToString().TrimEnd(' ', '\t');
			}
			return FIELD;
		}
	}

	/// <summary>
	/// Reads the records of a CSVLexer into a CSVWrapper: the first record is the header, blank
	/// lines are skipped.
	/// </summary>
	public class CSVParser
	{
		private CSVLexer lexer;

		public CSVWrapper csvw;

		public CSVParser(CSVLexer lexer)
		{
			this.lexer = lexer;
		}

		public void file()
		{
			csvw = new CSVWrapper();
			string[] rec;
			while ((rec = record()) != null)
			{
				if (rec.Length == 1 && rec[0].Length == 0)
					continue;
				// the first NewRow only moves the wrapper to its header line
				csvw.NewRow();
				foreach (string val in rec)
					csvw.AddColumn(val);
			}
		}

		/// <summary>
		/// Returns the fields of the next record, or null at the end of the text. Text following a
		/// closing quote is joined to the field.
		/// </summary>
		public string[] record()
		{
			int t = lexer.NextToken();
			if (t == CSVLexer.EOF)
				return null;
			ArrayList fields = new ArrayList();
			string cur = "";
			for (; t != CSVLexer.EOF && t != CSVLexer.NEWLINE; t = lexer.NextToken())
			{
				if (t == CSVLexer.COMMA)
				{
					fields.Add(cur);
					cur = "";
				}
				else
				{
					cur += lexer.Text;
				}
			}
			fields.Add(cur);
			return (string[])fields.ToArray(typeof(string));
		}
	}
}
