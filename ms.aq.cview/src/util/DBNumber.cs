/*
 * Defines an abstract number type with two concrete forms, DBInt over long and DBFloat over
 * double. Its arithmetic picks the result form from the operand forms. Each operation narrows its
 * argument to long or double, then branches on whether this is a DBInt or a DBFloat. An integer
 * combined with an integer stays DBInt, and anything involving a double becomes DBFloat. A
 * subclass other than the two makes these methods throw NotImplementedException.
 */
using System;

namespace ms.aq.cview.util {
	public abstract class DBNumber {
		public abstract long ToLong();
		public abstract double ToDouble();

		public static implicit operator double(DBNumber i) { 
			return i.ToDouble();
		}
		
		public static implicit operator long(DBNumber i) {
			return i.ToLong();
		}

		/// <summary>
		/// Routes through DBNumberFactory, which chooses the form from the boxed value's runtime
		/// type.
		/// </summary>
		public static implicit operator DBNumber(int i) {
			return DBNumberFactory.Object2DBNumber(i);
		}

		public static implicit operator DBNumber(double i) {
			return DBNumberFactory.Object2DBNumber(i);
		}


		/// <summary>
		/// Compares runtime type names, so a DBInt paired with a DBFloat throws DBDifTypeException.
		/// </summary>
		protected static void ct(DBNumber a, DBNumber b) {
			if (a.GetType().Name != b.GetType().Name) {
				throw new DBDifTypeException();
			}
		}

		/// <summary>
		/// Returns an absolute difference: DBInt 3 and DBInt 7 give DBInt 4, while DBInt 3 and
		/// DBFloat 7.5 give DBFloat 4.5. Math.Abs throws when the long difference is long.MinValue.
		/// </summary>
		public static DBNumber Dif(DBNumber a, DBNumber b) {
			if( a is DBInt && b is DBInt ){
				return new DBInt(Math.Abs((long)a - (long)b));
			}
			return new DBFloat(Math.Abs((double)a - (double)b));
		}
		
		//Add
		public DBNumber Add( int a ) {
			return this.Add(Convert.ToInt64(a));
		}
		public DBNumber Add( long a ) {
			if( this is DBInt ) {
				return new DBInt((long)this + a );
			} else if( this is DBFloat ) {
				return new DBFloat((double)this + a );
			}
			throw new System.NotImplementedException();
		}
		/// <summary>
		/// Adding a double to a DBInt promotes the result, so 2 plus 0.5 gives DBFloat 2.5.
		/// </summary>
		public DBNumber Add( double a ) {
			if (this is DBInt) {
				return new DBFloat((long)this + a);
			} else if (this is DBFloat) {
				return new DBFloat((double)this + a);
			}
			throw new System.NotImplementedException();
		}
		/// <summary>
		/// Dispatches on the argument's form, so the result form depends on both operands.
		/// </summary>
		public DBNumber Add(DBNumber a) {
			if (a is DBInt) {
				return this.Add((long)a);
			} else if( a is DBFloat ) {
				return this.Add((double)a);
			}
			throw new System.NotImplementedException();
		}

		//Sub
		public DBNumber Sub(int a) {
			return this.Sub((long)a);
		}
		public DBNumber Sub(long a) {
			if( this is DBInt ) {
				return new DBInt((long)this - a);
			} else if( this is DBFloat ) {
				return new DBFloat((double)this - a);
			}

			throw new System.NotImplementedException();
		}
		public DBNumber Sub(double a) {
			if (this is DBInt) {
				return new DBFloat((long)this - a);
			} else if( this is DBFloat ) {
				return new DBFloat((double)this - a);
			}
			throw new System.NotImplementedException();
		}
		public DBNumber Sub(DBNumber a) {
			if( a is DBInt ) {
				return this.Sub((long)a);
			} else if( a is DBFloat ) {
				return this.Sub((double)a);
			}
			throw new System.NotImplementedException();
		}
		
		//Mult
		public DBNumber Mult(int a) {
			return this.Mult(Convert.ToInt64(a));
		}
		public DBNumber Mult(long a) {
			if( this is DBInt ) {
				return new DBInt((long)this * a);
			} else if( this is DBFloat ) {
				return new DBFloat((double)this * a);
			}
			throw new System.NotImplementedException();
		}

		//Div
		public DBNumber Div(int a) {
			return this.Div(Convert.ToInt64(a));
		}
		/// <summary>
		/// A DBInt truncates, so 7 divided by 2 gives 3. A zero divisor throws
		/// DivideByZeroException for a DBInt but gives infinity for a DBFloat.
		/// </summary>
		public DBNumber Div(long a) {
			if( this is DBInt ) {
				return new DBInt((long)this / a);
			} else if( this is DBFloat ) {
				return new DBFloat((double)this / a);
			}
			throw new System.NotImplementedException();
		}
		/// <summary>
		/// Two ints give the quotient plus the remainder fraction, so 7 and 2 give 3 + 1/2 = 3.5.
		/// Mixed forms throw NotImplementedException, and a zero DBInt divisor throws.
		/// </summary>
		public static double DivR(DBNumber a, DBNumber b) {
			if( a is DBInt && b is DBInt) {
				long remainder;
				long quo = Math.DivRem((long)a, (long)b, out remainder);
				return quo + (double)remainder/(long)b;
			} else if( a is DBFloat && b is DBFloat ) {
				return (double)a / (double)b;
			}
			throw new System.NotImplementedException();
		}



		//Booleans
		public bool GT(int a) {
			return this.GT((long)a);
		}
		/// <summary>
		/// A DBFloat compares against the long promoted to double.
		/// </summary>
		public bool GT(long a) {
			if( this is DBInt ) {
				return (long)this > a;
			} else if( this is DBFloat ) {
				return (double)this > a;
			}
			throw new System.NotImplementedException();
		}
		public bool GT(double a) {
			if( this is DBInt ) {
				return (long)this > a;
			} else if( this is DBFloat ) {
				return (double)this > a;
			}
			throw new System.NotImplementedException();
		}
		public bool GT(DBNumber a) {
			if( a is DBInt ) {
				return GT((long)a);
			} else if( a is DBFloat ) {
				return GT((double)a);
			}
			throw new System.NotImplementedException();
		}

		public bool LT(int a) {
			return this.LT((long)a);
		}
		public bool LT(long a) {
			if( this is DBInt ) {
				return (long)this < a;
			} else if( this is DBFloat ) {
				return (double)this < a;
			}
			throw new System.NotImplementedException();
		}
		public bool LT(double a) {
			if (this is DBInt) {
				return (long)this < a;
			} else if (this is DBFloat) {
				return (double)this < a;
			}
			throw new System.NotImplementedException();
		}
		public bool LT(DBNumber a) {
			if (a is DBInt) {
				return LT((long)a);
			} else if (a is DBFloat) {
				return LT((double)a);
			}
			throw new System.NotImplementedException();
		}

		//integer functions
		public int CompareTo(int a) {
			return CompareTo((long)a);
		}

		/// <summary>
		/// A DBFloat compares as double, so 2.5 against 2 returns a positive value.
		/// </summary>
		public int CompareTo(long a) {
			if( this is DBInt) {
				return ((long)this).CompareTo( a );
			} else if( this is DBFloat ) {
				return ((double)this).CompareTo((double)a);
			}
			throw new System.NotImplementedException();
		}

	}
}
