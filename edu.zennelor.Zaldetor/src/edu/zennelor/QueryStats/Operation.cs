using System;
using System.Collections;
namespace edu.zennelor.QueryStats
{
	/// <summary>
	/// One node of a plan: its row's columns by name (Data), its child nodes, its CPU and IO
	/// estimates, and the title, grid cell (Row, Col) and pixel position (X, Y) PlanMaker gives it.
	/// </summary>
	public class Operation
	{
		public Hashtable Data = new Hashtable();
		public ArrayList Children = new ArrayList();
		public float CPU;
		public float IO;
		public string Title;
		public int Row;
		public int Col;
		public int X;
		public int Y;
		public bool SubTreeDrawn;
	}
}
