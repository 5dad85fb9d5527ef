/*
 * Loads an assembly from a file path and turns each type marked with the NUnit TestFixture
 * attribute into a ZGroup. Each such group holds one NZTest per public method marked Test. The
 * fixture is created once through its public parameterless constructor, and that single instance
 * is shared by all its tests, together with the fixture's SetUp and TearDown methods. Fixtures
 * without that constructor, or without tests, are dropped. ProcessAssembly and HandleTestFixture
 * read the same attributes but print them and invoke the tests directly.
 */
using System;
using System.Reflection;
using System.Collections;
using NUnit.Core;
using NUnit.Framework;

namespace edu.zennelor.ZTestS {
	public abstract class NUnitFactory {
		public static ZGroup[] NUnitDll2ZGroups(ZTestLoader ztl, string dllPath) {
			Assembly asm = Assembly.LoadFrom(dllPath);
			Type[] t = asm.GetTypes();
			ArrayList tfs = new ArrayList();

			foreach (Type typ in t) {
				object[] tt = typ.GetCustomAttributes(typeof(TestFixtureAttribute),false);

				// Only types marked as fixtures are made into groups (and instantiated).
				if (tt.Length > 0) { //it's a test fixture!
					// The title is the type's simple name, so fixtures with the same name in
					// different namespaces get equal titles.
					ZGroup zGroup = new ZGroup(typ.Name);
					//set decsription
					object[] tdesc = typ.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute),false);
					if (tdesc.Length > 0) zGroup.Description = ((System.ComponentModel.DescriptionAttribute)tdesc[0]).Description;
					
					//initialize ZTests array
					ArrayList tests = new ArrayList();
					
					//Construct instance
					ConstructorInfo con = typ.GetConstructor(Type.EmptyTypes);
				    // GetConstructor with Type.EmptyTypes finds only a public parameterless
				    // constructor; otherwise the fixture is silently skipped.
				    if (con == null) continue;
					object obInst = con.Invoke(null);
					MethodInfo setUpMethod = null;
					MethodInfo tearDownMethod = null;

					//gather 
					MethodInfo[] miList = typ.GetMethods();
					foreach (MethodInfo m in miList) {
						//setupmethod
						object[] setup = m.GetCustomAttributes(typeof(SetUpAttribute),false);
						// If several public methods carry SetUp, the last one in GetMethods order
						// is kept; the same holds for TearDown.
						if (setup!=null && setup.Length==1) setUpMethod = m;

						//teardown method
						object[] teardown = m.GetCustomAttributes(typeof(TearDownAttribute),false);
						if (teardown!=null && teardown.Length==1) tearDownMethod = m;
					}

					//check all methods
					foreach (MethodInfo mi in miList) {
						//actual test (not setup or teardown)
						object[] tattrs = mi.GetCustomAttributes(typeof(TestAttribute),false);
						// A method with more than one Test attribute aborts the whole load instead
						// of skipping just that method.
						if (tattrs.Length>1) throw new Exception("expected length up to 1; never higher");
						if (tattrs!=null && tattrs.Length==1) {
							string description="";
							object[] descatts = mi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute),false);

							// A description is taken only when exactly one Description attribute
							// is present; otherwise it stays empty.
							if (descatts!=null && descatts.Length==1)
								description = ((System.ComponentModel.DescriptionAttribute)descatts[0]).Description;

							// Every test of this fixture gets the same obInst, so state one test
							// leaves behind is seen by the next; no cleanup delegate is given.
							tests.Add(new NZTest(ztl, null, mi.Name, description, obInst, mi, setUpMethod, tearDownMethod));
						}
					}
						

					//add groups
					if (tests.Count == 0) continue;
					zGroup.Tests = new ZTest[tests.Count];
					for (int i=0;i<zGroup.Tests.Length;i++) 
						zGroup.Tests[i] = (ZTest)tests[i];
					tfs.Add(zGroup);
				}
			}

			// Returns null rather than an empty array when no fixture yields tests.
			if (tfs.Count == 0) return null;
			ZGroup[] groups = new ZGroup[tfs.Count];
			for (int i=0;i<groups.Length;i++)
				groups[i] = (ZGroup)tfs[i];

			return groups;
		}

		/*
		 * Methods for testing purposes only
		 */
		public void ProcessAssembly(System.Reflection.Assembly asm) {
			System.Console.WriteLine(asm.GetName());
			Type[] typs = asm.GetTypes();

			foreach (System.Type t in typs) {
				object[] atts = t.GetCustomAttributes(false);

				foreach (System.Attribute att in atts) {
					if (att is TestFixtureAttribute) { 
						HandleTestFixture(t);
					}
				}
			}
		}

		public void HandleTestFixture(System.Type t) {
			System.Console.WriteLine("TEST FIXTURE : " + t.Name);
			object[] tdesc = t.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute),false);

			if (tdesc.Length > 0) System.Console.WriteLine("\tTDESC: " + ((System.ComponentModel.DescriptionAttribute)tdesc[0]).Description);

			ConstructorInfo ci = t.GetConstructor(Type.EmptyTypes);
			object obInst = ci.Invoke(null);
			
			MethodInfo[] ms = t.GetMethods();
			foreach (MethodInfo mi in ms) {
				object[] tattrs = mi.GetCustomAttributes(typeof(TestAttribute),false);
				
				if (tattrs.Length > 0) {
					System.Console.WriteLine("\tTEST: " + mi.Name);
					
					object[] mdesc = mi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute),false);
					
					if (mdesc.Length>0) System.Console.WriteLine("\t\tDESC: " + ((System.ComponentModel.DescriptionAttribute)mdesc[0]).Description);
					
					// Runs each test without SetUp or TearDown; an exception from the test escapes
					// as a TargetInvocationException and stops the loop.
					mi.Invoke(obInst,null);
				}
			}
		}
	}
}
