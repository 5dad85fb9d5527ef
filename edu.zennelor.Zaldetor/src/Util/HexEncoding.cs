using System;
using System.Text;

namespace edu.zennelor.Zaldetor.Util
{
	public class HexEncoding
	{
		/// <summary>
		/// Two upper-case hex digits per byte, no prefix or separator.
		/// </summary>
		public static string ToString(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
			{
				sb.Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
