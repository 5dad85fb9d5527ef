using System;
using System.Data;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
namespace edu.zennelor.QueryStats
{
	public class PlanMaker
	{
		private const RegexOptions DEF_REG_OPT = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled;
		public const int NODE_HEIGHT = 50;
		public const int NODE_WIDTH = 120;
		public const int NODE_XSPACE = 30;
		public const int NODE_YSPACE = 20;
		public const int LEFT_M = 10;
		public const int RIGHT_M = 10;
		public const int TOP_M = 10;
		public const int BOT_M = 10;
		public const int STEP_M = 9;
		public const int A_W = 6;
		public const int A_H = 3;
		public const int TITLE_HEIGHT = 25;
		public const int NODE_CURVE = 15;
		public const int MAX_TITLE_LENGTH = 60;

		public TimeSpan TotalTime;
		public double TotalCost;
		public int PlanCount;
		private DataTable dt;
		private Hashtable Operations;
		private ArrayList PlanOperations;
		private StringCollection suppresed;
		private StringCollection first2Show;
		private double TotalIO;
		private double TotalCPU;
		private Point[] Sizes;
		private Bitmap[] bm;

        private Hashtable InitWeights()
        {
            Hashtable ret = new Hashtable();
            ret.Add("Bookmark Lookup", 1.0);
            ret.Add("Clustered Index Scan", 1.0);
            ret.Add("Index Scan", 1.0);
            ret.Add("Clustered Index Seek", 1.0);
            ret.Add("Index Seek", 1.0);
            ret.Add("Inner Join", 1.0);
            return ret;
        }
        private Hashtable InitCounts()
        {
            Hashtable ret = new Hashtable();
            ret.Add("speclineall", 17467522.0);
            ret.Add("photoobjall", 138202232.0);
            ret.Add("specobjall", 367360.0);
            return ret;
        }
		//the cost of including a single empty cell when calculating cost as a function of node area
		public const double EST_CELL_WEIGHT = .00001;
		//the cost of outputing a result row
		public const double RESULT_ROW_WEIGHT = 1.0;
		public const double MATH_WEIGHT = 2.0;

        private string CPU = "EstimateCPU";
        private string IO = "EstimateIO";

		private System.Collections.Specialized.StringCollection Queries = new System.Collections.Specialized.StringCollection();

		public string BG_COLOR = System.Configuration.ConfigurationSettings.AppSettings["bg_color"];
		public string FG_COLOR = System.Configuration.ConfigurationSettings.AppSettings["fg_color"];
		private const string word = @"[^\ \t\r\n\)\(]+";
		private const string dot = @"\.";
		
