/*
 * A sample holder template document: the shapes (wells, slide positions) of a carrier and its
 * support points, in template micrometres around a reference point, with the carrier's rotation
 * (degrees, about the reference point). Saved and opened as an XML file.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition
{
    public partial class SampleHolderTemplate : DocumentBase, IXPersistable
    {
        /// <summary>
        /// Stored in template micrometres relative to the carrier's anchor point:
        /// GetAbsoluteReferencePoint adds anchorPoint to it to get the stage position. It is also
        /// the centre that RotateTransform turns about.
        /// </summary>
        private Point referencePoint;
        /// <summary>
        /// In degrees. An exact value of 0 makes the rotated getters return stored positions
        /// unchanged instead of applying RotateTransform.
        /// </summary>
        private double rotation;

        public SampleHolderTemplate()
            : base("SampleHolderTemplate")
        {
            // LayOutRegularShapes clears and refills this collection, and the AnchorPoint setter
            // shifts its shapes in place, so its instance must stay the same for bound views to
            // follow.
            Shapes = new ObservableCollection<SampleHolderShape>();
            SupportPoints = new SupportPointCollection();
        }

        public ObservableCollection<SampleHolderShape> Shapes { get; private set; }

        public SupportPointCollection SupportPoints { get; private set; }

        /// <summary>
        /// Changing the reference point moves no shape. It moves only the rotation centre, so with
        /// a non-zero Rotation the rotated shape positions change.
        /// </summary>
        public Point ReferencePoint
        {
            get
            {
                return this.referencePoint;
            }

            set
            {
                if (this.referencePoint != value)
                {
                    this.referencePoint = value;
                    RaisePropertyChanged("ReferencePoint");
                }
            }
        }

        /// <summary>
        /// The rotation of the carrier in degrees (clockwise on screen), about <see cref="ReferencePoint"/>.
        /// </summary>
        public double Rotation
        {
            get
            {
                return this.rotation;
            }

            set
            {
                if (this.rotation != value)
                {
                    this.rotation = value;
                    RaisePropertyChanged("Rotation");
                }
            }
        }

        /// <summary>
        /// The template's rotation as a transform about the reference point.
        /// </summary>
        public RotateTransform RotateTransform
        {
            // A new transform is built on each call from the current fields, so a transform a
            // caller already holds keeps the old angle and centre. Example: rotation 90 about (10,
            // 0) maps (20, 0) to (10, 10), clockwise on screen with y pointing down.
            get { return new RotateTransform(this.rotation, this.referencePoint.X, this.referencePoint.Y); }
        }

        /// <summary>
        /// The centre of <paramref name="shape"/> after the template's rotation.
        /// </summary>
        public Point GetRotatedShapeCenterPosition(SampleHolderShape shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            // The comparison is exact, so a rotation of 360 still goes through the transform.
            return this.rotation == 0 ? shape.CenterPosition : RotateTransform.Transform(shape.CenterPosition);
        }

        public void LoadFromXml(IXStorage st)
        {
            // These go through the properties and raise PropertyChanged, while LoadCarrierValues
            // writes its fields directly, with no notification and no grid layout.
            ReferencePoint = new Point(st.GetElementValue("ReferencePointX", 0.0), st.GetElementValue("ReferencePointY", 0.0));
            Rotation = st.GetElementValue("Rotation", 0.0);
            // The carrier values come before the shapes are read. Because LoadCarrierValues does
            // not lay the grid out, the shapes below stay exactly as saved, even where they differ
            // from the stored grid values.
            LoadCarrierValues(st);

            // Clearing first makes opening replace any current shapes. When the file has no
            // "Shapes" element, the template ends up with none.
            Shapes.Clear();
            IXStorage shapes = st.GetElement("Shapes");
            if (shapes != null)
            {
                foreach (IXStorage element in shapes.GetElements("Shape"))
                {
                    TilesContourType contourType;
                    // A missing or unreadable contour type becomes Ellipse, and a negative width
                    // or height is clamped to 0. Ids are read as stored, with no check for
                    // duplicates.
                    var shape = new SampleHolderShape
                    {
                        Id = element.GetElementValue("Id", string.Empty),
                        Name = element.GetElementValue("Name", string.Empty),
                        ContourType = Enum.TryParse(element.GetElementValue("ContourType", "Ellipse"), out contourType) ? contourType : TilesContourType.Ellipse,
                        CenterPosition = new Point(element.GetElementValue("CenterX", 0.0), element.GetElementValue("CenterY", 0.0)),
                        Size = new Size(Math.Max(0, element.GetElementValue("Width", 0.0)), Math.Max(0, element.GetElementValue("Height", 0.0))),
                        ColumnIndex = element.GetElementValue("Column", 0),
                        RowIndex = element.GetElementValue("Row", 0),
                    };
                    // SaveToXml writes a "Points" element for every shape, so a non-polygon shape
                    // reads back an empty point list.
                    IXStorage points = element.GetElement("Points");
                    if (points != null)
                    {
                        foreach (IXStorage point in points.GetElements("Point"))
                        {
                            shape.PolygonPoints.Add(new Point(point.GetElementValue("X", 0.0), point.GetElementValue("Y", 0.0)));
                        }
                    }

                    Shapes.Add(shape);
                }
            }

            // Each support point names its shape through TemplateShapeId, matched against shape
            // ids; for a regular grid these are names such as "B3" from LayOutRegularShapes.
            SupportPoints.Clear();
            IXStorage supportPoints = st.GetElement("SupportPoints");
            if (supportPoints != null)
            {
                foreach (IXStorage element in supportPoints.GetElements("SupportPoint"))
                {
                    // The SupportPoint constructor takes the stage coordinates X, Y and Z in that
                    // order; the Z default is 0 like the others.
                    SupportPoints.Add(new SupportPoint(element.GetElementValue("X", 0.0), element.GetElementValue("Y", 0.0), element.GetElementValue("Z", 0.0))
                    {
                        TemplateShapeId = element.GetElementValue("TemplateShapeId", string.Empty),
                    });
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("ReferencePointX", this.referencePoint.X);
            st.SetElementValue("ReferencePointY", this.referencePoint.Y);
            st.SetElementValue("Rotation", this.rotation);
            SaveCarrierValues(st);

            // AddElement adds a new child on each call, so saving twice into the same storage
            // would write the lists twice.
            IXStorage shapes = st.AddElement("Shapes");
            foreach (SampleHolderShape shape in Shapes)
            {
                IXStorage element = shapes.AddElement("Shape");
                element.SetElementValue("Id", shape.Id);
                element.SetElementValue("Name", shape.Name);
                element.SetElementValue("ContourType", shape.ContourType.ToString());
                element.SetElementValue("CenterX", shape.CenterPosition.X);
                element.SetElementValue("CenterY", shape.CenterPosition.Y);
                element.SetElementValue("Width", shape.Size.Width);
                element.SetElementValue("Height", shape.Size.Height);
                element.SetElementValue("Column", shape.ColumnIndex);
                element.SetElementValue("Row", shape.RowIndex);
                // This element is written even when the shape has no polygon points, which keeps
                // LoadFromXml's reading uniform.
                IXStorage points = element.AddElement("Points");
                foreach (Point p in shape.PolygonPoints)
                {
                    IXStorage point = points.AddElement("Point");
                    point.SetElementValue("X", p.X);
                    point.SetElementValue("Y", p.Y);
                }
            }

            IXStorage supportPoints = st.AddElement("SupportPoints");
            foreach (SupportPoint p in SupportPoints)
            {
                IXStorage element = supportPoints.AddElement("SupportPoint");
                element.SetElementValue("X", p.X);
                element.SetElementValue("Y", p.Y);
                element.SetElementValue("Z", p.Z);
                element.SetElementValue("TemplateShapeId", p.TemplateShapeId);
            }
        }

        /// <summary>
        /// The root element name matches the document type name passed to the base constructor.
        /// </summary>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.SaveToXmlFile("SampleHolderTemplate", fileName);
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.LoadFromXmlFile(fileName);
        }

        public override string ToString()
        {
            // InvariantCulture keeps the rotation's decimal separator the same on every locale.
            return string.Format(CultureInfo.InvariantCulture, "SampleHolderTemplate ({0} shapes, {1} support points, rotation {2})", Shapes.Count, SupportPoints.Count, this.rotation);
        }
    }
}
