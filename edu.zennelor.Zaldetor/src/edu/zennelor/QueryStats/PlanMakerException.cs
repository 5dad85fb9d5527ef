/*
 * An exception that carries only a message.
 */
using System;
namespace edu.zennelor.QueryStats
{
	public class PlanMakerException : Exception
	{
		public PlanMakerException(string message) : base(message)
		{
		}
	}
}
