/*
 * Holds one sample holder shape: name and id, center position and size in micrometers, contour
 * type, optional row and column indices and, for polygon contours, a list of points. These values
 * live in plain fields, so Clone, load and save each copy or serialize them explicitly on top of
 * the base class behavior. Name and Id are XML attributes; the other values are child elements,
 * with polygon points nested under the Contour element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    public class SampleHolderShapeMetadata : MetadataStore
    {
        #region Enums

        /// <summary>
        /// Contour kinds written as the Type attribute of Contour; only Polygon makes the point
        /// list take part in load and save.
        /// </summary>
        public enum TilesContourType
        {
            Rectangle,
            Ellipse,
            Polygon
        }
        #endregion Enums

        #region Fields

        string name = string.Empty;
        string id = string.Empty;
        Point centerPosition = new Point();
        Size size = new Size();
        /// <summary>
        /// Ellipse is the default both for new instances and as the fallback passed when the Type
        /// attribute of a loaded Contour is converted.
        /// </summary>
        TilesContourType contourType = TilesContourType.Ellipse;
        /// <summary>
        /// Null means no index; save writes ColumnIndex and RowIndex only when they have a value.
        /// </summary>
        int? columnIndex = null;
        int? rowIndex = null;

        /// <summary>
        /// Null until set directly or loaded from a polygon contour with a non-empty Points value.
        /// </summary>
        IList<Point> polygonPoints;
        #endregion Fields

        #region Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Position of the shape specified in project coordinates, in micrometer.
        /// </summary>
        public Point CenterPosition
        {
            get { return centerPosition; }
            set { centerPosition = value; }
        }

        /// <summary>
        /// Size of the shape in micrometer.
        /// </summary>
        public Size Size
        {
            get { return size; }
            set { size = value; }
        }

        public TilesContourType ContourType
        {
            get { return contourType; }
            set { contourType = value; }
        }

        public int? ColumnIndex
        {
            get { return columnIndex; }
            set { columnIndex = value; }
        }

        public int? RowIndex
        {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        public IList<Point> PolygonPoints
        {
            get { return polygonPoints; }
            set { polygonPoints = value; }
        }
        #endregion Properties


        #region Methods

        /// <summary>
        /// Creates a clone from the current instance and all child metadata objects.
        /// </summary>
        /// <returns></returns>
        public SampleHolderShapeMetadata Clone()
        {
            var clone = new SampleHolderShapeMetadata();
            AddClonedItems(clone);

            return clone;
        }
        #endregion Methods


        #region MetadataStore Members

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var store2 = store as SampleHolderShapeMetadata;
            if (store2 != null)
            {
                store2.name = name;
                store2.id = id;
                store2.centerPosition = centerPosition;
                store2.size = size;
                store2.contourType = contourType;
                store2.columnIndex = columnIndex;
                store2.rowIndex = rowIndex;
                // Assigns the same list reference, so clone and original share one point list,
                // whereas Point and Size are structs and are copied.
                store2.polygonPoints = polygonPoints;
            }
        }

        /// <summary>
        /// Loads shape settings from xml.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Missing attributes become empty strings, replacing any earlier value.
            name = st.GetAttributeValue("Name", string.Empty);
            id = st.GetAttributeValue("Id", string.Empty);
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements the base class recognizes are consumed first; returning false for unknown
            // names tells the caller the element was not handled.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool known = true;

            switch (st1.Name)
            {
                case "ColumnIndex":
                    // A present element always yields an int with 0 passed as the default, so it
                    // never sets the index back to null.
                    columnIndex = st1.GetValue(0);
                    break;
                case "RowIndex":
                    rowIndex = st1.GetValue(0);
                    break;
                case "CenterPosition":
                    centerPosition = st1.GetConvertedValue(new Point());
                    break;
                case "Size":
                    size = st1.GetConvertedValue(new Size());
                    break;
                case "Contour":
                    contourType = st1.GetConvertedAttributeValue("Type", TilesContourType.Ellipse);
                    // For non-polygon contours the Points child is ignored and any existing
                    // polygonPoints stay unchanged.
                    if (contourType == TilesContourType.Polygon)
                    {
                        var pointsNode = st1.GetElement("Points");
                        if (pointsNode != null)
                        {
                            string value = pointsNode.Value;
                            if (!string.IsNullOrEmpty(value))
                            {
                                // A missing or empty Points value likewise leaves polygonPoints as
                                // it was.
                                polygonPoints = PropertyConverter.GetPointCollectionFromInvariantString(value, new List<Point>());
                            }
                        }
                    }
                    break;
                default:
                    known = false;
                    break;
            }
            return known;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("Name", name);
            st.SetAttributeValue("Id", id);

            // Null indices produce no element, so loading that XML into a fresh instance keeps
            // them null.
            if (columnIndex.HasValue)
            {
                st.SetElementValue("ColumnIndex", columnIndex);
            }

            if (rowIndex.HasValue)
            {
                st.SetElementValue("RowIndex", rowIndex);
            }

            // Center and size are always written, each with 3 passed as the formatting argument,
            // the same value used for the polygon points below.
            st.SetFormattedElementValue("CenterPosition", centerPosition, 3);
            st.SetFormattedElementValue("Size", size, 3);

            // Contour is always written with its Type; Points is added only for a polygon with at
            // least one point.
            var contourEl = st.OpenElement("Contour");
            contourEl.SetConvertedAttributeValue("Type", contourType);

            if (contourType == TilesContourType.Polygon)
            {
                if (polygonPoints != null && polygonPoints.Count > 0)
                {
                    contourEl.SetElementValue("Points",PropertyConverter.GetInvariantStringFromPointCollection(polygonPoints,3));
                }
            }
        }
        #endregion MetadataStore Members
    }
}
