/*
 * Holds the pixel region, scale, viewport and image objects of one bitmap tile, with no logic, so
 * nothing keeps these values consistent.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyriTix;

namespace Zenlelio.Micro.ViewModels
{
	public class BitmapTile
	{
		public Int32Rect      BitmapRect { get; set; }
		public double         PreScale   { get; set; }
		public Rect           Viewport   { get; set; }
		public WriteableBitmap        Bitmap     { get; set; }
        public SubsetBounds           Bounds    { get; set; }
		public ImageDrawing           Drawing    { get; set; }
	}
}
