/*
 * Exception type that carries a message and can wrap the exception that caused it.
 */
using System;

namespace edu.zennelor.Zaldetor.Util
{
    public class ZaldetorJobsException : System.Exception
    {
        public ZaldetorJobsException(String s) : base(s) { }

        /// <summary>
        /// Stores inner as InnerException, preserving the original cause.
        /// </summary>
        public ZaldetorJobsException(String message, Exception inner) : base(message, inner) { }
    }
}
