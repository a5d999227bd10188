/*
 * Settings and execution of click-driven local threshold segmentation. SemiSegment takes the gray
 * level at the clicked pixel, traces the connected region at that level, and moves the level one
 * step at a time until the region's size jumps by more than the slope setting allows; the last
 * level before the jump gives the new region. The region is tagged with the selected region class,
 * replaces every region of that class it overlaps, and is added to that class's collection.
 * Polarity decides whether the region is brighter or darker than its surroundings, and the XML
 * methods keep unknown elements for the next save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	/// <summary>
	/// Parameter class for 'Method 1'
	/// </summary>
	[AnalysisInteractiveParameter("Method1", typeof(AnalysisInteractiveParameterMethod1))]
	public class AnalysisInteractiveParameterMethod1 : AnalysisInteractiveParameterBase
	{
		private IXStorage storage = new XStorage("tmp");

		// segmentation
        private double semiSegmentationSlopeValue = 0.0;
        private bool segmentationBrightOnDark = false;
        private bool segmentationDarkOnBright = false;

		// ctor
		public AnalysisInteractiveParameterMethod1()
			: this(string.Empty)
		{
		}

		public AnalysisInteractiveParameterMethod1(string key)
            : base(key, "Method1")
		{
			// Bright-on-dark is the default polarity; LoadFromXmlCore restores the same default
			// when the element is absent.
			this.segmentationBrightOnDark = true;
		}

		// properties

		public double SemiSegmentationSlopeValue
		{
			set
			{
				this.semiSegmentationSlopeValue = value;
				Touch();
				OnPropertyChanged("SemiSegmentationSlopeValue");
			}
			get
			{
				return this.semiSegmentationSlopeValue;
			}
		}

		public double SemiSegmentationSlopeMinimum
		{
			get { return 0.0; }
		}

        public double SemiSegmentationSlopeMaximum
        {
            get { return 100.0; }
        }

		public bool SegmentationBrightOnDark
		{
			set
			{
				this.segmentationBrightOnDark = value;

				// Setting one polarity true clears the other; setting it false leaves both false,
				// in which case SemiSegment traces nothing and keeps the 5 by 5 starting
				// rectangle.
				if( this.segmentationBrightOnDark )
				{
					this.segmentationDarkOnBright = false;
					OnPropertyChanged("SegmentationDarkOnBright");
				}

				OnPropertyChanged("SegmentationBrightOnDark");
			}
			get { return this.segmentationBrightOnDark; }
		}

		public bool SegmentationDarkOnBright
		{
			set
			{
				this.segmentationDarkOnBright = value;

				if( this.segmentationDarkOnBright )
				{
					this.segmentationBrightOnDark = false;
					OnPropertyChanged("SegmentationBrightOnDark");
				}

				OnPropertyChanged("SegmentationDarkOnBright");
			}
			get
			{
				return this.segmentationDarkOnBright;
			}
		}

		// operators

        public override void SemiSegment(Analyzer2dData analyzerData, Analyzer2dParameter ap, int x, int y)
        {
			if( analyzerData == null )
				return;

			ImageAnalysisSetting imageAnalysisSetting = analyzerData.ImageAnalysisSetting;
			if( imageAnalysisSetting == null )
				return;

            // 選択してある領域クレスを取得する
			RegionClass selectedClass = imageAnalysisSetting.SelectedRegionClass;
			if( selectedClass == null )
				return;

			var rcName = selectedClass.Name;
			var rcId = selectedClass.ID;

            // 領域コレクションにない領域クレスの場合は、領域を作成しない。
			if( !ap.RegionsCollection.Contains(rcName) )
				return;

			var regions = ap.RegionsCollection[rcName];

			// ROIも考慮する
			var xOffset = analyzerData.Roi.Rectangle.X;
			var yOffset = analyzerData.Roi.Rectangle.Y;

            // 作成すると、隠れてしまう領域を操作する
			var oldRegion = regions.ItemAtXY(x, y);
			Region2d oldRegionClone = null;
            if (oldRegion != null)
            {
                oldRegionClone = oldRegion.Clone();
                oldRegionClone.Translate(-xOffset, -yOffset);
            }

			x -= xOffset;
			y -= yOffset;

            // 領域を作る
			var newRegion = new Region2d();
			newRegion.SetRectangle(0, 0, 5, 5);

			if( analyzerData.Images.Count < 1 )
				return;

            // 閾値操作用にGrayImageを取得する
			var grayImage = analyzerData.Images["InteractiveGray"];
			if( grayImage == null )
				return;

            // 選択位置の濃淡を取りだす
			var level = grayImage.GetPixel(x, y);

            // Local法に適応する画像の場合の設定
			var stepSize = 1;
			// limitValue caps how many levels are tried per search; pixel types not listed keep
			// the 256 default.
			var limitValue = 256;
			switch(grayImage.PixelType)
			{
				case PixelType.Gray8:
					stepSize = 1;
					limitValue = 256;
					break;

				case PixelType.Gray16:
					stepSize = 1;
					limitValue = 2048;
					break;

				case PixelType.Gray32Float:
					stepSize = 1;
					limitValue = 256;
					break;
			}

			// The slope becomes a growth factor on the square root of the area: a slope of 45
			// gives 1.5, so a step that takes the root from 10 to more than 15 (area 100 to above
			// 225) counts as a jump. A slope of 0 gives 0, so any non-empty second trace stops at
			// the clicked level.
			var param = this.SemiSegmentationSlopeValue/30.0;
			var prevArea = 0.0;

			if( this.SegmentationBrightOnDark )
			{
				for( var i = 0; i < limitValue; i++ )
				{
					TraceRegions2d.Trace(newRegion, grayImage, x, y, level, TraceRegions2d.GeomTraceLocalMode.GreaterEqualThreshold);
					var area = Math.Sqrt(newRegion.Area);
					// The first pass only records a size. On a jump the region is traced again at
					// level + stepSize, the previous level, since level was already lowered; with
					// no jump within limitValue steps the last trace is kept.
					if( i > 0 )
						if( area > param*prevArea )
						{
							TraceRegions2d.Trace(newRegion, grayImage, x, y, level+stepSize, TraceRegions2d.GeomTraceLocalMode.GreaterEqualThreshold);
							break;
						}

					prevArea = area;
					level -= stepSize;
				}
			}
			else if( this.SegmentationDarkOnBright )
			{
				// Mirror of the bright case: pixels at or below the level, the level raised each
				// step, and the previous level, level - stepSize, restored on a jump.
				for( var i = 0; i < limitValue; i++ )
				{
					TraceRegions2d.Trace(newRegion, grayImage, x, y, level, TraceRegions2d.GeomTraceLocalMode.LowerEqualThreshold);
					var area = Math.Sqrt(newRegion.Area);
					if( i > 0 )
						if( area > param*prevArea )
						{
							TraceRegions2d.Trace(newRegion, grayImage, x, y, level-stepSize, TraceRegions2d.GeomTraceLocalMode.LowerEqualThreshold);
							break;
						}
					
					prevArea = area;
					level += stepSize;
				}
            }

            // 選択した領域クレスのIDを格納しておく
			newRegion.Class = rcId;

			newRegion.Translate(xOffset, yOffset);

            // 作成した領域に重なる領域を削除する。
            var removeRegione = new Regions2d(string.Empty, 0);
            // Overlapping regions are collected into a separate list first and then removed, so
            // the class's collection is not changed while it is being searched.
            regions.ItemsAtRegion(newRegion, removeRegione);

            for(var i = 0; i < removeRegione.Count; i++)
            {
                regions.Remove(removeRegione[i]);
            }

            // 領域を追加する
			regions.Add(newRegion);
		}

		public void Copy(AnalysisInteractiveParameterMethod1 src)
		{
            base.Copy(src);

			this.semiSegmentationSlopeValue = src.SemiSegmentationSlopeValue;
			this.segmentationBrightOnDark = src.segmentationBrightOnDark;
			this.segmentationDarkOnBright = src.segmentationDarkOnBright;

			foreach(var item in src.storage.GetElements())
				storage.SetElement(item);
		}

		public override object Clone()
		{
			var dst = new AnalysisInteractiveParameterMethod1();
			dst.Copy(this);

			return dst;
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Defaults are reset first so values absent from the XML do not survive from an
			// earlier load.
			this.semiSegmentationSlopeValue = 0;

			this.segmentationBrightOnDark = true;
			this.segmentationDarkOnBright = false;

			foreach(var item in st.GetElements())
			{
				switch(item.Name)
				{
					case "Name":
					case "Source":
					case "MustExecute":
					case "IsInteractive":
						break;

					case "SemiSegmentationSlopeValue":
						this.semiSegmentationSlopeValue = st.GetElementValue( "SemiSegmentationSlopeValue", 0.0 );
						break;

					case "SegmentationBrightOnDark":
						this.segmentationBrightOnDark = st.GetElementValue("SegmentationBrightOnDark", false);
						break;

					case "SegmentationDarkOnBright":
						this.segmentationDarkOnBright = st.GetElementValue("SegmentationDarkOnBright", false);
						break;

					default:
						// Elements not handled here go to the private storage and are written back
						// by SaveToXmlCore, so unknown entries survive a load and save.
						storage.SetElement(item);
						break;
				}
			}
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetElementValue("SemiSegmentationSlopeValue", semiSegmentationSlopeValue);
			st.SetElementValue("SegmentationBrightOnDark", segmentationBrightOnDark);
			st.SetElementValue("SegmentationDarkOnBright", segmentationDarkOnBright);

			foreach(var item in storage.GetElements())
			{
				st.SetElement(item);
			}
		}
	}
}
