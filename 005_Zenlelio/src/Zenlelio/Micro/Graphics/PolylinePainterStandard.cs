/*
 * Implements the same painter operations on top of an existing System.Drawing.Graphics, so callers
 * can use either this or the native GDI+ painter through IPolylinePainter. Pens, brushes, paths
 * and fonts are real System.Drawing objects passed around as object and recovered with as-casts.
 * Point buffers are trimmed to the requested count before each Graphics call. The painter owns the
 * Graphics it receives, and Dispose releases it.
 */
using System;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Wrapper for the managed System.Drawing.Graphics library.
    /// </summary>
    internal class PolylinePainterStandard : IPolylinePainter, IDisposable
    {
		/// <summary>
		/// The target surface, owned by this painter from construction onward and disposed by
		/// Dispose.
		/// </summary>
		private System.Drawing.Graphics g;

		public PolylinePainterStandard(System.Drawing.Graphics g)
		{
			this.g = g;
			// Puts the surface in SourceCopy mode at once, so drawn pixels replace the destination
			// instead of blending with it. Only DrawString lifts this temporarily.
			g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
		}

		/// <summary>
		/// Dispose(false) does nothing here, so the Graphics is left to its own finalizer.
		/// </summary>
		~PolylinePainterStandard()
		{
			this.Dispose(false);
		}

		public void DrawLines(System.Drawing.Color color, System.Drawing.Point[] points, int pointsCount)
		{
			// Array.Resize on the by-value parameter builds a new array holding the first
			// pointsCount points when the lengths differ, and the caller's buffer is left
			// untouched. For example, a 64-slot buffer with pointsCount 4 becomes a 4-point array.
			// A larger count pads the array with (0,0) points, and a negative count throws.
			System.Array.Resize(ref points, pointsCount);
			using (System.Drawing.Pen pen = new System.Drawing.Pen(color, 1f))
				this.g.DrawLines(pen, points);
		}

		public void FillPolygon(System.Drawing.Color color, System.Drawing.Point[] points, int pointsCount)
		{
			System.Array.Resize(ref points, pointsCount);
			using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color))
				this.g.FillPolygon(brush, points);
		}

		public void CreatePath(out object path)
		{
			path = new System.Drawing.Drawing2D.GraphicsPath();
		}

		public void AddPolygon(object path, System.Drawing.Point[] points, int pointsCount)
		{
			// A null path, or a boxed handle from the other painter's CreatePath, is rejected here
			// with ArgumentException.
			System.Drawing.Drawing2D.GraphicsPath graphicsPath = path as System.Drawing.Drawing2D.GraphicsPath;
			if (graphicsPath == null)
			{
				throw new ArgumentException("invalid path");
			}
			System.Array.Resize(ref points, pointsCount);
			graphicsPath.AddPolygon(points);
		}

		public void FillPath(object path, System.Drawing.Color color)
		{
			System.Drawing.Drawing2D.GraphicsPath graphicsPath = path as System.Drawing.Drawing2D.GraphicsPath;
			if (graphicsPath == null)
			{
				throw new ArgumentException("invalid path");
			}
			using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color))
				this.g.FillPath(brush, graphicsPath);
		}

		public void FillPath(object path, object brush)
		{
			System.Drawing.Drawing2D.GraphicsPath graphicsPath = path as System.Drawing.Drawing2D.GraphicsPath;
			if (graphicsPath == null)
			{
				throw new ArgumentException("invalid path");
			}
			// A non-Brush object becomes null here, and Graphics.FillPath rejects null with
			// ArgumentNullException.
			System.Drawing.Brush graphicsBrush = brush as System.Drawing.Brush;
			this.g.FillPath(graphicsBrush, graphicsPath);
		}

		public void DrawPath(object path, System.Drawing.Color color)
		{
			System.Drawing.Drawing2D.GraphicsPath graphicsPath = path as System.Drawing.Drawing2D.GraphicsPath;
			if (graphicsPath == null)
			{
				throw new ArgumentException("invalid path");
			}
			using (System.Drawing.Pen pen = new System.Drawing.Pen(color, 1f))
				this.g.DrawPath(pen, graphicsPath);
		}

		public void DrawPath(object path, object pen)
		{
			System.Drawing.Drawing2D.GraphicsPath graphicsPath = path as System.Drawing.Drawing2D.GraphicsPath;
			if (graphicsPath == null)
			{
				throw new ArgumentException("invalid path");
			}
			System.Drawing.Pen graphicsPen = pen as System.Drawing.Pen;
			this.g.DrawPath(graphicsPen, graphicsPath);
		}

		public void DestroyPath(ref object path)
		{
			// Unlike DestroyPen and DestroyBrush, a null or wrongly typed path throws here instead
			// of being ignored.
			System.Drawing.Drawing2D.GraphicsPath graphicsPath = path as System.Drawing.Drawing2D.GraphicsPath;
			if (graphicsPath == null)
			{
				throw new ArgumentException("invalid path");
			}
			graphicsPath.Dispose();
			path = null;
		}

		public void Clear(System.Drawing.Color color)
		{
			this.g.Clear(color);
		}

		public void Flush()
		{
			this.g.Flush(System.Drawing.Drawing2D.FlushIntention.Flush);
		}

		public void CreatePen(System.Drawing.Color color, float width, out object pen)
		{
			pen = new System.Drawing.Pen(color, width);
		}

		public void DestroyPen(ref object pen)
		{
			System.Drawing.Pen graphicsPen = pen as System.Drawing.Pen;
			// Anything other than a Pen, null included, is skipped without error, and the
			// reference is cleared either way.
			if (graphicsPen != null)
				graphicsPen.Dispose();
			pen = null;
		}

		public void CreateSolidBrush(System.Drawing.Color color, out object brush)
		{
			brush = new System.Drawing.SolidBrush(color);
		}

		public void DestroyBrush(ref object brush)
		{
			System.Drawing.Brush graphicsBrush = brush as System.Drawing.Brush;
			if (graphicsBrush != null)
				graphicsBrush.Dispose();
			brush = null;
		}

		public void DrawLine(System.Drawing.Point p1, System.Drawing.Point p2, object pen)
		{
			this.g.DrawLine(pen as System.Drawing.Pen, p1, p2);
		}

		public void FillEllipse(object brush, int x, int y, int width, int height)
		{
			this.g.FillEllipse(brush as System.Drawing.Brush, x, y, width, height);
		}

		public void DrawEllipse(object pen, int x, int y, int width, int height)
		{
			this.g.DrawEllipse(pen as System.Drawing.Pen, x, y, width, height);
		}

		public void DrawRectangle(object pen, int x, int y, int width, int height)
		{
			this.g.DrawRectangle(pen as System.Drawing.Pen, x, y, width, height);
		}

		public void FillRectangle(object brush, int x, int y, int width, int height)
		{
			this.g.FillRectangle(brush as System.Drawing.Brush, x, y, width, height);
		}

		public void DrawPolygon(object pen, System.Drawing.Point[] points, int pointsCount)
		{
			System.Array.Resize(ref points, pointsCount);
			this.g.DrawPolygon(pen as System.Drawing.Pen, points);
		}

		public void FillPolygon(object brush, System.Drawing.Point[] points, int pointsCount)
		{
			System.Array.Resize(ref points, pointsCount);
			// Without an explicit mode, Graphics.FillPolygon fills with Alternate.
			this.g.FillPolygon(brush as System.Drawing.Brush, points);
		}

		public void CreateFont(string familyName, float emSize, System.Drawing.GraphicsUnit unit, out object font)
		{
			font = new System.Drawing.Font(familyName, emSize, unit);
		}

		public void DestroyFont(ref object font)
		{
			System.Drawing.Font f = font as System.Drawing.Font;
			if (f != null)
				f.Dispose();
			font = null;
		}

		public void DrawString(string s, object font, object brush, System.Drawing.PointF p)
		{
			// The current mode is saved and restored so that text blends with SourceOver while
			// every other call keeps SourceCopy.
			System.Drawing.Drawing2D.CompositingMode prevCompMode = this.g.CompositingMode;
			this.g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
			this.g.DrawString(s, font as System.Drawing.Font, brush as System.Drawing.Brush, p);
			this.g.CompositingMode = prevCompMode;
		}

        #region IDisposable members
        public void Dispose()
        {
			this.Dispose(true);
			GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Only the explicit Dispose path releases the Graphics.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.g != null)
                this.g.Dispose();
        }
        #endregion
    }
}
