/*
 * Declares a test class holding three relative CSV file paths and an empty Main entry point.
 */
namespace net.taltaza.data
{
	internal class Test
	{
		/// <summary>
		/// Relative paths resolve two directories above the working directory.
		/// </summary>
		private const string TEST_FILE_A = "..\\..\\testfiles\\photoobjall.csv";
		private const string TEST_FILE_B = "..\\..\\testfiles\\queryresults.csv";
		private const string TEST_FILE_C = "..\\..\\testfiles\\queryresults_nulls.csv";
		
		private static void  Main(string[] args)
		{
		}
	}
}
