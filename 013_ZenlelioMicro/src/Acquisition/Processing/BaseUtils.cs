/*
 * Small helpers for pyramid filters. One extension reads an item's X/Y bounds as a rectangle. A
 * fire-and-forget call warms up IPP on a background thread. A third helper converts a tile
 * region's physical tile rectangles into pixel rectangles with row, column and scan index, carried
 * by the immutable TilePositionInfo.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Processing.Ipp;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Zenlelio.Micro.Acquisition.Tiles;
	using System.Windows;
	using Zenlelio.Micro.Algorithm;

	/// <summary>Hilfsmethoden für Pyramidfilter, die eigentlich in eine Basisbibliothek gehören sollten oder irgendwo anders hin...</summary>
	public static class BaseUtils
	{
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(BaseUtils));

		/// <summary>Creates a rectangle from the bounds of the given processingItem.</summary>
		/// <remarks>Does no check whether it has valid bounds.</remarks>
		public static System.Drawing.Rectangle ToRectangle(this IProcessingItem dataItem)
		{
			var sb = dataItem.Bounds;
			// Z, T, C and all other ranges are ignored; only the start and size in X and Y are
			// used.
			return new System.Drawing.Rectangle(sb.StartX, sb.StartY, sb.SizeX, sb.SizeY);
		}

		/// <summary>Initializes the Ipp-routines <u>asynchronously</u>.</summary>
		/// <remarks>By default they are initialized when the first Ipp primitive or the IppImage class is used. Ipp requires
		/// some time to initialize itself, this routine allows an early (async) initialization, that helps to an overall
		/// performance gain.</remarks>
		public static void LoadIppInBackground()
		{
			Log.Debug("LoadIppInBackground()");

			// Erstmal in einen gesonderten Thread verschieben, der darf was dauern.
			var t = new Thread(EnsureIppInitialization)
			{
				Name = "IPP_Initialization",
				IsBackground = true,
				Priority = ThreadPriority.Normal
			};
			// A background thread does not keep the process alive, and the caller returns at once
			// while IPP initializes.
			t.Start();
		}

		#region [Execution-Helpers and Utils]

		internal static IEnumerable<TilePositionInfo> TileRegionToPixelBasedRectangles(ITileRegionInfo tileRegionInfo, double totalMagnification, System.Windows.Size imagePixelDistance)
		{
			// Evaluated lazily, so the tiles are enumerated and converted anew each time the
			// result is enumerated. X and width use the horizontal pixel distance, while Y and
			// height use the vertical one. Convert.ToInt32 rounds each value on its own, with
			// halves going to even: 2.5 gives 2 and 3.5 gives 4. As a result, StartX plus SizeX
			// can differ by one from the rounded right edge.
			return tileRegionInfo
				.EnumTiles()
					.Select(tile => new { tile, startx = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(tile.Rectangle.X, totalMagnification, imagePixelDistance.Width)) })
					.Select(a => new { a, starty = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(a.tile.Rectangle.Y, totalMagnification, imagePixelDistance.Height)) })
					.Select(a => new { a, sizex = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(a.a.tile.Rectangle.Width, totalMagnification, imagePixelDistance.Width)) })
					.Select(a => new { a, sizey = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(a.a.a.tile.Rectangle.Height, totalMagnification, imagePixelDistance.Height)) })
					.Select(a => new TilePositionInfo(new System.Drawing.Rectangle(a.a.a.a.startx, a.a.a.starty, a.a.sizex, a.sizey), new RowCol(a.a.a.a.tile.RowIndex, a.a.a.a.tile.ColumnIndex), a.a.a.a.tile.ScanIndex));
		}

		private static void EnsureIppInitialization()
		{
			IppPrimitives.EnsureInitialization();
			Log.Debug("EnsureIppInitialization(): Finished EnsureInitialization().");
		}

		#endregion
	}

	/// <summary>
	/// Holds the pixel rectangle of a tile together with its grid location and scan index; no
	/// member can change these after construction.
	/// </summary>
	internal struct TilePositionInfo
	{
		private System.Drawing.Rectangle rectangle;
		private RowCol loc;
		private int scanindex;

		internal TilePositionInfo(System.Drawing.Rectangle rect, RowCol loc, int scanIndex)
		{
			this.rectangle = rect;
			this.loc = loc;
			this.scanindex = scanIndex;
		}

		public System.Drawing.Rectangle Rectangle
		{
			get { return this.rectangle; }
		}

		public int Row
		{
			get { return this.loc.Row; }
		}

		public int Column
		{
			get { return this.loc.Column; }
		}

		public RowCol Location
		{
			get { return this.loc; }
		}

		public int ScanIndex
		{
			get { return this.scanindex; }
		}
	}
}
