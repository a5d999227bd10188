/*
 * Holds one grid cell's bounds, centre and id, taken from a GraphicElement or given directly.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition
{
	public class GridItem
	{
	   public Rect Rect;
	   public Point CenterOfGravity;
	   public Int64 ID;
	   public GraphicElement graphicElement;

		public GridItem(GraphicElement gE)
		{
			Rect = gE.Bounds;
			CenterOfGravity = new Point(gE.CenterX, gE.CenterY);
			ID = gE.Id;
			graphicElement = gE;
		}
		/// <summary>
		/// This constructor and the parameterless one leave graphicElement null; only the
		/// GraphicElement constructor keeps a reference.
		/// </summary>
		public GridItem(Rect Rect, Point CenterOfGravity, Int64 ID)
		{
			this.Rect = Rect;
			this.CenterOfGravity = CenterOfGravity;
			this.ID = ID;

		}
		public GridItem()
		{
			Rect = new Rect();
			CenterOfGravity = new Point();
			ID = 0;
		}
	}
}
