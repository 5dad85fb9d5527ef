/*
 * Declares an exception type that carries no message or data of its own.
 */
using System;

namespace ms.aq.cview {
	public class NoValuesFound : System.Exception {
	public NoValuesFound () {
	}
	}
}
