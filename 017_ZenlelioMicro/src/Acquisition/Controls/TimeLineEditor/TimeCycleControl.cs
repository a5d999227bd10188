/*
 * Draws the time-cycle strip: a filled background rectangle and, for each cycle location, short
 * vertical ticks spaced CycleDistance pixels apart between its OriginStart and OriginStop.
 * Locations are given in content pixels. On each render, SetDrawingRange clips them against the
 * scroll offset and the control's width and stores the result in ViewStart and ViewStop, which
 * CreateHorizontalCycleBars then walks. Setting ViewportOffset or adding a location invalidates
 * the visual, so OnRender runs this path again.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Collections.ObjectModel;
	
	public class TimeCycleControl : UserControl
	{
		#region Private Fields

		private Pen pen;
		/// <summary>
		/// Ticks are centred vertically: they span the bar height, with equal margins above and
		/// below inside the rectangle height.
		/// </summary>
		private double cycleBarStartYPosition = (TimelineEditorDataType.TimeCycleRectangleHeight - TimelineEditorDataType.TimeCycleBarHeight) / 2;
		private double cycleBarEndYPosition = (TimelineEditorDataType.TimeCycleRectangleHeight + TimelineEditorDataType.TimeCycleBarHeight) / 2;

		private double viewportOffset = 0;

		ObservableCollection<TimeCycleLocationX> cycleLocations = new ObservableCollection<TimeCycleLocationX>();	
		#endregion

		#region Constructors
		public TimeCycleControl()
		{
			this.pen = new Pen(TimelineEditorDataType.TimelineCycleLayer2Brush, TimelineEditorDataType.TimeCycleTicksThickness);
		}
		#endregion
		public double ViewportOffset
		{
			get { return viewportOffset; }
			set 
			{ 
				// Negative offsets are clamped to 0, so the left edge of the view never lies
				// before content position 0.
				if(value < 0)
				{
					value = 0;
				}
				viewportOffset = value; 

				this.InvalidateVisual();
			}
		}	
		
		public ObservableCollection<TimeCycleLocationX> CycleLocations
		{
			get { return cycleLocations; }
			set { cycleLocations = value; }
		}

		public void AddCycleLocations(TimeCycleLocationX cycleLocation)
		{
			CycleLocations.Add(cycleLocation);
			this.InvalidateVisual();
		}
		
		/// <summary>
		/// Maps each location from content coordinates to view coordinates, where 0 is the left
		/// edge at viewportOffset and viewportSize is the right edge. Cases are tested in order and
		/// the first match wins through continue; a location that matches none keeps its previous
		/// view values.
		/// </summary>
		public void SetDrawingRange(double viewportOffset, double viewportSize)
		{
			int numberOfCycleLocations = CycleLocations.Count;
		
			for(int i = 0; i < numberOfCycleLocations; i++)
			{
				// The range lies entirely outside the view: ViewStop -1 is below ViewStart 0, so
				// the drawing loop runs zero times.
				if(CycleLocations[i].OriginStop <= viewportOffset || CycleLocations[i].OriginStart >= viewportOffset + viewportSize)
				{
					CycleLocations[i].ViewStart = 0;
					CycleLocations[i].ViewStop = -1;
					continue;
				}
				// The range starts at or left of the view and ends inside it.
				if(CycleLocations[i].OriginStart <= viewportOffset && CycleLocations[i].OriginStop > viewportOffset && CycleLocations[i].OriginStop <= viewportOffset + viewportSize)
				{
					CycleLocations[i].ViewStart = 0;
					CycleLocations[i].ViewStop = (int)(CycleLocations[i].OriginStop - viewportOffset);
					// When the range starts left of the view, ViewStart moves to the first tick at
					// or after the left edge, so ticks stay on the OriginStart + k*CycleDistance
					// grid. Example: OriginStart 100, CycleDistance 30, offset 170 gives before
					// 70, times 2, and ViewStart 3*30+100-170 = 20, which is content position 190.
					if(CycleLocations[i].OriginStart < viewportOffset)
					{
						double before = viewportOffset - CycleLocations[i].OriginStart;						
						if(before % CycleLocations[i].CycleDistance == 0)
						{
							CycleLocations[i].ViewStart = 0;
						}
						else
						{
							int times = (int) (before / CycleLocations[i].CycleDistance);
							CycleLocations[i].ViewStart = (int)((times + 1)* CycleLocations[i].CycleDistance + CycleLocations[i].OriginStart - viewportOffset);
						}
					}
					continue;
				}
				// The range covers the whole view: the same phase correction as above applies, and
				// the stop is clipped to the view width.
				if(CycleLocations[i].OriginStart <= viewportOffset && CycleLocations[i].OriginStop > viewportOffset + viewportSize)
				{
					CycleLocations[i].ViewStart = 0;
					CycleLocations[i].ViewStop = (int)viewportSize;
					if(CycleLocations[i].OriginStart < viewportOffset)
					{
						double before = viewportOffset - CycleLocations[i].OriginStart;						
						if(before % CycleLocations[i].CycleDistance == 0)
						{
							CycleLocations[i].ViewStart = 0;
						}
						else
						{
							int times = (int) (before / CycleLocations[i].CycleDistance);
							CycleLocations[i].ViewStart = (int)((times+1) * CycleLocations[i].CycleDistance + CycleLocations[i].OriginStart - viewportOffset);
						}
					}
					continue;
				}
				// The range lies wholly inside the view, so both ends are only shifted by the
				// offset.
				if(CycleLocations[i].OriginStart > viewportOffset && CycleLocations[i].OriginStop > viewportOffset && CycleLocations[i].OriginStop <= viewportOffset + viewportSize)
				{
					CycleLocations[i].ViewStart = (int)(CycleLocations[i].OriginStart- viewportOffset);
					CycleLocations[i].ViewStop =  (int)(CycleLocations[i].OriginStop - viewportOffset);
					continue;
				}
				// The range starts inside the view and runs past its right edge.
				if(CycleLocations[i].OriginStart > viewportOffset && CycleLocations[i].OriginStart < viewportOffset + viewportSize && CycleLocations[i].OriginStop > viewportOffset + viewportSize)
				{
					CycleLocations[i].ViewStart = (int)(CycleLocations[i].OriginStart - viewportOffset);
					CycleLocations[i].ViewStop = (int)viewportSize;
					continue;
				}
			}
		}
		protected override void OnRender(DrawingContext drawingContext)
		{
			if(!this.IsVisible)
			{
				return;
			}
			
				// A frozen pen can no longer be modified; calling Freeze again on later renders is
				// allowed.
				this.pen.Freeze();
				Rect containerLayerRect = new Rect(new Point(0, 0), new Point(this.ActualWidth,  TimelineEditorDataType.TimeCycleRectangleHeight));
			try
				{
				// draw rectangle for time layer
				drawingContext.DrawRectangle(TimelineEditorDataType.TimelineContainerLayer1Brush, null, containerLayerRect);
				CreateHorizontalCycleBars(drawingContext);
			}					
			catch(DivideByZeroException)
			{
			}
			catch(InvalidOperationException)
			{
			}						
		}
		
		private void CreateHorizontalCycleBars(DrawingContext drawingContext)
		{
			double drawWidth = this.RenderSize.Width;

			// Clipping is redone on every render with the current width, so ViewStart and ViewStop
			// always follow the latest scroll position and size.
			SetDrawingRange(ViewportOffset, drawWidth);

			int count = CycleLocations.Count;
			for(int i = 0; i < count; i++)
			{
				long start = CycleLocations[i].ViewStart;
				long stop =	CycleLocations[i].ViewStop;
				double step = CycleLocations[i].CycleDistance;

				for(long index = 0; step > 0 && start + index * step <= stop; index++)
								
				{					
					// Draws a tick at ViewStart and every step pixels after it, up to ViewStop
					// inclusive. Each position is computed from the unrounded step, and a step of 0
					// draws nothing.
					double x = start + index * step;
					drawingContext.DrawLine(pen, new Point(x, cycleBarStartYPosition), new Point(x, cycleBarEndYPosition));
				}
			}
		}
	}
	
	/// <summary>
	/// Holds one cycle run: OriginStart and OriginStop in content pixels, ViewStart and ViewStop in
	/// view pixels written by SetDrawingRange, and CycleDistance as the tick spacing.
	/// </summary>
	public class TimeCycleLocationX
	{
		double originStart;
		double originStop;

		long viewStart;
		long viewStop;

		double cycleIntervalInMS = 0;
		
		double cycleDistance = 10; // pixel

		public TimeCycleLocationX()
		{			
		}			

		public double OriginStart
		{
			get { return originStart; }
			set { originStart = value; }
		}
		public double OriginStop
		{
			get { return originStop; }
			set { originStop = value; }
		}
			
		public long ViewStart
		{
			get { return viewStart; }
			set { viewStart = value; }
		}
		
		public long ViewStop
		{
			get { return viewStop; }
			set { viewStop = value; }
		}
			
		public double CycleDistance
		{
			get { return cycleDistance; }
			set								// in pixel
			{ 
				// Negative spacing is clamped to 0, which CreateHorizontalCycleBars treats as
				// drawing no ticks.
				if(value < 0)
				{
					value = 0;
				}
				cycleDistance = value; 
			}
		}
		
		public double CycleIntervalInMs
		{
			get { return cycleIntervalInMS; }
			set { cycleIntervalInMS = value; }
		}							
	}

}
