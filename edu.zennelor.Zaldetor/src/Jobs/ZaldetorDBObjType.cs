using System;

namespace edu.zennelor.Zaldetor.Jobs
{
	/// <summary>
	/// The kind of database object a note is attached to (notes.objtype).
	/// </summary>
	public enum ZaldetorDBObjType
	{
		TABLE = 1
	}
}
