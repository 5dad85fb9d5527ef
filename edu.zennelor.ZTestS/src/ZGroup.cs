/*
 * A titled bundle of tests whose ID is its hash code as a string.
 */
namespace edu.zennelor.ZTestS {
	public class ZGroup {
		public string Title;
		public string ID;
		public string Description;
		public ZTest[] Tests;
		
		public ZGroup(string title) { 
			Title = title;
			ID = GetHashCode().ToString();
		} 
	}
}
