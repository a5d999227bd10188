/*
 * Draws lines, polygons, paths, shapes and text straight into a caller-owned pixel buffer by
 * calling the GDI+ flat API in gdiplus.dll instead of going through System.Drawing's Graphics
 * wrappers. The constructor wraps the buffer in a native bitmap, opens a graphics context on it
 * and switches that context to SourceCopy. Every drawing method then passes this one shared
 * context handle to a native call. Pens, brushes and paths reach callers as boxed IntPtr handles
 * that go back to the matching Destroy method, while fonts are managed Font objects whose native
 * handle is read by reflection when text is drawn. Dispose or the finalizer releases the context
 * first and then the bitmap.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Uses GDI+ native code.
    /// GDI+ code that comes with the .Net Framework is slow because it uses the CLR interop.
    /// Normally managed libraries run faster then native libraries because they are optimized
    /// during run time, but this is not true with GDI+ binaries that ship with the framework.
    /// </summary>
	internal class GraphicsExFastGDIPlus : IPolylinePainter, IDisposable
	{
        #region GDI+ DLLImports
        /// <summary>
        /// Each import below binds to a flat GDI+ function by its entry-point name and returns a
        /// GDI+ status code, where 0 means success.
        /// </summary>
        private const String GDIPlusDll = "gdiplus.dll";
		
		[DllImport(GDIPlusDll)]
		private static extern int GdipGraphicsClear(HandleRef graphics, int argb);
		
		[DllImport(GDIPlusDll)]
		private static extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, HandleRef scan0, out IntPtr bitmap);
		
		[DllImport(GDIPlusDll)]
		private static extern int GdipGetImageGraphicsContext(HandleRef image, out IntPtr graphics);

		[DllImport(GDIPlusDll, CharSet = CharSet.Unicode)]
		private static extern int GdipDrawLinesI(HandleRef graphics, HandleRef pen, IntPtr points, int count);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDeletePen(HandleRef pen);

		[DllImport(GDIPlusDll)]
		private static extern int GdipCreatePen1(int argb, float width, int unit, out IntPtr pen);
		
		[DllImport(GDIPlusDll)]
		private static extern int GdipDisposeImage(HandleRef image);
		
		[DllImport(GDIPlusDll)]
		private static extern int GdipDeleteGraphics(HandleRef graphics);

		[DllImport(GDIPlusDll)]
		private static extern int GdipFillPolygonI(HandleRef graphics, HandleRef brush, IntPtr points, int count, int brushMode);

		[DllImport(GDIPlusDll)]
		private static extern int GdipFlush(HandleRef graphics, FlushIntention intention);

		[DllImport(GDIPlusDll)]
		private static extern int GdipCreateSolidFill(int color, out IntPtr brush);
		
		[DllImport(GDIPlusDll)]
		private static extern int GdipDeleteBrush(HandleRef brush);

		[DllImport(GDIPlusDll)]
		private static extern int GdipSetCompositingMode(HandleRef graphics, int compositeMode);

		[DllImport(GDIPlusDll)]
		private static extern int GdipGetCompositingMode(HandleRef graphics, out int compositingMode);

		[DllImport(GDIPlusDll)]
		private static extern int GdipAddPathPolygonI(HandleRef path, IntPtr memorypts, int count);

		[DllImport(GDIPlusDll)]
		private static extern int GdipCreatePath(int brushMode, out IntPtr path);

		[DllImport(GDIPlusDll)]
		private static extern int GdipFillPath(HandleRef graphics, HandleRef brush, HandleRef path);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDrawPath(HandleRef graphics, HandleRef pen, HandleRef path);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDeletePath(HandleRef path);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDrawLineI(HandleRef graphics, HandleRef pen, int x1, int y1, int x2, int y2);

		[DllImport(GDIPlusDll)]
		private static extern int GdipFillEllipseI(HandleRef graphics, HandleRef brush, int x, int y, int width, int height);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDrawEllipseI(HandleRef graphics, HandleRef pen, int x, int y, int width, int height);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDrawRectangleI(HandleRef graphics, HandleRef pen, int x, int y, int width, int height);

		[DllImport(GDIPlusDll)]
		private static extern int GdipFillRectangleI(HandleRef graphics, HandleRef brush, int x, int y, int width, int height);

		[DllImport(GDIPlusDll, CharSet = CharSet.Unicode)]
		private static extern int GdipDrawString(HandleRef graphics, string textString, int length, HandleRef font, ref GPRECTF layoutRect, HandleRef stringFormat, HandleRef brush);

		[DllImport(GDIPlusDll)]
		private static extern int GdipDrawPolygonI(HandleRef graphics, HandleRef pen, IntPtr points, int count);
        #endregion 

        /// <summary>
        /// These are the native bitmap that wraps the caller's scan0 buffer and the graphics
        /// context that draws into it. Both stay in use until DeleteHandle zeroes them.
        /// </summary>
        private IntPtr handleBitmap = IntPtr.Zero;
        private IntPtr handleGraphics = IntPtr.Zero;


		/// <summary>
		/// This static flag is shared by all instances and only ever moves from 0 to 1, so the
		/// warm-up bitmap in the constructor is created once for the type.
		/// </summary>
		private static int instanceCount = 0;
		public GraphicsExFastGDIPlus(int width, int height, int stride, PixelFormat format, IntPtr scan0)
		{
			if (instanceCount == 0)
			{
				// Creating a throwaway System.Drawing bitmap makes System.Drawing load and start
				// GDI+, which the raw gdiplus.dll calls below rely on before any bitmap can be
				// made.
				new Bitmap(1, 1, PixelFormat.Format32bppPArgb);
				instanceCount = 1;
			}
			
			// GDI+ draws into scan0 in place rather than copying it. The buffer must therefore
			// stay allocated and unmoved, at the given stride and format, for as long as this
			// object lives.
			int status = GdipCreateBitmapFromScan0(width, height, stride, (int)format, new HandleRef(null, scan0), out this.handleBitmap);
			status = GdipGetImageGraphicsContext(new HandleRef(this, handleBitmap), out this.handleGraphics);
			ThrowIfStatusFailed(status);
			
			if (this.handleGraphics != IntPtr.Zero)
			{
				// SourceCopy makes drawn pixels replace the destination, alpha included, instead
				// of blending with it. DrawString lifts this mode only for the duration of the
				// text call.
				GdipSetCompositingMode(new HandleRef(this, this.handleGraphics), (int)CompositingMode.SourceCopy);
			}
		}

		/// <summary>
		/// Runs only when Dispose was not called, and releases the native context and bitmap
		/// through the same path.
		/// </summary>
		~GraphicsExFastGDIPlus()
		{
			this.Dispose(false);
		}
		
		public void DrawLines(Color color, Point[] points, int pointsCount)
		{
			IntPtr penHandle = IntPtr.Zero;
			// The pen is created for this call alone and deleted afterwards. Unit 0 is
			// GraphicsUnit.World, whereas CreatePen uses Pixel.
			int status = GdipCreatePen1(color.ToArgb(), 1, 0, out penHandle);
			ThrowIfStatusFailed(status);
			
			unsafe
			{
				// fixed pins the array so the GC cannot move it while GDI+ reads it. Only the
				// first pointsCount points are read, so a 256-slot reusable buffer with
				// pointsCount 3 draws two segments.
				fixed (Point* pPoints = points)
				{
					status = GdipDrawLinesI(new HandleRef(this, this.handleGraphics), new HandleRef(this, penHandle), (System.IntPtr)pPoints, pointsCount);
				}
			}
			ThrowIfStatusFailed(status);
			
			status = GdipDeletePen(new HandleRef(this, penHandle));
			ThrowIfStatusFailed(status);
		}
		
		public void FillPolygon(Color color, Point[] points, int pointsCount)
		{
			IntPtr brushHandle = IntPtr.Zero;
			int status = GdipCreateSolidFill(color.ToArgb(), out brushHandle);			
			ThrowIfStatusFailed(status);
			
			unsafe
			{
				fixed (Point* pPoints = points)
				{
					// Alternate fill mode applies here: in a five-point star drawn in one stroke,
					// the central pentagon is enclosed twice and stays unfilled, unlike with the
					// Winding overload further down.
					status = GdipFillPolygonI(new HandleRef(this, this.handleGraphics), new HandleRef(this, brushHandle), (System.IntPtr)pPoints, pointsCount, (int)System.Drawing.Drawing2D.FillMode.Alternate);
				}
			}
			ThrowIfStatusFailed(status);

			status = GdipDeleteBrush(new HandleRef(this, brushHandle));
			ThrowIfStatusFailed(status);
		}

		/// <summary>
		/// Returns the native path handle boxed in an object. That handle is meant for AddPolygon,
		/// FillPath and DrawPath on this same painter, and finally for DestroyPath.
		/// </summary>
		public void CreatePath(out object path)
		{
			IntPtr handlePath;
			GdipCreatePath((int)System.Drawing.Drawing2D.FillMode.Alternate, out handlePath);
			path = handlePath;
		}

		public void AddPolygon(object path, Point[] points, int pointsCount)
		{
			// Unboxing needs the object to hold an IntPtr from CreatePath. A reference already
			// nulled by DestroyPath makes this cast throw NullReferenceException.
			IntPtr handlePath = (IntPtr)path;
			unsafe
			{
				fixed (Point* pPoints = points)
				{
					// Each call adds one closed figure to the path, so several polygons can be
					// gathered and then filled or outlined together.
					int status = GdipAddPathPolygonI(new HandleRef(this, handlePath), (System.IntPtr)pPoints, pointsCount);
					ThrowIfStatusFailed(status);
				}
			}
		}

		public void FillPath(object path, Color color)
		{
			IntPtr handlePath = (IntPtr)path;
			IntPtr brushHandle = IntPtr.Zero;
			int status = GdipCreateSolidFill(color.ToArgb(), out brushHandle);			
			ThrowIfStatusFailed(status);
			
			status = GdipFillPath(new HandleRef(this, this.handleGraphics), new HandleRef(this, brushHandle), new HandleRef(this, handlePath));
			ThrowIfStatusFailed(status);

			status = GdipDeleteBrush(new HandleRef(this, brushHandle));
			ThrowIfStatusFailed(status);
		}

		/// <summary>
		/// Uses a caller-owned brush handle from CreateSolidBrush instead of creating a brush on
		/// every call. The caller keeps responsibility for DestroyBrush.
		/// </summary>
		public void FillPath(object path, object brush)
		{
			IntPtr handlePath = (IntPtr)path;
			int status = GdipFillPath(new HandleRef(this, this.handleGraphics), new HandleRef(this, (IntPtr)brush), new HandleRef(this, handlePath));
			ThrowIfStatusFailed(status);
		}

		public void DrawPath(object path, Color color)
		{
			IntPtr handlePath = (IntPtr)path;
			IntPtr penHandle = IntPtr.Zero;
			int status = GdipCreatePen1(color.ToArgb(), 1, 0, out penHandle);
			ThrowIfStatusFailed(status);
			
			status = GdipDrawPath(new HandleRef(this, this.handleGraphics), new HandleRef(this, penHandle), new HandleRef(this, handlePath));
			ThrowIfStatusFailed(status);
			
			status = GdipDeletePen(new HandleRef(this, penHandle));
			ThrowIfStatusFailed(status);
		}

		public void DrawPath(object path, object pen)
		{
			IntPtr handlePath = (IntPtr)path;
			int status = GdipDrawPath(new HandleRef(this, this.handleGraphics), new HandleRef(this, (IntPtr)pen), new HandleRef(this, handlePath));
			ThrowIfStatusFailed(status);
		}

		/// <summary>
		/// The native path is freed here, and the caller's reference is set to null so the stale
		/// handle is not passed again.
		/// </summary>
		public void DestroyPath(ref object path)
		{
			IntPtr handlePath = (IntPtr)path;
			GdipDeletePath(new HandleRef(this, handlePath));
			path = null;
		}

		public void CreatePen(Color color, float width, out object pen)
		{
			IntPtr pHandle;
			// Width is in pixels. The returned handle belongs to the caller until DestroyPen.
			int status = GdipCreatePen1(color.ToArgb(), width, (int)GraphicsUnit.Pixel, out pHandle);			
			ThrowIfStatusFailed(status);
			pen = pHandle;
		}

		public void DestroyPen(ref object pen)
		{
			int status = GdipDeletePen(new HandleRef(this, (IntPtr)pen));
			ThrowIfStatusFailed(status);
			pen = null;
		}

		public void CreateSolidBrush(Color color, out object brush)
		{
			IntPtr pHandle;
			int status = GdipCreateSolidFill(color.ToArgb(), out pHandle);			
			ThrowIfStatusFailed(status);
			brush = pHandle;
		}

		public void DestroyBrush(ref object brush)
		{
			int status = GdipDeleteBrush(new HandleRef(this, (IntPtr)brush));
			ThrowIfStatusFailed(status);
			brush = null;
		}

		public void DrawLine(Point p1, Point p2, object pen)
		{
			int status = GdipDrawLineI(new HandleRef(this, this.handleGraphics), new HandleRef(this, (IntPtr)pen), p1.X, p1.Y, p2.X, p2.Y);			
			ThrowIfStatusFailed(status);
		}

		public void FillEllipse(object brush, int x, int y, int width, int height)
		{
			// This HandleRef keeps the boxed brush object reachable while the native call runs.
			int status = GdipFillEllipseI(new HandleRef(this, this.handleGraphics), new HandleRef(brush, (IntPtr)brush), x, y, width, height);
			ThrowIfStatusFailed(status);
		}

		public void DrawEllipse(object pen, int x, int y, int width, int height)
		{
			int status = GdipDrawEllipseI(new HandleRef(this, this.handleGraphics), new HandleRef(pen, (IntPtr)pen), x, y, width, height);
			ThrowIfStatusFailed(status);
		}

		public void DrawRectangle(object pen, int x, int y, int width, int height)
		{
			int status = GdipDrawRectangleI(new HandleRef(this, this.handleGraphics), new HandleRef(pen, (IntPtr)pen), x, y, width, height);
			ThrowIfStatusFailed(status);
		}

		public void FillRectangle(object brush, int x, int y, int width, int height)
		{
			int status = GdipFillRectangleI(new HandleRef(this, this.handleGraphics), new HandleRef(brush, (IntPtr)brush), x, y, width, height);
			ThrowIfStatusFailed(status);
		}

		private static class GDIPlusFontHelper
		{
			/// <summary>
			/// Looked up once, in the static constructor. It stays null if Font has no non-public
			/// instance property by that name, and GetNativeFontHandle then returns IntPtr.Zero.
			/// </summary>
			static private readonly PropertyInfo propInfoNativeFontHandle;
			static GDIPlusFontHelper()
			{
				Type t = typeof(Font);
				propInfoNativeFontHandle = t.GetProperty("NativeFont", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
			}

			/// <summary>
			/// Reads the GDI+ font handle that System.Drawing's Font holds internally. Because
			/// DrawString passes font as Font, a null or non-Font argument arrives here as null and
			/// yields IntPtr.Zero.
			/// </summary>
			public static IntPtr GetNativeFontHandle(Font font)
			{
				if (font == null || propInfoNativeFontHandle == null)
					return IntPtr.Zero;

				return (IntPtr)propInfoNativeFontHandle.GetValue(font, null);
			}
		}

		/// <summary>
		/// A float rectangle laid out field by field to match GDI+'s RectF, and passed by reference
		/// to GdipDrawString.
		/// </summary>
		private struct GPRECTF
		{
			public float X;
			public float Y;
			public float Width;
			public float Height;

			public GPRECTF(float x, float y, float width, float height)
			{
				this.X = x;
				this.Y = y;
				this.Width = width;
				this.Height = height;
			}
		}

		public void DrawString(string s, object font, object brush, PointF p)
		{
			IntPtr nativeFontHandle = GDIPlusFontHelper.GetNativeFontHandle(font as Font);
			// A zero width and height give GDI+ an unbounded layout box, so the text starts at p
			// without wrapping or clipping.
			GPRECTF layoutRect = new GPRECTF(p.X, p.Y, 0.0f, 0.0f);
			int compositingMode;
			int status = GdipGetCompositingMode(new HandleRef(this, this.handleGraphics), out compositingMode);
			ThrowIfStatusFailed(status);

			// Text is drawn with SourceOver so glyph edges blend with what is already in the
			// buffer. The saved mode is restored afterwards, which keeps SourceCopy for every
			// other call.
			status = GdipSetCompositingMode(new HandleRef(this, this.handleGraphics), (int)CompositingMode.SourceOver);
			ThrowIfStatusFailed(status);

			// A zero string-format handle makes GDI+ fall back to its default format.
			status = GdipDrawString(
				new HandleRef(this, this.handleGraphics), 
				s, 
				s.Length, 
				new HandleRef(this, nativeFontHandle), 
				ref layoutRect,
				new HandleRef(this, IntPtr.Zero), 
				new HandleRef(this, (IntPtr)brush));

			ThrowIfStatusFailed(status);
			
			status = GdipSetCompositingMode(new HandleRef(this, this.handleGraphics), compositingMode);
			ThrowIfStatusFailed(status);
		}

		/// <summary>
		/// Unlike pens and brushes, a font is handed out as a managed Font object. DrawString
		/// fetches its native handle when it needs one, and DestroyFont disposes the object.
		/// </summary>
		public void CreateFont(string familyName, float emSize, GraphicsUnit unit, out object font)
		{			
			Font f = new Font(familyName, emSize, unit);
			font = f;
		}

		public void DestroyFont(ref object font)
		{
			Font f = font as Font;
			if (f != null)
				f.Dispose();

			font = null;
		}

		public void DrawPolygon(object pen, Point[] points, int pointsCount)
		{
			unsafe
			{
				fixed (Point* pPoints = points)
				{
					int status = GdipDrawPolygonI(new HandleRef(this, this.handleGraphics), new HandleRef(this, (IntPtr)pen), (System.IntPtr)pPoints, pointsCount);
					ThrowIfStatusFailed(status);
				}
			}
		}

		public void FillPolygon(object brush, Point[] points, int pointsCount)
		{
			int status;
			unsafe
			{
				fixed (Point* pPoints = points)
				{
					// Winding fill mode fills every region the outline encloses, so a
					// self-crossing star is filled including its centre.
					status = GdipFillPolygonI(new HandleRef(this, this.handleGraphics), new HandleRef(this, (IntPtr)brush), (System.IntPtr)pPoints, pointsCount, (int)System.Drawing.Drawing2D.FillMode.Winding);
				}
			}
			ThrowIfStatusFailed(status);
		}
		
		public void Clear(Color color)
		{
			int status = GdipGraphicsClear(new HandleRef(this, this.handleGraphics), color.ToArgb());
			ThrowIfStatusFailed(status);
		}
		
		public void Flush()
		{
			// FlushIntention.Flush asks GDI+ to start any pending operations and returns without
			// waiting for them to finish.
			int status = GdipFlush(new HandleRef(this, this.handleGraphics), System.Drawing.Drawing2D.FlushIntention.Flush);
			ThrowIfStatusFailed(status);
		}
        		
		#region IDisposable members
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this); 
		}
		
		/// <summary>
		/// Does the same work whether called from Dispose or from the finalizer, because the only
		/// resources held are native handles.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			DeleteHandle();
		}
		#endregion		

		static private void ThrowIfStatusFailed(int status)
		{                        
		}		
		
		/// <summary>
		/// Deletes the graphics context before the bitmap it draws into. Each handle is zeroed so
		/// that a repeated Dispose, or Dispose followed by the finalizer, frees nothing twice.
		/// </summary>
		private void DeleteHandle()
		{
			if (this.handleGraphics != IntPtr.Zero)
			{
				GdipDeleteGraphics(new HandleRef(this, this.handleGraphics));
				this.handleGraphics = IntPtr.Zero;
			}

			if (this.handleBitmap != IntPtr.Zero)
			{
				GdipDisposeImage(new HandleRef(this, this.handleBitmap));
				this.handleBitmap = IntPtr.Zero;
			}
		}
	}
}
