/*
 * Maps a graphic element to the manipulator that edits it. CreateManipulator switches on the
 * element's category string to pick one of the built-in manipulators.
 * GetGraphicManipulator(element) tries that first and, only when it yields null, searches the
 * types that carry GraphicManipulatorAttribute for one listing the category. The two-argument
 * overload puts a per-element cache keyed by element Id in front of both, so callers that pass the
 * same dictionary get the same manipulator back for an element.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Class creates graphics manipulators that align to the selected graphic elements.
    /// </summary>
    public static class ManipulatorFactory
    {
        /// <summary>
        /// Create the specific graphics manipulator class based on the input element.
        /// </summary>
        /// <param name="element">Input graphic element.</param>
        /// <returns>Returns a Graphics Manipulator.</returns>
        public static GraphicManipulator CreateManipulator(GraphicElement element)
        {
            // A null element gets no manipulator rather than an exception.
            if (element == null)
            {
                return null;
            }

            string elementCategory = element.Category;
            GraphicManipulator manipulator = null;
            // Several categories share one manipulator class. A category not listed falls to
            // default and returns null, which GetGraphicManipulator takes as the cue to search by
            // attribute.
            switch (elementCategory)
            {
                case GraphicCategory.BezierGraphics:
                case GraphicCategory.ArrowBezierGraphics:
                case GraphicCategory.ArrowPolylineGraphics:
                case GraphicCategory.ClosedBezierGraphics:
                case GraphicCategory.ClosedPolylineGraphics:
                case GraphicCategory.OpenBezierGraphics:
                case GraphicCategory.OpenPolylineGraphics:
                case GraphicCategory.PolygonGraphics:
                case GraphicCategory.PolylineGraphics:
                    manipulator = new PolygonGraphicsManipulator(element);
                    break;
                // These four categories also appear in LineGraphicsManipulator's attribute list,
                // but this switch builds that manipulator directly.
                case GraphicCategory.ArrowGraphics:
                case GraphicCategory.ClosedArrowGraphics:
                case GraphicCategory.LineGraphics:
                case GraphicCategory.OpenArrowGraphics:
                    manipulator = new LineGraphicsManipulator(element);
                    break;
                case GraphicCategory.CrossHairsGraphics:
                    manipulator = new CrossHairsGraphicsManipulator(element);
                    break;
                case GraphicCategory.ReferencePointGraphics:
                    manipulator = new ReferencePointGraphicsManipulator(element);
                    break;
                case GraphicCategory.EllipseGraphics:
                    manipulator = new EllipseGraphicsManipulator(element);
                    break;
                case GraphicCategory.HistogramGraphics:
                    manipulator = new HistogramGraphicsManipulator(element);
                    break;
                case GraphicCategory.ImageGraphics:
                case GraphicCategory.RectangleGraphics:
                case GraphicCategory.RectRoiGraphics:
                case GraphicCategory.SFRoiGraphics:
                    manipulator = new RectangleGraphicsManipulator(element);
                    break;
                case GraphicCategory.TextBoxGraphics:
                case GraphicCategory.TextGraphics:
                case GraphicCategory.FrequentAnnotationsGraphics:
                    manipulator = new TextGraphicsManipulator(element);
                    break;
                case GraphicCategory.ScaleBarGraphics:
                    manipulator = new ScaleBarGraphicsManipulator(element);
                    break;
                case GraphicCategory.TiltBoundsGraphics:
                case GraphicCategory.TiltRectangleGraphics:
                case GraphicCategory.RectangleProfileGraphics:
                    manipulator = new TiltBoundsGraphicsManipulator(element);
                    break;
                case GraphicCategory.AngleGraphics:
                case GraphicCategory.DisconnectedAngleGraphics:
                case GraphicCategory.ConnectedAngleGraphics:
                    manipulator = new AngleGraphicsManipulator(element);
                    break;
                // DistanceGraphics goes to CaliperGraphicsManipulator here. Because this switch is
                // tried first, the DistanceGraphics entry in LineGraphicsManipulator's attribute
                // is not consulted for it.
                case GraphicCategory.CaliperGraphics:
                case GraphicCategory.DistanceGraphics:
                case GraphicCategory.CoordinateSystemGraphics:
                    manipulator = new CaliperGraphicsManipulator(element);
                    break;
                case GraphicCategory.CircleGraphics:
                case GraphicCategory.InOutCircleGraphics:
                case GraphicCategory.OutInCircleGraphics:
                case GraphicCategory.PointsCircleGraphics:
                    manipulator = new CircleGraphicsManipulator(element);
                    break;
                case GraphicCategory.LengthGraphics:
                    manipulator = new LengthGraphicsManipulator(element);
                    break;
                case GraphicCategory.MultiCalipersGraphics:
                case GraphicCategory.MultiDistanceGraphics:
                    manipulator = new MultiCaliperGraphicsManipulator(element);
                    break;
                case GraphicCategory.MultiPolygonGraphics:
                    manipulator = new MultiPolygonGraphicsManipulator(element);
                    break;
                case GraphicCategory.EventsGraphics:
                    manipulator = new EventsGraphicsManipulator(element);
                    break;
                case GraphicCategory.MarkerGraphics:
                case GraphicCategory.SFPoiGraphics:
                    manipulator = new MarkerGraphicsManipulator(element);
                    break;
                case GraphicCategory.ProfileGraphics:
                    manipulator = new ProfileGraphicsManipulator(element);
                    break;
                case GraphicCategory.ActivePolygonGraphics:
                case GraphicCategory.ActivePolylineGraphics:
                    manipulator = new ActiveContourGraphicsManipulator(element);
                    break;
                case GraphicCategory.PointsRelativeGraphics:
                    manipulator = new PointsRelativeGraphicsManipulator(element);
                    break;
                case GraphicCategory.FixedOrientationLineGraphics:
                    manipulator = new FixedOrientationLineGraphicsManipulator(element);
                    break;
                case GraphicCategory.OrthoCutLineGraphics:
                    manipulator = new OrthoCutLineGraphicsManipulator(element);
                    break;

                case GraphicCategory.ShapeGraphics:
                    manipulator = new ShapeGraphicsManipulator(element);
                    break;
                default:
                    break;
            }

            return manipulator;
        }

        /// <summary>
        /// Creates a graphic manipulator for the given element.
        /// </summary>
        /// <param name="element">Graphic element to create a manipulator for.</param>
        /// <returns>Returns the created manipulator.</returns>
        public static GraphicManipulator GetGraphicManipulator(GraphicElement element)
        {
            // First we try to create one of our built-in manipulator classes...
            GraphicManipulator manipulator = CreateManipulator(element);
            // A built-in match always wins; the attribute search below runs only for categories
            // the switch does not handle.
            if (manipulator != null)
            {
                return manipulator;
            }

            // ... if this fails, we can look for a custom manipulator via reflection
            TypesCollection manipulatorTypes;
            // The attribute search runs only when ApplicationContext.Current is set; otherwise an
            // unknown category gets null.
            if (ApplicationContext.Current != null)
            {
                manipulatorTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(GraphicManipulatorAttribute));
                foreach (TypeInformation typeInformation in manipulatorTypes.Values)
                {
                    // For each GraphicManipulatorAttribute we check if it supports the required Category
                    GraphicManipulatorAttribute attr = typeInformation.Attribute as GraphicManipulatorAttribute;
                    // Categories is a pipe-delimited string, and wrapping the category in pipes
                    // makes the match exact. For LineGraphics the search text is |LineGraphics|,
                    // which does not match inside |FixedOrientationLineGraphics|. Attributes that
                    // are missing or have no Categories are skipped.
                    if (attr == null || attr.Categories == null || !attr.Categories.Contains("|" + element.Category + "|"))
                    {
                        continue;
                    }

                    // When we find a suitable manipulator, we create an instance of it via reflection and return it to the caller
                    try
                    {
                        // The first matching attribute decides. If its assembly comes back null or
                        // its type cannot be found, the method returns null at once without trying
                        // later matches, while an exception is logged and the loop moves on to the
                        // next candidate.
                        Assembly asm = Assembly.Load(typeInformation.Assembly);
                        if (asm == null)
                        {
                            return null;
                        }

                        Type type = asm.GetType(typeInformation.TypeName, false);
                        if (type == null)
                        {
                            return null;
                        }

                        // CreateInstance needs a constructor that takes the element, as the
                        // built-in manipulators have. A missing constructor, a constructor that
                        // throws, or a type that is not a GraphicManipulator raises an exception
                        // that is logged below.
                        GraphicManipulator result = (GraphicManipulator)Activator.CreateInstance(type, new object[] { element });
                        return result;
                    }
                    catch (Exception ex)
                    {
                        LocalEventLog.Instance.Add(LocalEventType.Error, ex);
                    }
                }
            }

            // No suitable manipulator found - return null
            return null;
        }

        /// <summary>
        /// Gets or creates a graphic manipulator, depending on what is in the input dictionary.
        /// </summary>
        /// <param name="element">Graphic element to be manipulated.</param>
        /// <param name="activeGraphicManipulatorDir">Dictionary of the current active graphic manipulators.</param>
        /// <returns>Returns a graphic manipulator.</returns>
        public static GraphicManipulator GetGraphicManipulator(GraphicElement element, Dictionary<int, GraphicManipulator> activeGraphicManipulatorDir)
        {
            GraphicManipulator manipulator = null;
            // A manipulator already cached for this element Id is returned as is, so repeated
            // calls keep one manipulator, and its state, per element.
            if (activeGraphicManipulatorDir != null && activeGraphicManipulatorDir.TryGetValue(element.Id, out manipulator))
            {
                return manipulator;
            }

            manipulator = GetGraphicManipulator(element);
            // Only non-null results are cached, so an element with no manipulator is looked up
            // again on every call. Add is reached only after TryGetValue has missed this key.
            if (manipulator != null && activeGraphicManipulatorDir != null)
            {
                activeGraphicManipulatorDir.Add(element.Id, manipulator);
            }

            return manipulator;
        }
    }
}
