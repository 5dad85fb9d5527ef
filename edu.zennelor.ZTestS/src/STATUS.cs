/*
 * Holds display strings for test states; a completed test shows "Passed".
 */
namespace edu.zennelor.ZTestS {
	public struct STATUS {
		public static string READY = "Ready";
		public static string RUNNING = "Running";
		public static string COMPLETE = "Passed";
		public static string FAILED = "Failed";
	}
}
