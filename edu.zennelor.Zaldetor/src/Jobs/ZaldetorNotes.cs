using System;
using System.Data;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Jobs
{
	/// <summary>
	/// Users' notes on their database objects (the notes table).
	/// </summary>
	public class ZaldetorNotes
	{
		private const string PurgeObjNotesStatement =
			"delete from notes where webservicesid = @WSID and context = @CONTEXT and objname = @NAME and objtype = @TYPE";

		/// <summary>
		/// Deletes the notes on that object.
		/// </summary>
		public void PurgeObjNotes(long wsid, string context, string objName, ZaldetorDBObjType type)
		{
			SqlFactory.nonselect_param(PurgeObjNotesStatement, new string[] { "@WSID", "@CONTEXT", "@NAME", "@TYPE" },
				new SqlDbType[] { SqlDbType.BigInt, SqlDbType.VarChar, SqlDbType.VarChar, SqlDbType.Int },
				new int[] { 0, 100, 255, 0 }, new object[] { wsid, context, objName, (int)type });
		}
	}
}
