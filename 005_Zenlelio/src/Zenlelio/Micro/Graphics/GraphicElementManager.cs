/*
 * Creates overlay graphic elements from type names and keeps one shared default element per
 * category. CreateInstance resolves a name in up to three steps: a fixed table of known names,
 * then types registered with GraphicElementAttribute and found by reflection, then an object built
 * from a source string. A name that none of these resolves is logged and gives null.
 * GetDefaultInstance caches elements in a static dictionary shared by all callers. Both methods
 * are static, so neither uses the singleton that Instance hands out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Class which manages access to the registered graphic element. There is only one Singleton instance of this class.
    /// </summary>
    public class GraphicElementManager
    {
        /// <summary>
        /// Holds a singleton instance together with lazy evaluation and thread safty
        /// </summary>
        private static readonly Lazy<GraphicElementManager> instance = new Lazy<GraphicElementManager>();

        /// <summary>
        /// Holds the list with default graphic element instances based on their category
        /// </summary>
        private static readonly Dictionary<string, GraphicElement> defaultElements = new Dictionary<string, GraphicElement>();

        /// <summary>
        /// Gets the Singleton instance for this class.
        /// </summary>
        [NotNull]
        public static GraphicElementManager Instance
        {
            // Lazy built without arguments creates the instance with the parameterless constructor
            // on first access, and its default mode lets only one thread run that creation.
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Get the default instance of graphic element to the selected category
        /// </summary>
        /// <param name="item">item which helps to find the type of element</param>
        /// <param name="category">category of element</param>
        /// <returns>graphic element instance</returns>
        public static GraphicElement GetDefaultInstance(object item, string category)
        {
            GraphicElement ret;

            // Try to find the type, if there is no element yet
            defaultElements.TryGetValue(category, out ret);

            // The cache is keyed by category alone: once a category holds an element, later calls
            // return that element whatever the type of item, so an item of a different type still
            // gets the first one. A null category makes the dictionary lookup throw
            // ArgumentNullException.
            if (ret == null)
            {
                // Activator needs a public parameterless constructor on the runtime type of item,
                // and a null item throws here. A result that is not a GraphicElement becomes null
                // through the as cast; that null is stored and creation is retried on the next
                // call.
                ret = Activator.CreateInstance(item.GetType()) as GraphicElement;
                defaultElements[category] = ret;
            }

            return ret;
        }

        /// <summary>
        /// Creates a graphic element corresponding to the requested element type.
        /// </summary>
        /// <param name="typeName">Element type name</param>
        /// <returns>Newly created graphic element</returns>
        public static GraphicElement CreateInstance(string typeName)
        {
            // Null or empty names return null without a log entry, unlike names that are simply
            // not found.
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            GraphicElement element = null;

            // Compatibility with old Imagic versions: There are elements with names without "Graphics" postfix...
            if (!typeName.Contains("Graphics") && typeName != "GraphicElementGroup")
            {
                // The check is case-sensitive and matches anywhere in the name: "Ellipse" becomes
                // "EllipseGraphics", but "ellipse" becomes "ellipseGraphics", which no case
                // matches. "GraphicElementGroup" is exempt but has no case below, so only the
                // fallbacks can resolve it.
                typeName = string.Format(CultureInfo.InvariantCulture, "{0}Graphics", typeName);
            }

            // Matching is exact and case-sensitive, and every listed name builds its element
            // directly without reflection.
            switch (typeName)
            {
                case "BezierGraphics":
                    element = new BezierGraphics();
                    break;

                case "ArrowBezierGraphics":
                    element = new ArrowBezierGraphics();
                    break;

                case "ArrowGraphics":
                    element = new ArrowGraphics();
                    break;

                case "ArrowPolylineGraphics":
                    element = new ArrowPolylineGraphics();
                    break;

                case "ClosedArrowGraphics":
                    element = new ClosedArrowGraphics();
                    break;

                case "ClosedBezierGraphics":
                    element = new ClosedBezierGraphics();
                    break;

                case "ClosedPolylineGraphics":
                    element = new ClosedPolylineGraphics();
                    break;

                case "CrossHairsGraphics":
                    element = new CrossHairsGraphics();
                    break;

                case "EllipseGraphics":
                    element = new EllipseGraphics();
                    break;

                case "LineGraphics":
                    element = new LineGraphics();
                    break;

                case "OpenArrowGraphics":
                    element = new OpenArrowGraphics();
                    break;

                case "OpenBezierGraphics":
                    element = new OpenBezierGraphics();
                    break;

                case "OpenPolylineGraphics":
                    element = new OpenPolylineGraphics();
                    break;

                case "PolygonGraphics":
                    element = new PolygonGraphics();
                    break;

                case "PolylineGraphics":
                    element = new PolylineGraphics();
                    break;

                case "RectangleGraphics":
                    element = new RectangleGraphics();
                    break;

                case "RectRoiGraphics":
                    element = new RectRoiGraphics();
                    break;

                case "ScaleBarGraphics":
                    element = new ScaleBarGraphics();
                    break;

                case "TextBoxGraphics":
                    element = new TextBoxGraphics();
                    break;

                case "TextGraphics":
                    element = new TextGraphics();
                    break;

                case "TiltBoundsGraphics":
                    element = new TiltBoundsGraphics();
                    break;

                case "AngleGraphics":
                    element = new AngleGraphics();
                    break;

                case "CaliperGraphics":
                    element = new CaliperGraphics();
                    break;

                case "CircleGraphics":
                    element = new CircleGraphics();
                    break;

                case "DisconnectedAngleGraphics":
                    element = new DisconnectedAngleGraphics();
                    break;

                case "DistanceGraphics":
                    element = new DistanceGraphics();
                    break;

                case "InOutCircleGraphics":
                    element = new InOutCircleGraphics();
                    break;

                case "LengthGraphics":
                    element = new LengthGraphics();
                    break;

                case "MultiCalipersGraphics":
                    element = new MultiCalipersGraphics();
                    break;

                case "MultiDistanceGraphics":
                    element = new MultiDistanceGraphics();
                    break;

                case "MultiPolygonGraphics":
                    element = new MultiPolygonGraphics();
                    break;

                case "OutInCircleGraphics":
                    element = new OutInCircleGraphics();
                    break;

                case "PointsCircleGraphics":
                    element = new PointsCircleGraphics();
                    break;

                case "TiltRectangleGraphics":
                    element = new TiltRectangleGraphics();
                    break;

                case "ConnectedAngleGraphics":
                    element = new ConnectedAngleGraphics();
                    break;

                case "EventsGraphics":
                    element = new EventsGraphics();
                    break;

                case "MarkerGraphics":
                    element = new MarkerGraphics();
                    break;

                case "ProfileGraphics":
                    element = new ProfileGraphics();
                    break;

                case "CoordinateSystemGraphics":
                    element = new CoordinateSystemGraphics();
                    break;

                case "ActivePolygonGraphics":
                    element = new ActivePolygonGraphics();
                    break;

                case "ActivePolylineGraphics":
                    element = new ActivePolylineGraphics();
                    break;

                case "GridGraphics":
                    element = new GridGraphics();
                    break;

                case "PointsRelativeGraphics":
                    element = new PointsRelativeGraphics();
                    break;

                case "FrequentAnnotationsGraphics":
                    element = new FrequentAnnotationsGraphics();
                    break;

                case "RectangleProfileGraphics":
                    element = new RectangleProfileGraphics();
                    break;

                case "ReferencePointGraphics":
                    element = new ReferencePointGraphics();
                    break;

                case "ScaledProfileGraphics":
                    element = new ScaledProfileGraphics();
                    break;

                default:
                    // Workaround for 3D element because the element assembly is not referenced
                    if (typeName.IndexOf("3D") >= 0)
                    {
                        // An unlisted name containing "3D", such as "Box3D" after it becomes
                        // "Box3DGraphics", returns null at once, skipping both fallbacks and the
                        // log entry.
                        return null;
                    }

                    // Any other unlisted name leaves element null and continues to the fallbacks.
                    break;
            }

            if (element == null)
            {
                // First fallback: looks up the attribute-marked types using the normalized name as
                // the key.
                TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(GraphicElementAttribute));
                TypeInformation typeInfo = types.FindKey(typeName);
                if (typeInfo != null)
                {
                    // The cast is direct, so a registered type that is not a GraphicElement throws
                    // InvalidCastException rather than falling through to the next step.
                    element = (GraphicElement)typeInfo.CreateInstance();
                }
            }

            if (element == null)
            {
                // Second fallback joins the fixed prefix and the normalized name, e.g.
                // "Zenlelio.Micro;Zenlelio.Micro.Graphics.FooGraphics"; here too, the direct cast
                // throws if the object built is not a GraphicElement.
                string source = "Zenlelio.Micro;Zenlelio.Micro.Graphics." + typeName;

                // Try loading the new or custom (application-specific) overlay objects at run-time from the interface defined
                // at the macro level in the Macros_Customization.cs file. 
                element = (GraphicElement)Helpers.ObjectFromSource(source);
            }

            if (element == null)
            {
                // Only a name that passes the null, empty and "3D" checks but matches nothing
                // reaches this Info entry, and the method still returns null.
                LocalEventLog.Instance.Add(LocalEventType.Info, "Unknown Overlay Type: " + typeName);
            }

            return element;
        }
    }
}
