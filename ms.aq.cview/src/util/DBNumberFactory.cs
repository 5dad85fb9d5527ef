/*
 * Maps a boxed primitive to its DBNumber form by type name, then invokes by reflection the
 * constructor whose parameter type matches the value's own type.
 */
using System;

namespace ms.aq.cview.util {
	public abstract class DBNumberFactory {

		public static DBNumber Object2DBNumber( object o) {
			Type t = DBNumberFactory.Type2DBNumber(o.GetType());
			return (DBNumber)t.GetConstructor(new Type[] {o.GetType()}).Invoke(new object[] {o});
		} 
		
		/// <summary>
		/// Byte and the signed integer widths map to DBInt, and Single and Double map to DBFloat;
		/// any other type, such as decimal or string, throws.
		/// </summary>
		public static Type Type2DBNumber(Type type) {
			switch (type.Name) {
				case "Double":
				case "Float":
				case "Single":
					return typeof(DBFloat);
				case "Byte":
				case "Int16":
				case "Int32":
				case "Int64":
					return typeof(DBInt);
				default:
					throw new Exception(type.Name + " has no corresponding DBNumber type");
			}
		}

	}
}
