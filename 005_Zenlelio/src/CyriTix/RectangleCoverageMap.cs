namespace CyriTix
{
using System;
using System.Windows;
using Zenlelio.Micro.Utilities;

/// <summary>
/// A very primitive implementation of a binary coverage map.
/// </summary>
public class RectangleCoverageMap
{
   private Int32Rect rect;

   private bool[] flags;

   private double scale = 1.0;

   /// <summary>
   /// Initializes a new instance of the <see cref="RectangleCoverageMap"/> class.
   /// </summary>
   /// <param name="rect">The rectangle with the bounds.</param>
   /// <param name="scale">The scale value to calc a smaller map.</param>
   public RectangleCoverageMap(Int32Rect rect, double scale)
   {
      // The map is capped at 256 cells on its longer side; for a 1024 x 512 rect scaleX is 0.25
      // and scaleY 0.5, so autoScale is 0.25.
      var scaleX = 256.0 / rect.Width;
      var scaleY = 256.0 / rect.Height;
      var autoScale = Math.Min(scaleX, scaleY);

      // The smaller of the auto scale and the requested scale wins, and the result never exceeds
      // 1, so the map is never larger than the source.
      scale = Math.Min(autoScale, scale);
      scale = Math.Min(1.0, scale);
      this.rect = new Int32Rect((int)(rect.X * scale), (int)(rect.Y * scale), (int)(rect.Width * scale), (int)(rect.Height * scale));
      this.scale = scale;
      // One flag per scaled cell, stored row by row; at 0.25 a 1024 x 512 rect gives 256 x 128 =
      // 32768 flags.
      this.flags = new bool[this.rect.Width * this.rect.Height];
   }

   /// <summary>
   /// Initializes a new instance of the <see cref="RectangleCoverageMap"/> class.
   /// </summary>
   /// <param name="bounds">The bounds.</param>
   /// <param name="scale">The scale value to calc a smaller map.</param>
   public RectangleCoverageMap(SubsetBounds bounds, double scale)
      : this(new Int32Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY), scale)
   {
   }

   /// <summary>
   /// Adds a new boundary to the coverage map.
   /// </summary>
   /// <param name="bounds">The bounds.</param>
   public void Add(SubsetBounds bounds)
   {
      this.Add(new Int32Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY));
   }

   /// <summary>
   /// Adds a specified <see cref="Int32Rect"/> to the map.
   /// </summary>
   /// <param name="itemRect">The item rectangle covering x, y, width and height.</param>
   public void Add(Int32Rect itemRect)
   {
      // convert item rect to logical pixels
      itemRect = new Int32Rect(
         (int)((itemRect.X * this.scale) + 0.5),
         (int)((itemRect.Y * this.scale) + 0.5),
         (int)((itemRect.Width * this.scale) + 0.5),
         (int)((itemRect.Height * this.scale) + 0.5));

      // intersect with bounds rect of the map - we can not cover beyond this rect
      itemRect = itemRect.Intersect(this.rect, true);

      // calc and convert to image space relative to the logical rect
      var startX = itemRect.X - this.rect.X;
      // Add rounds X, Y, width and height to the nearest cell, while IsCovered
      // truncates all four, so an added area can mark slightly more than a check of the same area
      // looks at.
      var startY = itemRect.Y - this.rect.Y;
      var sizeX = itemRect.Width;
      var sizeY = itemRect.Height;

      // An empty intersection gives zero width or height, so nothing is marked.
      for (int y = 0, iy = startY; y < sizeY; y++, iy++)
      {
         int offset = (iy * this.rect.Width) + startX;
         for (int x = 0; x < sizeX; x++)
         {
            this.flags[offset++] = true;
         }
      }
   }

   /// <summary>
   /// Checks the map if the addition of the bounds are already covered.
   /// </summary>
   /// <param name="bounds">The bounds.</param>
   /// <returns>Return <c>true</c> if coverage area is already covered by other areas.</returns>
   public bool IsCovered(SubsetBounds bounds)
   {
      return this.IsCovered(new Int32Rect(
         bounds.StartX,
         bounds.StartY,
         bounds.SizeX,
         bounds.SizeY));
   }

   /// <summary>
   /// Check the map if the addition of a specific <see cref="Int32Rect"/> are already covered.
   /// </summary>
   /// <param name="itemRect">The item rectangle covering x, y, width and height.</param>
   /// <returns>Return <c>true</c> if coverage area is already covered by other areas.</returns>
   public bool IsCovered(Int32Rect itemRect)
   {
      // convert item rect to logical pixels
      itemRect = new Int32Rect(
         (int)(itemRect.X * this.scale),
         (int)(itemRect.Y * this.scale),
         (int)(itemRect.Width * this.scale),
         (int)(itemRect.Height * this.scale));

      // intersect with bounds rect of the map - we can not cover beyond this rect
      itemRect = itemRect.Intersect(this.rect, true);

      // calc and convert to image space relative to the logical rect
      var startX = itemRect.X - this.rect.X;
      // IsCovered truncates all four values, so a small area can shrink to zero cells.
      var startY = itemRect.Y - this.rect.Y;
      var sizeX = itemRect.Width;
      var sizeY = itemRect.Height;

      // An area with no cells inside the map skips the loop and counts as covered.
      for (int y = 0, iy = startY; y < sizeY; y++, iy++)
      {
         int offset = (iy * this.rect.Width) + startX;
         for (int x = 0; x < sizeX; x++)
         {
            if (!this.flags[offset++])
            {
               return false;
            }
         }
      }

      return true;
   }
}
}
