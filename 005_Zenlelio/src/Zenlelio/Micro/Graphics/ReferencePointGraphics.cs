using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;

using System.Windows.Input;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// The graphic element of the reference point inside of the IGraphicizable
	/// elements for aligning.
	/// </summary>
	[GraphicElement("ReferencePointGraphics", "Overlay")]
	public class ReferencePointGraphics : GraphicElement
	{
		#region Private data
		/// <summary>
		/// The points X-cordination value of the graphic element
		/// </summary>
		private double  centerX;
		/// <summary>
		/// The points Y-cordination value of the graphic element
		/// </summary>
		private double centerY;
		/// <summary>
		/// Available to control the size of the cross.
		/// </summary>
		private double crossSize;
		#endregion

		/// <summary>
		/// The constructor of the graphics.
		/// </summary>
        public ReferencePointGraphics()
			: base("ReferencePointGraphics")
		{
            
			SetMetadata(new GraphicElementMetadata(
						GraphicElementMetadata.GraphicElementFeatures.HasLines | 
						GraphicElementMetadata.GraphicElementFeatures.HasFill));

			// Half the length of each cross arm, so the cross spans 200 units by default.
			crossSize = 100;
		}
        /// <summary>
        /// Get or set the X coordination value
        /// </summary>
        public double CenterX
        {
            get
            {
                return this.centerX;
            }
            set
            {
                // Changes no larger than double.Epsilon are ignored and raise no notification.
                if (Math.Abs(this.centerX - value) <= double.Epsilon)
                {
                    return;
                }
                this.centerX = value;
                this.OnPropertyChanged("Geometry");
                this.OnVisualPropertyChanged("CenterX");
            }
        }

        /// <summary>
        /// Get or set the Y coordination value
        /// </summary>
        public double CenterY
        {
            get
            {
                return this.centerY;
            }
            set
            {
                if (Math.Abs(this.centerY - value) <= double.Epsilon)
                {
                    return;
                }
                this.centerY = value;
                this.OnPropertyChanged("Geometry");
                this.OnVisualPropertyChanged("CenterY");
            }
        }

		/// <summary>
		/// Gets or sets the cross size.
		/// </summary>
		public double CrossSize
		{
			get { return crossSize; }
			set
			{
				// Only a change of at least double.Epsilon is applied; a negative value is
				// accepted and flips the arm ends.
				if (Math.Abs(crossSize - value) >= double.Epsilon)
				{
					crossSize = value;
					OnPropertyChanged("Geometry");
					OnVisualPropertyChanged("CrossSize");
				}
			}
		}

		#region Public Operation
		
		/// <summary>
		/// used to scale graphic element when graphic element could not be zoomed
		/// </summary>
		/// <param name="scale">The scale factor.</param>
		public override void ScaleImageTransform(double scale)
		{
			// Only the centre is scaled; CrossSize stays the same, so the cross keeps its arm
			// length.
			base.ScaleImageTransform(scale);

			CenterX *= scale;
			CenterY *= scale;
		}
        #endregion

		/// <summary>
		/// Load form xml.
		/// </summary>
		/// <param name="st">IXStorage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			IXStorage geometryStorage = st.GetElement("Geometry");
			if (geometryStorage != null)
			{
				// Only the centre is saved and loaded; CrossSize always returns to the constructor
				// default of 100.
				CenterX = geometryStorage.GetElementValue("CenterX", CenterX);
				CenterY = geometryStorage.GetElementValue("CenterY", CenterY);
			}
		}

		/// <summary>
		/// Save to xml.
		/// </summary>
		/// <param name="st">IXStorage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			IXStorage geometryStorage = st.OpenElement("Geometry");
			if (geometryStorage != null)
			{
				geometryStorage.AddElementValue("CenterX", CenterX);
				geometryStorage.AddElementValue("CenterY", CenterY);
			}
		}

		/// <summary>
		/// Performs core rendering for this element.
		/// </summary>
		/// <param name="drawingContext">The drawingContext.</param>
		/// <param name="renderContext">The renderContext.</param>
		protected override void RenderCore(
				System.Windows.Media.DrawingContext drawingContext,
				RenderContext renderContext)
		{
			System.Windows.Media.Geometry geom = GetGeometry();
			if (geom != null)
			{
				// A stroke thickness of zero falls back to the hairline thickness, so the cross
				// never disappears.
				drawingContext.DrawGeometry(
					GetFillBrush(),
					GetLinePen(Math.Abs(StrokeThickness)<double.Epsilon?
							HairlineThickness:StrokeThickness),
					geom);
			}
		}

		/// <summary>
		/// ReferencePiontGraphics Handles.
		/// </summary>
		/// <returns><see cref="HandleCollection"/></returns>
		protected override HandleCollection GetHandlesCore()
		{
			// The single handle is a circle of radius crossSize around the centre, so the whole
			// cross area drags as one.
			Rect rect = new Rect(CenterX - crossSize, 
                CenterY - crossSize, 
                2 * crossSize, 
                2 * crossSize);

			HandleCollection handles = new HandleCollection()
			{
				new Handle(this, 
					HandleContext.ReferenceCenter,
					new System.Windows.Media.EllipseGeometry(rect),
					System.Windows.Input.Cursors.ScrollAll)
			};
			return handles;
		}

		/// <summary>
		/// Inits ReferencePoint element by startPoint.
		/// </summary>
		/// <param name="startPoint">The points position of the element.
		/// it has two parameters : X , Y.<see cref="Point"/></param>
		protected override void InitCore(Point startPoint)
		{
			// Fields are set directly, so no Geometry notification is raised here.
			centerX = startPoint.X;
			centerY = startPoint.Y;

			OnPropertyChanged("CenterX");
			OnPropertyChanged("CenterY");
		}
		 /// <summary>
		/// Returns the graphic element geometry.
		/// The graphics is crossed to draw in picture. 
		/// The graphics contains two lines, one is the vertical,the rest is horizontal
		/// </summary>
		/// <returns>Geometry of graphic element.<see cref="Geometry"/></returns>
		protected override Geometry GetGeometryCore()
		{
			System.Windows.Media.GeometryGroup gg =
				new System.Windows.Media.GeometryGroup();

			gg.Children.Add(
				new System.Windows.Media.LineGeometry(
				new Point(CenterX - crossSize, CenterY),
				new Point(CenterX + crossSize,CenterY)));

			gg.Children.Add(
				new System.Windows.Media.LineGeometry(
				new Point(CenterX, CenterY - crossSize),
				new Point(CenterX, CenterY + crossSize)));

			// Frozen because it is built new from the current values on each call and never
			// changed afterwards.
			gg.Freeze();
			return gg;
		}

		/// <summary>
		/// Gets ReferencePoint icon name.
		/// </summary>
		/// <returns>Icon name.<see cref="string"/></returns>
		protected override string GetIconNameCore()
		{
			return "OverlayCross";
		}

        /// <summary>
        /// Copy all geometry parameters from the source element to this ReferencePoint element. 
        /// This method will invoked by CopyGeometryFrom(). 
        /// </summary>
        /// <param name="sourceElement">the source element. this element must be a ReferencePoint type shape.</param>
	    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
	    {
			 ReferencePointGraphics rc = sourceElement as ReferencePointGraphics;
            if (rc != null)
            {
				// Fields are copied directly, so no notification is raised, and CrossSize is not
				// copied.
				this.centerX = rc.CenterX;
				this.centerY = rc.CenterY;
            }
	    }
	}
}
