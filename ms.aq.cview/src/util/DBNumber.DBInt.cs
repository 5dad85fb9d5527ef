/*
 * Wraps a long as a DBNumber, with implicit conversions to and from long.
 */
using System;

namespace ms.aq.cview.util {
	[Serializable]
	public class DBInt : DBNumber {
		private long val;
		public DBInt( long i ) { val = i; }

		public static implicit operator DBInt(long i) { 
			return new DBInt(i);
		}

		public static implicit operator long(DBInt i) {
			return i.val;
		}
		public override string ToString() {
			return val.ToString();
		}
		public override long ToLong() {
			return val;
		}
		/// <summary>
		/// Large values lose precision here because a double holds only 53 bits of mantissa.
		/// </summary>
		public override double ToDouble() {
			return (double)val;
		}
	}
}