		private Regex regex = new Regex(@"(?<1>" + word + dot + word + dot + word + @")\." + word,
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
		private Regex whereR = new Regex(@"WHERE:\((?<1>.+)\)",
			RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
		private Regex seekR = new Regex(@"SEEK:\((?<1>.+)\)",
			RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
		private Regex objR = new Regex(@"OBJECT:\((?<1>[^\)]+)\)",
			RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);


		/// <summary>
		/// Order matters: loadSuppressed and LoadData must run before GetRoots, since roots are
		/// found by looking up each node's Parent id in the Operations table that LoadData builds.
		/// </summary>
		public PlanMaker(DataTable dt_)
		{
			loadSuppressed();
			dt = dt_;
			LoadData();
			
			ColorConverter cc = new ColorConverter();

			ArrayList roots = GetRoots(Operations);
			PlanCount = roots.Count;
			bm = new Bitmap[roots.Count];
			PlanOperations = new ArrayList(roots.Count);
			Sizes = new Point[roots.Count];
			//initialize each plan display
			for(int PlanNum = 0; PlanNum < bm.Length ; PlanNum++)
			{
				// Each plan is first drawn on a fixed 5000x5000 canvas and then cropped to the
				// size actually used; nodes placed beyond it are cut off.
				int width = 5000;
				int height = 5000;

				PlanOperations.Add(new ArrayList());
				bm[PlanNum] = new Bitmap(width,height);
				Graphics g = Graphics.FromImage(bm[PlanNum]);

				SolidBrush bg = new SolidBrush(this.HexStringToColor(BG_COLOR));
				
				//Fill Background
				g.FillRectangle(bg,0,0,width,height);
				
				g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				g.SmoothingMode = SmoothingMode.AntiAlias;
				Operation root = (Operation) roots[PlanNum]; 
				Queries.Add(root.Data["StmtText"].ToString());
				// calcCosts must run before drawing, because drawNode colours each node from the
				// "Cost" entry that calcCosts adds to its data.
				calcCosts(root);
				getTotalCost(root);
			try
			{
				// A null root reaches this point only as a null reference, which is turned into a
				// PlanMakerException here.
				root.Row = 0;
				root.Col = 0;
			}
			catch (NullReferenceException)
			{
				throw new PlanMakerException("Invalid table; cannot create plan.");
			}
			
				//this will keep track of where in the column has been reached, so new nodes can be addeed under the other ones
				Hashtable heights = new Hashtable();
				DrawNodes(PlanNum, g, root, heights);

				// The 70 and 150 factors are the row and column pitch: getNodeY uses (int)(50*1.4)
				// = 70 and getNodeX uses (int)(120*1.25) = 150. Subtracting one gap and adding
				// both margins gives, for 2 rows and 3 columns, 2*70-20+20 = 140 by 3*150+20-30 =
				// 440.
				height = maxHeight(heights)*70 - NODE_YSPACE + TOP_M + BOT_M;
				width = maxWidth(heights)*150 + RIGHT_M + LEFT_M - NODE_XSPACE;
				//crop bm, releasing the canvas
				g.Dispose();
				bg.Dispose();
				Bitmap canvas = bm[PlanNum];
				bm[PlanNum] = Crop(canvas,width,height);
				canvas.Dispose();
				Sizes[PlanNum] = new Point(width,height);
				
			}
			// This runs after every plan is drawn, because drawNode appends StmtText remnants to
			// Queries while drawing and those must be sanitized as well.
			SanitizeQueries();
		}

		private void SanitizeQueries()
		{
			for(int i = 0; i < Queries.Count; i++)
			{
				// Each match is a three-part dotted prefix of a four-part name; its first three
				// parts are replaced by "MyDB" or "[CONTEXT]", and the last part is kept.
				for(Match m = regex.Match(Queries[i]); m.Success; m = m.NextMatch())
				{
					if(m.Result("$1").ToUpper().IndexOf("MYDB_") > -1)
					{
						Queries[i] = Queries[i].Replace(m.Result("$1"),"MyDB");
					}
					else
					{
						Queries[i] = Queries[i].Replace(m.Result("$1"),"[CONTEXT]");
					}
				}
					
			}
		}

		//this function is supposed to find all the nodes that have no parents
		//there should only be one in every case that occurs from our queries
		//therefore I make no guarantees that this will actaully work
		private ArrayList GetRoots(Hashtable Operations)
		{
			ArrayList ret = new ArrayList();
			// Only nodes whose Parent id is not a key in Operations count as roots. Each root is
			// inserted at the front, so roots come out in reverse of the Hashtable's enumeration
			// order.
			foreach(int key in Operations.Keys)
			{
				Operation op = (Operation) Operations[key];
				Operation parent = this.getParent(op);
				if(parent == null)
				{
					ret.Insert(0,op);
				}
			}
			return ret;
		}

		//crops the bitmap, taken straight from msdn
		private Bitmap Crop(Bitmap src, int width, int height)
		{
			Bitmap cropped = new Bitmap(width,height);

			using (Graphics g=Graphics.FromImage(cropped))
			{
				// Draw a portion of the bmSrc bitmap to fill the entire
				// destination bitmap. Let GDI+ do all the work...
				g.DrawImage(src, new Rectangle(-1, -1, src.Width,
					src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel);
			}
			return cropped;

		}

		public Stream WritePlanImage(int planNum)
		{
			MemoryStream s = new MemoryStream();
			bm[planNum].Save(s,ImageFormat.Png);
			// The stream is rewound so the caller can read the PNG from the start.
			s.Position = 0;
			return s;
		}

		public void SaveImage(string path,int i)
		{
			bm[i].Save(path,ImageFormat.Png);
		}

		public Hashtable GetOperations()
		{
			return this.Operations;
		}

		private int getQueryHeight(string qry)
		{
			// Starting at 1 counts the final line, so a query with two newlines is three lines:
			// 3*13 = 39 pixels. The result is capped at 300.
			int ret = 1;
			int last = 0;
			while(true)
			{
				int pos = qry.IndexOf("\n",last);
				if(pos == -1)
				{
					break;
				}
				else
				{
					last = pos+1;
					ret++;
				}
			}
			ret = ret*13;
			if(ret >= 301)
			{
				return 300;
			}
			else
			{
				return ret;
			}
		}
		public string GetHtml(string imagelink,string qry)
		{
			StringWriter writer = new StringWriter();
			writer.WriteLine("<html><head>");
			writer.WriteLine("<META HTTP-EQUIV=\"Pragma\" CONTENT=\"no-cache\">");
			writer.WriteLine("<script language=\"javascript\" src=\"../scripts/qspop.js\"></script>");
			writer.WriteLine("<script language=\"javascript\" src=\"pmscript.js\"></script>");
			writer.WriteLine("<link rel=\"shortcut icon\" href=\"../favicon.ico\"/>");
			writer.WriteLine("<link href=\"../cjobs.css\" rel=\"stylesheet\"></link>");
			writer.WriteLine("</head><body>");
			writer.WriteLine("<div id=\"header\">");
			writer.WriteLine("<p><i>Mouseover nodes for more info</i></p>");
			writer.WriteLine("<p><span class=\"atitle\">&nbsp;Estimated Costs: </span><span style=\"background:green;color:white\">&nbsp;Very Low&nbsp;</span>");
			writer.WriteLine("<span style=\"background:yellow;color:black\">&nbsp;Low&nbsp;</span>");
			writer.WriteLine("<span style=\"background:orange;color:black\">&nbsp;Moderate&nbsp;</span>");
			writer.WriteLine("<span style=\"background:red;color:white\">&nbsp;High&nbsp;</span></p>");

			// This call's result is not used; the page header uses fixed legend colours.
			getCostColors(TotalCost);
			writer.WriteLine("</div>");

			for(int i = 0; i < PlanCount; i++)
			{
				writer.WriteLine("<map name=\"index"+i+"\">");
				ArrayList ops = (ArrayList) PlanOperations[i];
				foreach(Operation op in ops)
				{					
					// The map area coordinates must match the pixel positions DrawRow stores in
					// op.X and op.Y, or the mouseover panels attach to the wrong nodes.
					writer.WriteLine("<area coords=\""+op.X+","+
						op.Y+","+
						(op.X+NODE_WIDTH)+","+
						(op.Y+NODE_HEIGHT)+
						"\" shape=\"rect\" onmouseover=\"showqsnode('qs_node_"+op.Data["NodeId"]+"', this.event);alignMap();\" onmouseout=\"hideqsnode('qs_node_"+op.Data["NodeId"]+"', this.event);\" />");
				}
				writer.WriteLine("<area shape=default nohref/>");
				writer.WriteLine("</map>");
			}



			string fmt;

			for(int i = 0; i < PlanCount; i++)
			{
				// The changing parameter gives each image URL a different query string, so that
				// browsers fetch a new image instead of reusing a cached one.
				fmt = "&fakeParam=" + Math.Abs(this.GetHashCode() + i + DateTime.Now.GetHashCode());

				writer.WriteLine("<hr/><div><pre>"+ System.Web.HttpUtility.HtmlEncode(Queries[i]) +"</pre></div>");

				writer.WriteLine("<div><img width=\"" + Sizes[i].X + "\" height=\"" + Sizes[i].Y + "\" id=\"map" + i + "\" src=\"" + System.Web.HttpUtility.HtmlAttributeEncode(imagelink + "?n=" + i + fmt) + "\" border=0 usemap=\"#index" + i + "\"></div>");

			}

			foreach(object key in Operations.Keys)
			{
					Operation op = (Operation) Operations[(int) key];
					// Panel ids use the same "qs_node_" + NodeId as the map areas, which is how
					// the mouseover handlers find them.
					writer.WriteLine("<div onmouseover=\"donthide\" onmouseout=\"dohide\" id=\"qs_node_"+key+"\" class=\"ppop\" style=\"position:absolute;top:0;left:0;z-index:100;visibility:hidden\">");
					writer.WriteLine("<table cellpadding=\"0\" cellspacing=\"1\">");
					// Keys in first2show are listed first and in configured order; the later loop
					// skips them so no row appears twice.
					foreach(string k in first2Show)
					{
						if(op.Data.Contains(k) && op.Data[k].ToString().Length > 0)
						{
							writer.WriteLine("<tr><th>" + k + "</th><td>" + htmlify(op.Data[k].ToString()) + "</td></tr>");
						}
					}
					foreach(string k in op.Data.Keys)
					{
						if(!suppresed.Contains(k) && !first2Show.Contains(k) && op.Data[k].ToString().Length > 0)
						{
							writer.WriteLine("<tr><th>" + k + "</th><td>" + htmlify(op.Data[k].ToString()) + "</td></tr>");
						}
					}
					writer.WriteLine("</table>");
					writer.WriteLine("</div>");
			}


			writer.WriteLine("<script language=\"javascript\" src=\"scripts/wz_tooltip.js\"></script>");
			writer.Write("</body></html>");
			writer.Close();
			return writer.ToString();
		}	

		private string htmlify(string s)
		{
			if(s == null)
			{
				return "";
			}
			// Square brackets are removed from the displayed values entirely.
			return s.Replace(">","&gt;").Replace("<","&lt;").Replace("\n","<br>").Replace("[","").Replace("]","");
		}

		//gets all the data from the datatable into a hashtable
		//the key for the nodes are their ids
		//also calculates IO and CPU of an operation
		private void LoadData()
		{
			//Number entries in Operations
			Operations = new Hashtable();
			//This collects the parent ids
			ArrayList roots = new ArrayList();
			for(int i = 0; i < dt.Rows.Count; i++)
			{
				Operation op = new Operation();
				foreach(DataColumn c in dt.Columns)
				{
					op.Data.Add(c.ColumnName,dt.Rows[i][c]);
				}
				try
				{
					// Any value that is missing or not a boxed float leaves CPU at its default;
					// the exception is swallowed.
					op.CPU = (float) op.Data[CPU];
				}
				catch{}
				try
				{
					op.IO = (float) op.Data[IO];
				}
				catch{}
				//Accumulate totals
				TotalCPU += op.CPU;
				TotalIO += op.IO;
				//Stuff op into the Operations hash.
				Operations.Add((int) op.Data["NodeId"],op);

				//each node knows who its children are
				//when calculating coordinates for node display,
				//we need to know how many nodes are on the same level
				//this also allows us to choose the index of the child
				//in relation to the parent.
				int parent = (int) op.Data["Parent"];
				// A parent must appear in the table before its children, otherwise the lookup
				// returns null and the cast call throws. Parent 0 marks a top-level node.
				if(parent != 0)
				{
					((Operation)Operations[parent]).Children.Add(op);
				}
				if(!roots.Contains(parent))
				{
					roots.Add(parent);
				}
			}
			roots.Clear();
		}

		//cost of node is equal to node's subtree cost minus the children's subtree costs
		//I don't know how much to trust this.
		//put the cost in as an entry in the op's data
		private void calcCosts(Operation op)
		{
			processOp(op);
			// Adding "Cost" twice to the same node would throw, so each node must be reached only
			// once per plan.
			op.Data.Add("Cost",getNodeCost(op));
			foreach(Operation child in op.Children)
			{
				calcCosts(child);
			}
		}

		//casts the contents of an object to a double safely
		private double valueOr0(object o)
		{
			if(o == null)
			{
				return 0.0;
			}
			else
			{
				try
				{
					// Any value that fails to parse counts as 0, so a missing TotalSubtreeCost
					// makes a node cost 0.
					return Double.Parse(o.ToString());
				}
				catch
				{
					return 0.0;
				}
			}
		}
		
		private double getNodeCost(Operation op)
		{
			double baseNodeCost = valueOr0(op.Data["TotalSubtreeCost"]);
			foreach(Operation child in op.Children)
			{
				// A node's own cost is its subtree cost minus each child's subtree cost; for
				// example 12.5 - 4 - 3.5 = 5, which is drawn yellow.
				baseNodeCost -= valueOr0(child.Data["TotalSubtreeCost"]);
			}
			return baseNodeCost;
		}

		private void getTotalCost(Operation root)
		{
			TotalCost = valueOr0(root.Data["TotalSubtreeCost"].ToString());
		}

		//recursive function.
		//tricky; depends heavily on pseudoparsed data
		private void DrawNodes(int i, Graphics g, Operation root, Hashtable colHeights)
		{
			// The first row runs down the leftmost children, one row below the deepest recorded
			// row. Walking back up from its last node, each parent with several children gets its
			// other children laid out once, each in the next column on a new row.
			for(Operation op = DrawRow(i, g, root, colHeights, maxHeight(colHeights)+1), parent = getParent(op); parent != null; parent = getParent(parent))
			{
				if(parent.Children.Count > 1 && !parent.SubTreeDrawn) //left most child always immediately after parent
				{
					//this lets us know if we've already gone through and positioned this node's site
					parent.SubTreeDrawn = true; 
					for(int j = 1; j < parent.Children.Count; j++) //skip the first child-- we've already drawn it
					{
						Operation child = (Operation) parent.Children[j];
						child.Col = parent.Col + 1;
						child.Row = maxHeight(colHeights);
						DrawNodes(i,g,child,colHeights);
					}
				}
			}
		}

		//Draws a set of nodes from left to right
		//when the left node has multiple children,
		//only follows through with the left one
		//the returned node should be checked for siblings
		private Operation DrawRow(int i, Graphics g, Operation op, Hashtable colHeights, int height)
		{
			//calculate pixel coords
			//node.x = row -> which column it belongs in
			//node.y = column -> which child it is within column
			op.X = getNodeX(op.Col);
			op.Y = getNodeY(op.Row);
			//store in arraylist that will be used to generate html image map
			ArrayList ops = (ArrayList) PlanOperations[i];
			ops.Add(op);	

			//update height info
			if(!colHeights.ContainsKey(op.Col))
			{
				// colHeights maps a column to the last row used in it; maxHeight over these values
				// picks the next free row.
				colHeights.Add(op.Col,height);
			}
			else
			{
				colHeights[op.Col] = height;
			}

			//draw
			drawNode(i,g,op);
			Operation parenter = this.getParent(op);
			if(parenter != null)
			{
				Connect(g,op,parenter,1);
			}

			//draw childs
			if(op.Children.Count > 0)
			{
				Operation child = (Operation) op.Children[0];
				child.Row =  op.Row;
				child.Col = op.Col + 1;
				// The first child stays on its parent's row and moves one column right, so a chain
				// of only-children draws as one horizontal line.
				return DrawRow(i,g,child,colHeights,height);
			}
			else
			{
				return op;
			}
		}
		
		private int maxHeight(Hashtable heights)
		{
			int max = 0;
			foreach(int col in heights.Keys)
			{
				if((int)heights[col] > max)
				{
					max = (int)heights[col];
				}
			}
			return max;
		}
		
		private int maxWidth(Hashtable heights)
		{
			int max = 0;
			foreach(int col in heights.Keys)
			{
				if(col > max)
				{
					max = col;
				}
			}
			return max+1;
		}

		private Operation getParent(Operation op)
		{
			return this.Operations[op.Data["Parent"]] as Operation;
		}

		private int getNodeX(int lvl)
		{
			// For example column 2 is at 150*2 + 10 = 310 pixels.
			return (int)(NODE_WIDTH*1.25) *lvl + LEFT_M;
		}
		private int getNodeY(int sibnum)
		{
			// The test is always true for the constants here; row 3 is at 70*3 + 10 = 220 pixels.
			return NODE_HEIGHT*1.4 != 0 ? (int)(NODE_HEIGHT*1.4) *sibnum + TOP_M : 0;
		}

		//Just draws an arrow from [from] to [to]
		private void Connect(Graphics g, Operation from, Operation to, int sibcount)
		{		
			ArrayList p = new ArrayList();
			
			//start of arrow
			p.Add(new Point(from.X,from.Y + TITLE_HEIGHT));

			//this is so that the connecting lines don't overlap
			int bend = (sibcount > 2)  ? (sibcount-2) * 4 *2 : 0;

			// When the two nodes sit on different rows, the line steps left of the child, goes up
			// to the parent's row and runs across to the parent's right edge, ending in an
			// arrowhead. Points are taken as pairs, each pair one line segment, so the list must
			// keep an even count.
			if(from.Y != to.Y)
			{
				//from square
				p.Add(new Point(from.X - STEP_M - bend,from.Y + TITLE_HEIGHT));

				//first
				p.Add(new Point(from.X - STEP_M - bend,from.Y + TITLE_HEIGHT));
				//second
				p.Add(new Point(from.X - STEP_M - bend,to.Y + TITLE_HEIGHT + A_W/2 + A_H));
				p.Add(new Point(from.X - STEP_M - bend,to.Y + TITLE_HEIGHT + A_W/2 + A_H));

				p.Add(new Point(to.X + NODE_WIDTH + A_W,to.Y + TITLE_HEIGHT + A_W/2 + A_H));
				Point[] points = {
									 new Point(to.X + NODE_WIDTH + 0,to.Y + TITLE_HEIGHT + A_W/2 + A_H),
									 new Point(to.X + NODE_WIDTH + A_W,to.Y + TITLE_HEIGHT + A_W/2),
									 new Point(to.X + NODE_WIDTH + A_W,to.Y + TITLE_HEIGHT + A_W/2 + A_H + A_H),
									 new Point(to.X + NODE_WIDTH + 0,to.Y + TITLE_HEIGHT + A_W/2 + A_H)
								 };

				//arrow to me
				g.FillPolygon(new SolidBrush(this.HexStringToColor(FG_COLOR)),points);
			}
			//otherwise just do from - to
			else
			{
				//from square
				p.Add(new Point(to.X + NODE_WIDTH + A_W,to.Y + TITLE_HEIGHT));
			}

			//actual drawing of line
			for(int i = 0; i < p.Count;i+=2)
			{
				g.DrawLine(new Pen(new SolidBrush(this.HexStringToColor(FG_COLOR))),(Point)p[i],(Point)p[i+1]);
			}

			//arrow just to play it safe
			Point[] z = {
							new Point(to.X + NODE_WIDTH,to.Y + TITLE_HEIGHT),
							new Point(to.X + NODE_WIDTH + A_W,to.Y + TITLE_HEIGHT-A_H),
							new Point(to.X + NODE_WIDTH + A_W,to.Y + TITLE_HEIGHT+A_H),
							new Point(to.X + NODE_WIDTH,to.Y + TITLE_HEIGHT)
						};

			//arrow to me
			g.FillPolygon(new SolidBrush(this.HexStringToColor(FG_COLOR)),z);
		
		
		}

		//writes the sql query into the query div
		private void FillQueryRemnants(int i ,Operation op)
		{
			//if this isn't the beginning of the query
			if(op.Data["StmtText"].ToString().IndexOf("|--") == -1 &&
				Queries[i].IndexOf(op.Data["StmtText"] as string) == -1)
			{
				Queries[i] = Queries[i] + "\n" + op.Data["StmtText"];
			}
		}
		
		//draws an individual node into the graphics surface defined by g
		private void drawNode(int i, Graphics g, Operation op)
		{
			FillQueryRemnants(i, op);
			Rectangle r = new Rectangle(op.X,op.Y,NODE_WIDTH,NODE_HEIGHT);
			ExtendedGraphics eg = new ExtendedGraphics(g);
			try
			{
				Color[] cscheme = getCostColors(op);

				SolidBrush sb3 = new SolidBrush(cscheme[1]);

				//draw the meat of the node
				eg.FillRoundRectangle(sb3,r.X,r.Y,r.Width,r.Height,NODE_CURVE);

				//setup string format
				StringFormat sf = new StringFormat();
				
				//set text color
				sb3 = new SolidBrush(cscheme[0]);
				
				//center text
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;

				//draw text
				Font f = new Font("Verdana",7);

				g.DrawString(op.Title,f,sb3,r,sf);
			}
			catch
			{
				// Any drawing failure is rethrown with the node's NodeId, and the original
				// exception is lost.
				throw new Exception(op.ToString()+", "+op.Data["NodeId"]);
			}
		}

		private void processOp(Operation op)
		{			
			//if there is an extended event class,
			//make the title equal to the class(es)
			string logicalOp = op.Data["LogicalOp"] as string;
			string physicalOp = op.Data["PhysicalOp"] as string;
			if(logicalOp != null && logicalOp != "")
			{
				// Operation is set only when LogicalOp has a value; otherwise type is whatever the
				// row's own Operation column holds, or null.
				if(logicalOp == physicalOp)
				{
					op.Data.Add("Operation",logicalOp);
				}
				else
				{
					op.Data.Add("Operation",logicalOp + " / " + physicalOp);
				}
			}
			//find type of operaion
			string type = op.Data["Operation"] as string;

			//use this to store the kind of operation it is
			string match = null;

			//this bit of code gets an operation's title.
			//if it's a bookmark lookup, store the table is looking up in an entry
			//in the node's data.
			//filter is also easy, just take the predicate in the 'where'
			//if it's listed as an Index Scan or Clustered Index Scan, we check
			//the argument regex for either a where predicate or an object to
			//get the name of.
			//If it's a seek of any sort, we try to get its where predicate,
			//or, failing that, its search parameter.
			//The node title caps at 60 characters.
			switch(logicalOp)
			{
				case "Bookmark Lookup":
                    op.Title = logicalOp;
					string argu = this.clean(objR.Match(op.Data["Argument"] as string).Result("$1"));
					// The third dot-separated part of the OBJECT argument is used as the target
					// name; fewer than three parts throws.
					match = argu.Split('.')[2];
					op.Title = type + "\n" + "[" + match + "]";
					op.Data.Add("Bookmark Target",match);
					break;
				case "Filter":
					op.Title = type;
					string argh = op.Data["Argument"] as string;
					op.Data.Add("SqlEstimate",whereR.Match(argh).Result("$1"));
					break;
				case "Clustered Index Scan":
				case "Index Scan":
					op.Title = type;
					string arg = op.Data["Argument"] as string;
					if(whereR.Match(arg).Success)
					{
						match = whereR.Match(arg).Result("$1");
					}
					else
					{
						match = objR.Match(arg).Result("$1");
					}
					match = clean(match);
					op.Data.Add("SqlEstimate",match);
					op.Title = this.ttrim(match);
					break;
				case "Clustered Index Seek":
				case "Index Seek":
					string arg2 = op.Data["Argument"] as string;
					if(this.whereR.IsMatch(arg2))
					{
						match = whereR.Match(arg2).Result("$1");
					}
					else
					{
						match = this.seekR.Match(arg2).Result("$1");
					}
					match = this.clean(match);
					op.Data.Add("SqlEstimate",match);
					op.Title = this.ttrim(match);
					break;
				default:
					op.Title = type;
					break;
				
			}
		}

		//trims title.
		private string ttrim(string title)
		{
			if(title.Length > MAX_TITLE_LENGTH)
			{
				// 57 characters plus "..." keeps trimmed titles at the 60-character limit.
				return title.Substring(0,57)+"...";
			}
			return title;
		}

		//trims string argument bits by removing extraneous parenthesees and bracket,
		//replacing database notation with sql notation.
		private string clean(string s)
		{
			return s.Replace("[","").Replace("]","")
				.Replace("="," = ")
				.Replace(">"," > ")
				.Replace("<"," < ")
				.Replace("(","").Replace(")","")
				.Replace("Convert","")
				.Trim();
		}

		//decides a node's relative cost, returns formatted string to caller
		//hasn't been used, but was developed kind of semi-successfully
		private string getCostString(Operation op)
		{
			double io = Math.Round((op.IO/this.TotalIO)*100,1);
			double cpu = Math.Round((op.CPU/this.TotalCPU)*100,1);

			return "CPU: " + cpu + "%\n" + "IO: " + io + "%";

		}

		//takes a 6 digit hex "string"
		//returns Color
		public Color HexStringToColor(string hexColor)
		{
			
			//strip out any characters that aren't hex digits
			string hc = ExtractHexDigits(hexColor);

			// At least six hex digits are needed after stripping, or Substring throws; any digits
			// after the sixth are ignored.
			string r = hc.Substring(0, 2);
			string g = hc.Substring(2, 2);
			string b = hc.Substring(4, 2);

			int ri = Int32.Parse(r, System.Globalization.NumberStyles.HexNumber);
			int gi = Int32.Parse(g, System.Globalization.NumberStyles.HexNumber);
			int bi = Int32.Parse(b, System.Globalization.NumberStyles.HexNumber);
					
			return Color.FromArgb(ri, gi, bi);
		}

		public static string ExtractHexDigits(string input)
		{
			// remove any characters that are not digits (like #)
			
			Regex isHexDigit
				= new Regex("[abcdefABCDEF\\d]+", RegexOptions.Compiled);
			string newnum = "";
			foreach (char c in input)
			{
				if (isHexDigit.IsMatch(c.ToString()))
					newnum += c.ToString();
			}
			return newnum;
		}

		private Color[] getCostColors(Operation op)
		{
		try
		{
			string cost = op.Data["Cost"].ToString();
			double val = valueOr0(cost);
			return getCostColors(val);
		}
		catch
		{
			return getCostColors(0.0);
		}
		}
		private Color[] getCostColors(double cost)
		{
			// These thresholds match the legend in GetHtml: 100 and up is high, 20 and up
			// moderate, 5 and up low, and anything below is very low, including 0 for missing
			// costs.
			if(cost >= 100)
			{
				return new Color[]{Color.White,Color.Red};
			}
			if(cost >= 20)
			{
				return new Color[]{Color.Black,Color.Orange};
			}
			if(cost >= 5)
			{
				return new Color[]{Color.Black,Color.Yellow};
			}
			return new Color[]{Color.White,Color.Green};
		}

		//load the arrays of suppressed element-type things and head node placing
		//stuff
		private void loadSuppressed()
		{
			//suppress what you wanna suppress
			string supp = System.Configuration.ConfigurationSettings.AppSettings["suppress"];
			this.suppresed = new StringCollection();
			// Both settings must be present; a missing key gives null, and Split then throws.
			suppresed.AddRange(supp.Split(','));
			string first = System.Configuration.ConfigurationSettings.AppSettings["first2show"];
			first2Show = new StringCollection();
			first2Show.AddRange(first.Split(','));
		}
	}
}
