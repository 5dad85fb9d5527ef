/*
 * Turns uploaded sky coordinates in a DataWrapper from hour or degree, minute and second parts
 * into decimal-degree ra and dec columns, and writes DataSets as CSV text. A single-column upload
 * is first split by SingleHMS2MultiHMS into rah, ram, ras, decd, decm and decs columns.
 * hmsMulti2Degrees then moves existing ra and dec columns aside, finds the parts with
 * FindHMSColumnsMulti and fills new ra and dec columns. Every step edits the wrapper in place, so
 * the split must run before the conversion.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Xml.Serialization;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using net.taltaza.data;
using System.Text.RegularExpressions;

namespace net.taltaza {

	public class DataUtils {
		public DataUtils() {}

		public static double arcSec2Radians(double arcsec) {
			// 3600 arcseconds make a degree and pi/180 radians make a degree, so 3600 arcsec gives
			// pi/180, about 0.01745.
			return arcsec*(Math.PI/180/3600);
		}
		
		/// <summary>
		/// This method appends a text description of the data wrapper's rows and columns.
		/// </summary>
		/// <returns>string</returns>
		public static string AppendTableInfo(VOData vodata, string s) {
			DataWrapper dw = ADQLTools.GetDataWrapper(vodata);

			// The row count and the column list are joined with no separator, so two rows with
			// columns a and b give [2 ROWS]a [...], b [...].
			s += "[" + dw.RowCount + " ROWS]";
			for(int i = 0; i < dw.ColCount; i++) {
				s += dw.ColName(i) + " [" + dw.MSColType(i).Name + "]";
				if(i < dw.ColCount - 1) s += ", ";
			}

			return s;
		}
		
		//you can treat dimensons of ra and dec as if multiple columns are present in the upload 
		//by calling SingleHMS2MultiHMS first.
		public static void hmsMulti2Degrees(DataWrapper dw) {
			// Existing columns named ra or dec become _ra and _dec first, so the ra and dec
			// columns added below are the only ones with those names.
			RenameColumns(dw);
			Hashtable colMapping = FindHMSColumnsMulti(dw);
			
			int raCol = dw.AddCol("ra", typeof(System.Double));
			int decCol = dw.AddCol("dec", typeof(System.Double));

			double dh;
			double dm;
			// Seconds are optional: a missing ras key makes the unboxing cast throw, and that,
			// like an unparsable value, is caught and counted as 0.
			double ds = 0;
			
			double dd;
			double dmin;
			double dsec = 0;
			
			for(int ind = 0; ind < dw.RowCount; ind++) {
				// Hours and minutes are required; a bad value throws out of the loop, leaving
				// earlier rows converted and later ones unset.
				dh = Double.Parse(dw[ind, (int) colMapping["rah"]].ToString());
				dm = Double.Parse(dw[ind, (int) colMapping["ram"]].ToString());
				try { ds = Double.Parse(dw[ind, (int) colMapping["ras"]].ToString()); } catch { ds = 0; }
				dw[ind, raCol] = hms2Degrees(dh, dm, ds);
				
				//Double.Parse reads "-0" as 0, so the sign of the degrees is taken from the text
				string sd = dw[ind, (int) colMapping["decd"]].ToString();
				dd = Double.Parse(sd);
				if(sd.Trim().StartsWith("-")) dd = -Math.Abs(dd);
				dmin = Double.Parse(dw[ind, (int) colMapping["decm"]].ToString());
				try { dsec = Double.Parse(dw[ind, (int) colMapping["decs"]].ToString()); } catch { dsec = 0; }
				// For text -00 with 30 minutes, dd is negative zero and dms2Degrees returns -0.5.
				dw[ind, decCol] = dms2Degrees(dd, dmin, dsec);
			}			
		}
		
		public static void hmsSingle2Degrees(DataWrapper dw) {
			SingleHMS2MultiHMS(dw);
			hmsMulti2Degrees(dw);
		}

		public static void RenameColumns(DataWrapper dw) {
			for(int i = 0; i < dw.ColCount; i++) {
				string col = dw.ColName(i).ToLower().Trim();
				if(col.CompareTo("ra")==0) 
					dw.ColName(i, "_ra");
				if(col.CompareTo("dec")==0) 
					dw.ColName(i, "_dec");
			}
		}

		//returns a Hashtable representing the column mapping for this
		//datawrapper.  Throws an exception if not enough HMS columns were found.
		public static Hashtable FindHMSColumnsMulti(DataWrapper dw) {
			Hashtable colMapping = new Hashtable();
			for(int i = 0; i < dw.ColCount; i++) {
				string cLow = dw.ColName(i).ToLower().Trim();
				// These are plain substring tests, so one column can fill several keys, and a
				// later matching column overwrites an earlier one.
				if(cLow.IndexOf("ra") > -1 || cLow.IndexOf("right") != -1)
					if(cLow.IndexOf("h") > -1)
						colMapping["rah"] = i;
				if(cLow.IndexOf("ra") > -1 || cLow.IndexOf("right") != -1)
					if(cLow.IndexOf("m") > -1)
						colMapping["ram"] = i;
				if(cLow.IndexOf("ra") > -1 || cLow.IndexOf("right") != -1)
					if(cLow.IndexOf("s") > -1)
						colMapping["ras"] = i;
				int pos;
				// The d must come after the start of dec, so decd or dec_deg map to decd, while
				// decm does not, because its only d is the one in dec.
				if((pos = cLow.IndexOf("dec")) > -1 && cLow.IndexOf("d", pos+1) > -1)
					colMapping["decd"] = i;
				if(cLow.IndexOf("dec") > -1 && cLow.IndexOf("m") > -1)
					colMapping["decm"] = i;
				if(cLow.IndexOf("dec") != -1 && cLow.IndexOf("s") > -1)
					colMapping["decs"] = i;
			}

			// Any four of the six keys pass this check, so whether rah, ram, decd and decm exist
			// is only found out when hmsMulti2Degrees reads them.
			if(colMapping.Keys.Count < 4)
				throw new Exception("Format not accepted; could not map enough (4) HMS values.  Multi column HMS uploads must contain at least a ra*hours, ra*minutes, dec*degrees and dec*minutes column, where * is any separator.");
			
			return colMapping;
		}

		//This routine takes a datawrapper with one single ra hms col and one single dec dms col and splits
		//it in to multi HMS cols.  This is so all hms types can be treated the same by Hms2Degrees
		//which is nice for all!
		//
		public static void SingleHMS2MultiHMS(DataWrapper dw) {
			// sep matches any run of characters other than a. Group 1 is the text between h and m,
			// and its first character is taken as the data separator, so a header h:m:s means the
			// values are split on ':'.
			string sep = "[^a]*";
			Regex raReg = new Regex("h(?<1>" + sep + ")m(?<2>" + sep + ")s(?<3>" + sep + ")", 
				RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture );
			Regex decReg = new Regex("d(?<1>" + sep + ")m(?<2>" + sep + ")s(?<3>" + sep + ")", 
				RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture );
			
			char raSep = ' ', decSep = ' ';
			int raCol = -1, decCol = -1;
			
			Match m;
			for(int i = 0; i < dw.ColCount; i++) {
				// A header with nothing between h and m gives an empty group and is skipped; if
				// several headers match, the last one wins.
				if((m = raReg.Match(dw.ColName(i))).Success && m.Result("$1").Length > 0) {
					raSep = m.Result("$1")[0];
					raCol = i;
				}
				else if((m = decReg.Match(dw.ColName(i))).Success && m.Result("$1").Length > 0) {
					decSep = m.Result("$1")[0];
					decCol = i;
				}
			}

			if(decCol == -1) throw new Exception("Could not find dec column. Single column HMS uploads must contain a column of d*m*s, where * is the separator used in the data.");
				if(raCol == -1) throw new Exception("Could not find ra section. Single column HMS uploads must contain a column of h*m*s, where * is the separator used in the data.");
			
			int raHCol = dw.AddCol("rah", typeof(Double));
			int raMCol = dw.AddCol("ram", typeof(Double));
			int raSCol = dw.AddCol("ras", typeof(Double));
			
			//the degrees stay text: a Double column keeps no sign for "-00"
			int decDCol = dw.AddCol("decd", typeof(String));
			int decMCol = dw.AddCol("decm", typeof(Double));
			int decSCol = dw.AddCol("decs", typeof(Double));
			
			//data stuff
			string[] raParts, decParts = null;
			for(int r = 0; r < dw.RowCount; r++) {
				// Plus signs are removed before splitting. A value with fewer than two parts
				// throws, while a missing seconds part leaves that cell unset.
				raParts = dw[r, raCol].ToString().Trim().Replace("+", "").Split(new char[]{raSep});
				dw[r, raHCol] = raParts[0];
				dw[r, raMCol] = raParts[1];
				try {
					dw[r, raSCol] = raParts[2];
				} catch {}
				
				decParts = dw[r, decCol].ToString().Trim().Replace("+", "").Split(new char[]{decSep});
				dw[r, decDCol] = decParts[0];
				dw[r, decMCol] = decParts[1];
				try {
					dw[r, decSCol] = decParts[2];					
				} catch {}
			}

		}
		
		
		//These are used to see if we can convert uploaded hms cols into degree cols
		//ha and ma are the same as degree measurements, hours = degrees/15, minutes = degrees/60
		public static double hms2Degrees(double h, double m, double s) {
			return ((h + m/60 + s/3600)*15);
		}

		public static double dms2Degrees(double d, double m, double s) {
			// Minutes and seconds are added to the magnitude and the sign of d is applied
			// afterwards, so -10, 30, 0 gives -10.5; for d = 0, 1/d is positive infinity and the
			// result stays positive.
			double deg = Math.Abs(d)+m/60+s/3600;
			return (d>0 || 1/d>0?deg:-1*deg); //1/d is -Infinity for -0
		}

		/// <summary>
		/// Each table is written as a header line of column names, then one line per row, then a
		/// blank line; every field passes through WrapperFactory.CSVField.
		/// </summary>
		public static string dataSet2CSVString(DataSet dataSet) {
			StringWriter xw = new StringWriter();
			
			bool isFirst = true;
			foreach (DataTable table in dataSet.Tables)   {
				isFirst=true;
				foreach (DataColumn col in table.Columns)  {
					if (isFirst) isFirst = false; else xw.Write(","); 
					xw.Write(col.ColumnName);
				}
				xw.WriteLine();
				foreach (DataRow row in table.Rows) {
					isFirst=true;
					foreach (DataColumn col in table.Columns) if (row[col] != null)                            {
							 if (isFirst) isFirst = false; else xw.Write(",");
							 string s = row[col].ToString();
							 // A DBNull cell is not null, so it reaches this point with empty text
							 // and is written as null, the same as an empty string.
							 if (s.Length == 0) s = "null";
							 xw.Write(WrapperFactory.CSVField(s));
						 }
					xw.WriteLine();
				}
				xw.WriteLine();
			}
			
			xw.Close();
			return (xw.ToString());
		}
	}
}
