using System;
using NUnit.Framework;
using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Tests
{
	/// <summary>
	/// Under Mono, the first use of System.Web's HTML/URL encoders in the test domain swaps the
	/// configuration system, after which the DLL's appSettings read as empty. Read the jobs
	/// catalog's connection string (SqlFactory keeps it) before any fixture runs.
	/// </summary>
	[SetUpFixture]
	public class TestSettings
	{
		[SetUp]
		public void ReadSettings()
		{
			Assert.IsNotNull(SqlFactory.JOBS_STRING);
		}
	}
}
