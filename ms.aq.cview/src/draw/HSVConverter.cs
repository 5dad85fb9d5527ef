using System;

namespace ms.aq.cview.draw {

	public class HSVColor
	{
		public float H;
		public float S;
		public float V;
	}

	public abstract class HSVConverter
	{
		/// <summary>
		/// Expects h in degrees 0 to 360 and s, v in 0 to 1; returns channels scaled to 0 to 255.
		/// </summary>
		public static void HSVtoRGB(out float r, out float g, out float b, float h, float s, float v)
		{
			if(s==0)
			{
				// With no saturation the colour is grey.
				r= g = b = v * 255;
				return;
			}
			h/= 60;					// sector 0 to 5
			int   i = (int)Math.Floor( h );
			float f = h - i;		// fractional part of h
			float p = v * (1 - s);
			float q = v * (1 - s * f);
			float t = v * (1 - s * (1 - f));
			switch(i) {
				case 0:
					r= v;
					g= t;
					b= p;
					break;
				case 1:
					r= q;
					g= v;
					b= p;
					break;
				case 2:
					r= p;
					g= v;
					b= t;
					break;
				case 3:
					r= p;
					g= q;
					b= v;
					break;
				case 4:
					r= t;
					g= p;
					b= v;
					break;
				// Sector 5, plus any i outside 0 to 4, for example when h is exactly 360.
				default:		// case 5:
					r= v;
					g= p;
					b= q;
					break;
			}
			r = r * 255;
			g = g * 255;
			b = b * 255;
		}
		public static void RGBtoHSV(float r, float g, float b, out float h, out float s, out float v)
		{
			// Inputs are 0 to 255 and are scaled to 0 to 1 before the channels are compared.
			r = r / (float)255;
			g = g / (float)255;
			b = b / (float)255;
			float min = Math.Min( r, g );
			min = Math.Min( min, b );
			float max = Math.Max( r, g );	
			max = Math.Max( max, b );	
			// value
			v = max;				
			// saturation
			float delta = max - min;
			if( delta != 0 )
				s = delta / max;		
			else {
				// r = g = b (a grey, or black), s = 0, h is undefined
				s = 0;
				// A grey gets hue -1 as a marker.
				h = -1;
				return;
			}
			if( r == max )
				h = ( g - b ) / delta;		// yellow < hue < magenta
			else if( g == max )
				h = 2 + ( b - r ) / delta;	// cyan < hue < yellow
			else
				h = 4 + ( r - g ) / delta;	// magenta < hue < cyan
			h *= 60;				// degrees
			if( h < 0 )
				h += 360;
		}
	}
}
