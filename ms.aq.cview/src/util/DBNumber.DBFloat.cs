/*
 * Wraps a double as a DBNumber; implicit conversions let plain doubles and DBFloat values stand in
 * for each other.
 */
using System;

namespace ms.aq.cview.util {
	[Serializable]
	public class DBFloat : DBNumber {
		private double val;
		public DBFloat( double i ) { val = i; }

		public static implicit operator DBFloat(double i) { 
			return new DBFloat(i);
		}
		
		public static implicit operator double(DBFloat i) {
			return i.val;
		}
		public override string ToString() {
			return val.ToString();
		}
		/// <summary>
		/// Succeeds only for whole values: 3.0 gives 3, while 3.5 is written to the console and
		/// throws OverflowException.
		/// </summary>
		public override long ToLong() {
			if (val == Math.Floor(val)) {
				return (long)val;
			}
			Console.WriteLine("this number, " + val + ", is not a long");
			throw new System.OverflowException();
		}
		public override double ToDouble() {
			return val;
		}
	}
}
