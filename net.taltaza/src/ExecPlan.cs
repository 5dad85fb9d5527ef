/*
 * Field-only records of an execution plan and its PlanElement steps, each step holding a
 * selectType statement, a target and hosts.
 */
using net.taltaza.adql;

namespace net.taltaza {
	public class ExecPlan {
		public long PlanId;
		public string LogURL;
		public string UploadTableName;
		public string UploadTableAlias;
		public bool PlanIsXMatch;
		public PlanElement[] PlanElements;
	}

	public class PlanElement {
		public string Format;
		public selectType Statement;
		public double Sigma;
		public string Target;
		public string[] Hosts;
	}
}
