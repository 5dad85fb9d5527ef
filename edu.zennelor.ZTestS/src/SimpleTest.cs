/*
 * A sample test that passes only when built with 3; for example, 4 throws "4 is != 3".
 */
using System;
namespace edu.zennelor.ZTestS {
	public class SimpleTest : ZTest {
		int x;

		public SimpleTest(ZTestLoader tl, ZCleanUp cleanUp, string title, string desc, int x_) : base(tl, cleanUp) { 
			Title = title;
			Description = desc;
			x=x_;
		}		
		
		public override void Work() {
			if (x!=3) throw new Exception(x+" is != 3");
		}
	}
}
