/*
 * Turns the current row of a data reader into plot points. Columns whose names start with XDIM_
 * supply the shared X value, and every other column gives one point its Y value and series label.
 * SetReader must be called first.
 */
using System;
using System.Data;
using ms.aq.cview.util;

namespace ms.aq.cview.draw {
	
	public class PlotPoint
	{
		public int    X      = Settings.AXI_UNDEF;
		public int    Y      = Settings.AXI_UNDEF;
		public int    Hits   = Settings.AXI_UNDEF;
		public int    HitDif = Settings.AXI_UNDEF;
		public int    HitMin = Settings.AXI_UNDEF;
		public int    HitMax = Settings.AXI_UNDEF;
		public string SeriesLabel;
		public string ColumnLabel;
	}
	// RowInterpreter
	public class RowInterpreter: PlotRowInterpreter
	{
		IDataReader reader;
		int read = 0;
		public void SetReader(IDataReader reader_) {
			this.reader = reader_;
			this.read = 0;
		}
		/// <summary>
		/// One slot per column, less one for the X column.
		/// </summary>
		public PlotPoint[] InitRowPoints() {
			return new PlotPoint[reader.FieldCount - 1];
		}
		public  void LoadRowPoints(PlotPoint[] rst, int rangeCnt, out string rangeLabel) {
				string s = "";
				rangeLabel = null;
				int i;
				for(i=0;i<reader.FieldCount;i++) {
					s += "'"+reader.GetName(i)+"',";
					if(reader.GetName(i).StartsWith("XDIM_")) {
						for(int j=0;j<rst.Length; j++) {
							if(rst[j]==null) {
								rst[j] = new PlotPoint();						
							}
							rst[j].X = (int)reader.GetValue(i);
						}
					}
				}
				int ccc = 0;
				// ccc drops by one for each XDIM_ column passed, shifting later columns down a
				// slot; for columns XDIM_T, A, B, A lands in slot 0 and B in slot 1.
				for(i=0;i<reader.FieldCount;i++) {
					if(reader.GetName(i).StartsWith("XDIM_")) {
						ccc--; 
						continue;
					}
					if(rst[i+ccc].SeriesLabel==null) {
						rst[i+ccc].SeriesLabel = reader.GetName(i);
					}
					rst[i+ccc].Y = (int)reader.GetValue(i);
				}
				read++;
		}
	}
}
