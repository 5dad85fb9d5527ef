/*
 * Adapts one reflected NUnit test method to ZTest: Work calls the optional setup, the test, then
 * the optional teardown on the stored fixture instance.
 */
using System.Reflection;

namespace edu.zennelor.ZTestS {
	public class NZTest : ZTest {
		private object obInst;
		private MethodInfo test;
		private MethodInfo setup;
		private MethodInfo teardown;

		public NZTest(ZTestLoader ztl, ZCleanUp zcl,
					  string title, string desc, object obinst, 
					  MethodInfo test_, MethodInfo setup_, MethodInfo teardown_) : base(ztl,zcl) {
			Description = desc;
			Title = title;
			obInst = obinst;
			test = test_;
			setup = setup_;
			teardown = teardown_;								
		}

		//Work
		public override void Work() {
			if (setup!=null)
				setup.Invoke(obInst,null);

			test.Invoke(obInst,null);

			// Teardown is skipped whenever setup or the test throws.
			if (teardown!=null)
				teardown.Invoke(obInst,null);
		}
	}
}
