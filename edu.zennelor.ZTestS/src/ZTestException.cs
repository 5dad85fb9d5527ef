using System;

namespace edu.zennelor.ZTestS {
	
	/// <summary>
	/// Summary description for ZTestException.
	/// </summary>
	public class ZTestException : Exception {
		/// <summary>
		/// Carries only a message.
		/// </summary>
		public ZTestException(string s) : base(s) { }
	}
}
