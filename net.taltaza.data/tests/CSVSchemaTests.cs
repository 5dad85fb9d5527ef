/*
 * Checks how CSV text becomes a schema. LearnFile infers column names and SQL types, widening a
 * column when a later value needs it, and rejects short rows. Stream2Schema picks the separator
 * from the header, learns types from the first data line and leaves the reader on that line.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using NUnit.Framework;

namespace net.taltaza.data
{
	[TestFixture]
	public class CSVSchemaTests
	{
		private static MemoryStream Text(string s)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(s));
		}

		[Test]
		public void LearnFileWidensTypesAndNamesTheShortLine()
		{
			// 3000000000 is beyond int, so big becomes BigInt; 0.5 makes ratio Float; the quoted
			// "y, z" stays one VarChar cell.
			CSVStreamInfo csi = TableImporter.LearnFile(Text("id,big,ratio,name\n1,2,3,x\n2,3000000000,0.5,\"y, z\"\n"));
			Assert.AreEqual(new string[] { "id", "big", "ratio", "name" }, csi.ColumnNames);
			Assert.AreEqual(SqlDbType.Int, csi.GetSqlType(0));
			Assert.AreEqual(SqlDbType.BigInt, csi.GetSqlType(1));
			Assert.AreEqual(SqlDbType.Float, csi.GetSqlType(2));
			Assert.AreEqual(SqlDbType.VarChar, csi.GetSqlType(3));

			try
			{
				// The third line has one cell for two columns, and the error names that line.
				TableImporter.LearnFile(Text("a,b\n1,2\n3\n4,5\n"));
				Assert.Fail("a short row was accepted");
			}
			catch (Exception e)
			{
				StringAssert.StartsWith("LINE 3: ", e.Message);
			}
		}

		[Test]
		public void Stream2SchemaPicksTheSeparatorOfTheHeader()
		{
			// three tab cells against two space cells: tab wins, and later lines split on tabs only
			StreamReader sr = new StreamReader(Text("ra\tdec\tfirst name\n1.5\t2\tal bo\n"));
			char sep = ',';
			CSVWrapper w = CSVWrapper.Stream2Schema(sr, ref sep);
			Assert.AreEqual('\t', sep);
			Assert.AreEqual(3, w.ColCount);
			Assert.AreEqual("al bo", w[0, 2]);
			Assert.AreEqual(typeof(double), w.MSColType(0));
			// the reader is left on the first data line
			Assert.AreEqual("1.5\t2\tal bo", sr.ReadLine());

			// Spaces split the header into three cells and the comma into two, so space wins.
			sr = new StreamReader(Text("a b c,d\n"));
			CSVWrapper.Stream2Schema(sr, ref sep);
			Assert.AreEqual(' ', sep);

			// A trailing comma in the data row adds no third column, and b is still learned as
			// int.
			w = CSVWrapper.Stream2Schema(new StreamReader(Text("a,b\n1,2,\n3,4\n")), ref sep);
			Assert.AreEqual(2, w.ColCount);
			Assert.AreEqual(typeof(int), w.MSColType(1));
		}
	}
}
