/*
 * Adds a bounding-box area feature to Measure2dGeometric as an extension method, returning 0 when
 * no region is set and otherwise multiplying the right and bottom values returned by
 * GetBoundingRectangle.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Measurement
{
	[MeasurementModuleExtensionAttribute(false)]
	public static class Measure2dGeometricExtension1
	{
        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel2,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
        public static double BoundArea(this Measure2dGeometric meas)
        {
            Region2d reg = meas.Region;

            if (reg == null) {
                return 0;
            }

            int left, right, top, bottom;
            reg.GetBoundingRectangle(out left, out top, out right, out bottom);

            // Only the right and bottom outputs enter the product; left and top are not used.
            return right * bottom;
        }
	}
}
