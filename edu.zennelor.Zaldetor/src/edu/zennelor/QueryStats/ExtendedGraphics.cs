using System;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace edu.zennelor.QueryStats
{
	/// <summary>
	/// Drawing that Graphics lacks: a filled rectangle with rounded corners.
	/// </summary>
	public class ExtendedGraphics
	{
		private Graphics g;

		public ExtendedGraphics(Graphics g)
		{
			this.g = g;
		}

		//fills the rectangle, each corner a quarter circle of the given radius
		public void FillRoundRectangle(Brush brush, int x, int y, int width, int height, int radius)
		{
			int d = radius*2;
			GraphicsPath path = new GraphicsPath();
			path.AddArc(x, y, d, d, 180, 90);
			path.AddArc(x + width - d, y, d, d, 270, 90);
			path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
			path.AddArc(x, y + height - d, d, d, 90, 90);
			path.CloseFigure();
			g.FillPath(brush, path);
		}
	}
}
