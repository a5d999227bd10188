/*
 * Draws a grid of vertical and horizontal lines inside the rectangle inherited from
 * RectangleGraphics. The spacing is RasterWidth and RasterHeight, and the grid is aligned to
 * LockingPosition. The setters validate their values and raise both a Geometry change and a visual
 * property change. XML load and save round-trip the three values, and CopyGeometryFromCore copies
 * them directly. RenderCore computes, for each axis, the first grid line at or after the
 * rectangle's edge and a line count, then steps across the rectangle.
 */
namespace Zenlelio.Micro.Graphics
{
	using Zenlelio.Micro.Reflection;
    using System;
	using System.Windows;
	using System.Windows.Media;
	using Zenlelio.Micro.Utilities;

	[GraphicElement("RasterGraphics", "Overlay")]
	public class RasterGraphics : RectangleGraphics
	{
		#region Fields

		/// <summary>
		/// Starts at zero; the setter admits only positive values.
		/// </summary>
		private double rasterWidth;
		private double rasterHeight;
		private Point lockingPosition = new Point(0, 0);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the RasterGraphics class.
		/// </summary>
		public RasterGraphics()
			: base("RasterGraphics")
		{
			this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the raster width of the RasterGraphics object.
		/// </summary>
		public double RasterWidth
		{
			get { return rasterWidth; }
			set
			{
				// Assigning the current value is a no-op: no validation runs and no notifications
				// are raised.
				if (rasterWidth != value)
				{
					if (value <= 0) throw new ArgumentException("Must be larger than zero.", "value");
					rasterWidth = value;

					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("RasterWidth");
				}
			}
		}

		/// <summary>
		/// Gets or sets the raster height of the RasterGraphics object.
		/// </summary>
		public double RasterHeight
		{
			get { return rasterHeight; }
			set
			{
				if (rasterHeight != value)
				{
					if (value <= 0) throw new ArgumentException("Must be larger than zero.", "value");
					rasterHeight = value;

					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("RasterHeight");
				}
			}
		}

		/// <summary>
		/// Gets or sets the locking position of the RasterGraphics object.
		/// </summary>
		public Point LockingPosition
		{
			get { return lockingPosition; }
			set
			{
				if (lockingPosition != value)
				{
					// A negative value in either component is rejected before anything is stored.
					if (value.X < 0 || value.Y < 0) throw new ArgumentException("Both X and Y components of the locking position must not be less than zero.", "value");
					lockingPosition = value;

					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("LockingPosition");
				}
			}
		}

		/// <summary>
		/// Gets or sets the x component of the locking position of the RasterGraphics object.
		/// </summary>
		public double LockingPositionX
		{
			get { return lockingPosition.X; }
			set
			{
				if (lockingPosition.X != value)
				{
					if (value < 0) throw new ArgumentException("X component of locking position must not be less than zero.", "value");
					// Point is a struct held in a field, so this changes the stored X in place;
					// both the combined and the X-specific visual names are then raised.
					lockingPosition.X = value;

					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("LockingPosition");
					this.OnVisualPropertyChanged("LockingPositionX");
				}
			}
		}

		/// <summary>
		/// Gets or sets the y component of the locking position of the RasterGraphics object.
		/// </summary>
		public double LockingPositionY
		{
			get { return lockingPosition.Y; }
			set
			{
				if (lockingPosition.Y != value)
				{
					if (value < 0) throw new ArgumentException("Y component of locking position must not be less than zero.", "value");
					lockingPosition.Y = value;

					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("LockingPosition");
					this.OnVisualPropertyChanged("LockingPositionY");
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes this graphic's properties to the specified start point.
		/// </summary>
		/// <param name="startPoint">The starting position for this graphic.</param>
		protected override void InitCore(Point startPoint)
		{
			base.InitCore(startPoint);
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Each attribute falls back to the current value, and going through the setters means
			// a stored non-positive raster size throws ArgumentException.
			this.RasterHeight = st.GetAttributeValue("RasterHeight", this.RasterHeight);
			this.RasterWidth = st.GetAttributeValue("RasterWidth", this.RasterWidth);
			// The point is read back from the culture-invariant string form that SaveToXmlCore
			// writes.
			this.LockingPosition = PropertyConverter.GetPointFromString(st.GetAttributeValue("LockingPosition", PropertyConverter.GetInvariantStringFromPoint(this.LockingPosition)), this.LockingPosition);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetAttributeValue("RasterHeight", this.RasterHeight);
			st.SetAttributeValue("RasterWidth", this.RasterWidth);
			st.SetAttributeValue("LockingPosition", PropertyConverter.GetInvariantStringFromPoint(this.LockingPosition));
		}

		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			var geom = this.GetGeometry();

			if (geom != null)
			{
				// Dividing by the render scale keeps handles at 5 and lines at 1 screen unit at
				// any zoom.
				this.HandleSize = 5 / renderContext.Scale;
				var pen = new Pen(this.Stroke, 1 / renderContext.Scale);

				double start;
				int numberOfLines;
				Point p1, p2;

				// Example with LockingPosition.X = 3, RasterWidth = 10, Left = 25: the first step
				// gives 3 + floor(0.3)*10 = 3, and adding ceil((25 − 3)/10)*10 = 30 gives start =
				// 33. That is the first x at or right of Left lying a whole number of raster
				// widths from the locking x.
				start = this.LockingPosition.X + Math.Floor(this.LockingPosition.X / this.RasterWidth) * this.RasterWidth;
				start += Math.Ceiling((this.Left - start) / this.RasterWidth) * this.RasterWidth;
				// Continuing the example with Width=50, (50−33+25+9)/10=5.1, floored to 5, gives 5
				// lines at 33 to 73.
				numberOfLines = (int)Math.Floor((this.Width - start + this.Left + this.RasterWidth - 1) / this.RasterWidth);

				p1 = new Point(start, this.Top);
				p2 = new Point(start, this.Top + this.Height);
				for (int i = 0; i < numberOfLines; i++)
				{
					drawingContext.DrawLine(pen, p1, p2);

					p1.Offset(this.RasterWidth, 0);
					p2.Offset(this.RasterWidth, 0);
				}

				// Same placement as for the columns, applied to the Y axis with Top, Height and
				// RasterHeight.
				start = this.LockingPosition.Y + Math.Floor(this.LockingPosition.Y / this.RasterHeight) * this.RasterHeight;
				start += Math.Ceiling((this.Top - start) / this.RasterHeight) * this.RasterHeight;
				numberOfLines = (int)Math.Floor((this.Height - start + this.Top + this.RasterHeight - 1) / this.RasterHeight);

				p1 = new Point(this.Left, start);
				p2 = new Point(this.Left + this.Width, start);
				for (int i = 0; i < numberOfLines; i++)
				{
					drawingContext.DrawLine(pen, p1, p2);

					p1.Offset(0, this.RasterHeight);
					p2.Offset(0, this.RasterHeight);
				}

				drawingContext.PushOpacity(0.5);
				drawingContext.Pop();
			}
		}


		/// <summary>
		/// Writes the fields directly, so no validation or change notification happens. A source
		/// that is not a RasterGraphics copies only the base geometry.
		/// </summary>
		protected override void CopyGeometryFromCore(GraphicElement sourceElement)
		{
			base.CopyGeometryFromCore(sourceElement);

			RasterGraphics src = sourceElement as RasterGraphics;
			if (src != null)
			{
				this.rasterWidth = src.RasterWidth;
				this.rasterHeight = src.RasterHeight;
				this.lockingPosition = src.LockingPosition;
			}
		}


		#endregion
	}
}
