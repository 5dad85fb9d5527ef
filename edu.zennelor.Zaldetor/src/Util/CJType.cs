using System;

namespace edu.zennelor.Zaldetor.Util
{
	/// <summary>
	/// An output type and its description (see DataConverter.dataTable2CJType).
	/// </summary>
	public class CJType
	{
		public string Description;
		public string Type;
	}
}
