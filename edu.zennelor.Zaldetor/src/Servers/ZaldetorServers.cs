using System;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Servers
{
	/// <summary>
	/// The servers table: each target (context) has quick queues (queue under 5) and long ones (5 and over).
	/// </summary>
	public class ZaldetorServers
	{
		public Server[] FindServers(long serviceId, long wsid)
		{
			return DataConverter.dataSet2Server(SqlFactory.select("select * from servers"));
		}

		/// <summary>
		/// Among the target's servers on the estimate's side of queue 5 (or any, if that side has none):
		/// the smallest queue at or above the estimate, else the largest queue.
		/// </summary>
		public Server ClosestQueue(long serviceId, long wsid, string target, int estimate)
		{
			Server best = null;
			for (int pass = 0; pass < 2 && best == null; pass++)
			{
				foreach (Server s in FindServers(serviceId, wsid))
				{
					if (s.Target == null || s.Target.Trim().ToUpper() != target.Trim().ToUpper()) { continue; }
					if (pass == 0 && (s.Queue < 5) != (estimate < 5)) { continue; }
					if (best == null
						|| (s.Queue >= estimate && (best.Queue < estimate || s.Queue < best.Queue))
						|| (s.Queue < estimate && best.Queue < estimate && s.Queue > best.Queue))
					{
						best = s;
					}
				}
			}
			if (best == null) { throw new ZaldetorJobsException("Unknown target " + target); }
			return best;
		}
	}
}
