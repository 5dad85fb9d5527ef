/*
 * Holds a table name and the alias that generated SQL uses for it.
 */
namespace ms.aq.cview.query
{
	public class FromTable
	{
		public string Table,Alias;
		public FromTable()
		{
		}
	}
}
