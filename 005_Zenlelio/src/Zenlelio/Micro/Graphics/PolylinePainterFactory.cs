/*
 * Creates a polyline painter over a raw pixel buffer given by its size, stride, pixel format and a
 * pointer to the first row. The fast type receives the buffer directly, while the standard type
 * wraps it in a GDI+ Bitmap and Graphics.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Graphics
{
  static class PolylinePainterFactory
  {
    public enum PainterType
    {
      StandardGDIPlus = 0, FASTGDIPlus = 1
    }

    public static IPolylinePainter CreatePainter(PainterType type, int width, int height, int stride, System.Drawing.Imaging.PixelFormat format, IntPtr scan0)
    {
      switch (type)
      {
        case PainterType.FASTGDIPlus:
          return new GraphicsExFastGDIPlus(width, height, stride, format, scan0);
        case PainterType.StandardGDIPlus:
          // This Bitmap constructor uses the caller's memory, so the buffer must stay valid while
          // the painter draws.
          Bitmap pxBitmap = new Bitmap(width, height, stride, format, scan0);
          System.Drawing.Graphics gduiplus = System.Drawing.Graphics.FromImage(pxBitmap);
          return new PolylinePainterStandard(gduiplus);
      }
      // This is reached only for a value outside the two named types, such as a cast integer.
      return null;
    }
  }
}
