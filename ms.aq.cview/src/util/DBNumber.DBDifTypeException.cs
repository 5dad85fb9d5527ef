/*
 * Declares the exception DBNumber.ct throws when two numbers differ in runtime type.
 */
using System;

namespace ms.aq.cview.util {
	public class DBDifTypeException : Exception {
	}
}
