/*
 * Exception type that only carries a message, which it passes to the base Exception.
 */
using System;

namespace ms.aq.cview.query
{
    public class MDXFactoryException : Exception
    {
        public MDXFactoryException(string s) : base(s) { }
	}
}
