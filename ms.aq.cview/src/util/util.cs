/*
 * Plain data holders for axes, series, tick values and plot tables, plus WebColor, which keeps an
 * RGB colour in step with its HSV form through HSVConverter.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;

using ms.aq.cview.draw;

namespace ms.aq.cview.util
{
	// Struct to hold axis information
	public class AxisInfo {
		public float Min            = Settings.AXI_UNDEF;
		public float Max            = Settings.AXI_UNDEF;
		public Type  AType;
		public int   Count;
		public string[] Labels;     // If the axis is discrete, we carry around its labels
	}

	// A simple main struct to perform conversion from hsv to rgb
	public class WebColor {
		public int   R;
		public int   G;
		public int   B;
		public Color PColor;
		public HSVColor HSVColor;
		string SColor;
		/// <summary>
		/// Derives H, S and V from the RGB values. V ends up on a 0 to 1 scale because RGBtoHSV
		/// divides by 255.
		/// </summary>
		public WebColor(int r, int g, int b) {
			R = r;
			G = g;
			B = b;
			PColor = Color.FromArgb(R,G,B);
			HSVColor = new HSVColor();
			rgb2hsv();
		}
		public Color GetColor() {
			return Color.FromArgb(255,R,G,B);
		}
		public void setSColor() {
			// Hex digits of the packed RGB value, left-padded to six. For R=0, G=15, B=255 the sum
			// is 4095, which gives "fff" and then "000fff".
			string s = String.Format("{0:x}",(R<<16) + (G<<8) + B);
			string p = "";
			for ( int i= 0 ; i<6-s.Length; i++ ) {
				 p+="0";
			}
			SColor = p+s;
		}
		public void setV(float v) {
			HSVColor.V = v;
			hsv2rgb();
		}
		
		public override string ToString() {
			setSColor();
			return SColor;
		}
		private void rgb2hsv() {
			HSVConverter.RGBtoHSV(R,G,B,out HSVColor.H,out HSVColor.S,out HSVColor.V);
		}
		
		private void hsv2rgb() {
			float r,g,b;
			// For a grey S is 0, so HSVtoRGB ignores the hue of -1 and returns v*255 for all three
			// channels; the results are truncated to int.
			HSVConverter.HSVtoRGB(out r,out g,out b,HSVColor.H,HSVColor.S,HSVColor.V);
			R = (int)r;
			G = (int)g;
			B = (int)b;
		}
	}	
	public class TickVal {
		public DBNumber x0;
		public DBNumber dx;
		public int n;
	}	
	public class Serie {
		public string Name;
		public WebColor WColor;
		public int SCount;
		public Serie(string name, WebColor wcolor) {
			Name = name;
			WColor = wcolor;
		}
	}
	// Struct to hold Table name and X/Y dimension names
	public class PlotTable
	{
		public string TableName;
		public StringCollection XCols = new StringCollection();
		public StringCollection YCols = new StringCollection();
	}
}
