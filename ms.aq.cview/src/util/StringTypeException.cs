/*
 * Declares an exception type with no message or data of its own.
 */
using System;

namespace ms.aq.cview.util {
	public class StringTypeException : System.Exception {
	public StringTypeException () {
	}

	}
}
