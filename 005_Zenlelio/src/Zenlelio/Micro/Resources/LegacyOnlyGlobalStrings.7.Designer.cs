namespace Zenlelio.Micro.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class LegacyOnlyGlobalStrings {
        
        /// <summary>
        ///   center y in pixel coordinates of referred object.
        /// </summary>
        internal static string Feature_CenterY {
            get {
                return ResourceManager.GetString("Feature_CenterY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   center y in pixel coordinates of referred object.
        /// </summary>
        internal static string Feature_CenterY1 {
            get {
                return ResourceManager.GetString("Feature_CenterY1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   center y in physical coordinates of referred object.
        /// </summary>
        internal static string Feature_CenterYP {
            get {
                return ResourceManager.GetString("Feature_CenterYP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   center y in physical coordinates of referred object.
        /// </summary>
        internal static string Feature_CenterYP1 {
            get {
                return ResourceManager.GetString("Feature_CenterYP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred object without holes.
        /// </summary>
        internal static string Feature_ChildrenArea {
            get {
                return ResourceManager.GetString("Feature_ChildrenArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred object without holes.
        /// </summary>
        internal static string Feature_ChildrenArea1 {
            get {
                return ResourceManager.GetString("Feature_ChildrenArea1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred object without holes.
        /// </summary>
        internal static string Feature_ChildrenArea100 {
            get {
                return ResourceManager.GetString("Feature_ChildrenArea100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of holes in the referred object.
        /// </summary>
        internal static string Feature_ChildrenCount {
            get {
                return ResourceManager.GetString("Feature_ChildrenCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of pixel lines that lie totally inside the referred objec
        ///t in x direction.
        /// </summary>
        internal static string Feature_ChordXCount {
            get {
                return ResourceManager.GetString("Feature_ChordXCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   maximum line segment in x direction in physical units of object 
        ///[ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordXMax {
            get {
                return ResourceManager.GetString("Feature_ChordXMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ELEMENT_ID is optional
        ///mean of the line segments in x direction in physical units of obje
        ///ct [ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordXMean {
            get {
                return ResourceManager.GetString("Feature_ChordXMean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   minimum line segment in x direction in physical units of object 
        ///[ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordXMin {
            get {
                return ResourceManager.GetString("Feature_ChordXMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ELEMENT_ID is optional
        ///standard deviation of the line segments in x direction in physica
        ///l units of object [ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordXStd {
            get {
                return ResourceManager.GetString("Feature_ChordXStd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of pixel lines that lie totally inside the referred objec
        ///t in y direction.
        /// </summary>
        internal static string Feature_ChordYCount {
            get {
                return ResourceManager.GetString("Feature_ChordYCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   maximum line segment in y direction in physical units of object 
        ///[ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordYMax {
            get {
                return ResourceManager.GetString("Feature_ChordYMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   mean of the line segments in y direction in physical units of ob
        ///ject [ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordYMean {
            get {
                return ResourceManager.GetString("Feature_ChordYMean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   minimum line segment in y direction in physical units of object 
        ///[ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordYMin {
            get {
                return ResourceManager.GetString("Feature_ChordYMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   standard deviation of the line segments in y direction in physic
        ///al units of object [ELEMENT_ID].
        /// </summary>
        internal static string Feature_ChordYStd {
            get {
                return ResourceManager.GetString("Feature_ChordYStd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   circularity of referred object.
        /// </summary>
        internal static string Feature_Circularity {
            get {
                return ResourceManager.GetString("Feature_Circularity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   circularity in physical coordinates of referred object.
        /// </summary>
        internal static string Feature_CircularityP {
            get {
                return ResourceManager.GetString("Feature_CircularityP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The color of the region referred to by index REGION_ID.
        /// </summary>
        internal static string Feature_ClassColor {
            get {
                return ResourceManager.GetString("Feature_ClassColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the color name of the class of the name of the referred object.
        /// </summary>
        internal static string Feature_ClassColorName {
            get {
                return ResourceManager.GetString("Feature_ClassColorName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the class ID of the class of the name of the referred object.
        /// </summary>
        internal static string Feature_ClassID {
            get {
                return ResourceManager.GetString("Feature_ClassID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the class name of the referred object.
        /// </summary>
        internal static string Feature_ClassName {
            get {
                return ResourceManager.GetString("Feature_ClassName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Calculates the class name of the receiver&apos;s parent.
        /// </summary>
        internal static string Feature_ClassNameParent {
            get {
                return ResourceManager.GetString("Feature_ClassNameParent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   color of RGB image.
        /// </summary>
        internal static string Feature_Color {
            get {
                return ResourceManager.GetString("Feature_Color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   compactness of referred object.
        /// </summary>
        internal static string Feature_Compactness {
            get {
                return ResourceManager.GetString("Feature_Compactness", resourceCulture);
            }
        }
        
        /// <summary>
        ///   convexity of referred object.
        /// </summary>
        internal static string Feature_Convexity {
            get {
                return ResourceManager.GetString("Feature_Convexity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   coordinates of the region in x direction.
        /// </summary>
        internal static string Feature_CoordinatesX {
            get {
                return ResourceManager.GetString("Feature_CoordinatesX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   coordinates of the region in y direction.
        /// </summary>
        internal static string Feature_CoordinatesY {
            get {
                return ResourceManager.GetString("Feature_CoordinatesY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   x coordinate of the pixel with the referred index.
        /// </summary>
        internal static string Feature_CoordinateX {
            get {
                return ResourceManager.GetString("Feature_CoordinateX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   y coordinate of the pixel with the referred index.
        /// </summary>
        internal static string Feature_CoordinateY {
            get {
                return ResourceManager.GetString("Feature_CoordinateY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area size in physical units of a copy of the outer bounding rect
        ///angle around the object.
        /// </summary>
        internal static string Feature_CopyRingArea {
            get {
                return ResourceManager.GetString("Feature_CopyRingArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area size in physical units of a copy of the outer bounding rect
        ///angle around the object.
        /// </summary>
        internal static string Feature_CopyRingArea1 {
            get {
                return ResourceManager.GetString("Feature_CopyRingArea1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of events in copy-ring
        ///The copy-ring is an outer bounding rectangle which is shifted efo 
        ///pixels beyond the borders of the ROI. DISTANCE sets the number of 
        ///shifts by efo.
        /// </summary>
        internal static string Feature_CopyRingEventCount {
            get {
                return ResourceManager.GetString("Feature_CopyRingEventCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   intensity mean of the intensities in Red channel from all pixels
        ///for the object in a copy of the outer bounding rectangle.
        /// </summary>
        internal static string Feature_CopyRingIntensityMean1 {
            get {
                return ResourceManager.GetString("Feature_CopyRingIntensityMean1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   intensity mean of the intensities in Green channel from all pixe
        ///ls for the object in the referred outer bounding rectangle.
        /// </summary>
        internal static string Feature_CopyRingIntensityMean2 {
            get {
                return ResourceManager.GetString("Feature_CopyRingIntensityMean2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   intensity mean of the intensities in Blue channel from all pixel
        ///s for the object in the outer bounding rectangle.
        /// </summary>
        internal static string Feature_CopyRingIntensityMean3 {
            get {
                return ResourceManager.GetString("Feature_CopyRingIntensityMean3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   count of regions inside one square millimeter area.
        /// </summary>
        internal static string Feature_CountPerSquareMillimeter {
            get {
                return ResourceManager.GetString("Feature_CountPerSquareMillimeter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of a circle with the same physical area as the referred
        ///object.
        /// </summary>
        internal static string Feature_Diameter {
            get {
                return ResourceManager.GetString("Feature_Diameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of a circle with the same physical area as the referred
        ///object.
        /// </summary>
        internal static string Feature_Diameter1 {
            get {
                return ResourceManager.GetString("Feature_Diameter1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of a circle with the same physical area as the referred
        ///object without holes.
        /// </summary>
        internal static string Feature_DiameterF {
            get {
                return ResourceManager.GetString("Feature_DiameterF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of a circle with the same physical area as the referred
        ///object without holes.
        /// </summary>
        internal static string Feature_DiameterF1 {
            get {
                return ResourceManager.GetString("Feature_DiameterF1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of the referred object in physical units measured by th
        ///e LSC algorithm
        ///LSC = largest square convolution
        /// </summary>
        internal static string Feature_DiameterLsc1 {
            get {
                return ResourceManager.GetString("Feature_DiameterLsc1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   martin diameter of the referred object in physical units in x di
        ///rection.
        /// </summary>
        internal static string Feature_DiameterMartinX {
            get {
                return ResourceManager.GetString("Feature_DiameterMartinX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   martin diameter of the referred object in physical units in y di
        ///rection.
        /// </summary>
        internal static string Feature_DiameterMartinY {
            get {
                return ResourceManager.GetString("Feature_DiameterMartinY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of the referred object in pixel units measured by the M
        ///IC algorithm.
        /// </summary>
        internal static string Feature_DiameterMic {
            get {
                return ResourceManager.GetString("Feature_DiameterMic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   diameter of the referred object in pixel units measured by the M
        ///IC algorithm.
        /// </summary>
        internal static string Feature_DiameterMic1 {
            get {
                return ResourceManager.GetString("Feature_DiameterMic1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_Distance {
            get {
                return ResourceManager.GetString("Feature_Distance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_Distance1 {
            get {
                return ResourceManager.GetString("Feature_Distance1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame in pixels.
        /// </summary>
        internal static string Feature_DistanceBorder {
            get {
                return ResourceManager.GetString("Feature_DistanceBorder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame in pixels.
        /// </summary>
        internal static string Feature_DistanceBorder1 {
            get {
                return ResourceManager.GetString("Feature_DistanceBorder1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceBottom {
            get {
                return ResourceManager.GetString("Feature_DistanceBottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceBottom1 {
            get {
                return ResourceManager.GetString("Feature_DistanceBottom1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceLeft {
            get {
                return ResourceManager.GetString("Feature_DistanceLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceLeft1 {
            get {
                return ResourceManager.GetString("Feature_DistanceLeft1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceRight {
            get {
                return ResourceManager.GetString("Feature_DistanceRight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceRight1 {
            get {
                return ResourceManager.GetString("Feature_DistanceRight1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distances respecitve coordinates of regions.
        /// </summary>
        internal static string Feature_Distances {
            get {
                return ResourceManager.GetString("Feature_Distances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distances respecitve coordinates of regions.
        /// </summary>
        internal static string Feature_Distances1 {
            get {
                return ResourceManager.GetString("Feature_Distances1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceTop {
            get {
                return ResourceManager.GetString("Feature_DistanceTop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   distance from border of frame.
        /// </summary>
        internal static string Feature_DistanceTop1 {
            get {
                return ResourceManager.GetString("Feature_DistanceTop1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all boolean regions within a given result.
        /// </summary>
        internal static string Feature_DrawBoolean {
            get {
                return ResourceManager.GetString("Feature_DrawBoolean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the outer bounding urectangle of given object will be drawn.
        /// </summary>
        internal static string Feature_DrawBoundingRectangle {
            get {
                return ResourceManager.GetString("Feature_DrawBoundingRectangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws the center of the bounding rectangle of referred region.
        /// </summary>
        internal static string Feature_DrawCenter {
            get {
                return ResourceManager.GetString("Feature_DrawCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all date time regions within a given result.
        /// </summary>
        internal static string Feature_DrawDateTime {
            get {
                return ResourceManager.GetString("Feature_DrawDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws a circle with the same area size of referred object in the
        ///center of the referred object and its diameter.
        /// </summary>
        internal static string Feature_DrawDiameter {
            get {
                return ResourceManager.GetString("Feature_DrawDiameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws maximal feret diameter of referred object.
        /// </summary>
        internal static string Feature_DrawFeretMax {
            get {
                return ResourceManager.GetString("Feature_DrawFeretMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws minimal feret diameter of referred object.
        /// </summary>
        internal static string Feature_DrawFeretMin {
            get {
                return ResourceManager.GetString("Feature_DrawFeretMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all float regions within a given result.
        /// </summary>
        internal static string Feature_DrawFloat {
            get {
                return ResourceManager.GetString("Feature_DrawFloat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws the generated fourier polygon of the referred object.
        /// </summary>
        internal static string Feature_DrawFourierPolygon {
            get {
                return ResourceManager.GetString("Feature_DrawFourierPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all integer regions within a given result.
        /// </summary>
        internal static string Feature_DrawInteger {
            get {
                return ResourceManager.GetString("Feature_DrawInteger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   New in Axio Vision Release 4.6
        ///draws the calculated bounding octangle.
        /// </summary>
        internal static string Feature_DrawOctangle {
            get {
                return ResourceManager.GetString("Feature_DrawOctangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the oriented rectangle of given object will be drawn.
        /// </summary>
        internal static string Feature_DrawOrientedRectangle {
            get {
                return ResourceManager.GetString("Feature_DrawOrientedRectangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   New in Axio Vision Release 4.6
        ///draws the calculated bounding polygon.
        /// </summary>
        internal static string Feature_DrawOuterBoundingPolygon {
            get {
                return ResourceManager.GetString("Feature_DrawOuterBoundingPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws the generated polygon of the referred object.
        /// </summary>
        internal static string Feature_DrawPolygon {
            get {
                return ResourceManager.GetString("Feature_DrawPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all boolean regions.
        /// </summary>
        internal static string Feature_DrawRegionsBoolean {
            get {
                return ResourceManager.GetString("Feature_DrawRegionsBoolean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all date time regions.
        /// </summary>
        internal static string Feature_DrawRegionsDateTime {
            get {
                return ResourceManager.GetString("Feature_DrawRegionsDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all float regions.
        /// </summary>
        internal static string Feature_DrawRegionsFloat {
            get {
                return ResourceManager.GetString("Feature_DrawRegionsFloat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all integer regions.
        /// </summary>
        internal static string Feature_DrawRegionsInteger {
            get {
                return ResourceManager.GetString("Feature_DrawRegionsInteger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all text regions.
        /// </summary>
        internal static string Feature_DrawRegionsText {
            get {
                return ResourceManager.GetString("Feature_DrawRegionsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all time span regions.
        /// </summary>
        internal static string Feature_DrawRegionsTimeSpan {
            get {
                return ResourceManager.GetString("Feature_DrawRegionsTimeSpan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   displays the calculated test diameter.
        /// </summary>
        internal static string Feature_DrawTestDiameter {
            get {
                return ResourceManager.GetString("Feature_DrawTestDiameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all text regions within a given result.
        /// </summary>
        internal static string Feature_DrawText {
            get {
                return ResourceManager.GetString("Feature_DrawText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   draws all time span regions within a given result.
        /// </summary>
        internal static string Feature_DrawTimeSpan {
            get {
                return ResourceManager.GetString("Feature_DrawTimeSpan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ID of the region which is measured.
        ///ELEMENT_ID is optional.
        /// </summary>
        internal static string Feature_ElementID {
            get {
                return ResourceManager.GetString("Feature_ElementID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of short radius of the ellipse that has the same orientati
        ///on of main axis and the same center as the referred object.
        /// </summary>
        internal static string Feature_EllipseAngle {
            get {
                return ResourceManager.GetString("Feature_EllipseAngle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of short radius of the ellipse that has the same orientati
        ///on of main axis and the same center as the referred object.
        /// </summary>
        internal static string Feature_EllipseAngle1 {
            get {
                return ResourceManager.GetString("Feature_EllipseAngle1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of short radius in physical coordinates of the ellipse tha
        ///t has the same orientation of main axis and the same center as the
        ///referred object.
        /// </summary>
        internal static string Feature_EllipseAngleP {
            get {
                return ResourceManager.GetString("Feature_EllipseAngleP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of short radius in physical coordinates of the ellipse tha
        ///t has the same orientation of main axis and the same center as the
        ///referred object.
        /// </summary>
        internal static string Feature_EllipseAngleP1 {
            get {
                return ResourceManager.GetString("Feature_EllipseAngleP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of major axis of the ellipse that has the same orientatio
        ///n of main axis and the same center as the referred object.
        /// </summary>
        internal static string Feature_EllipseMajor {
            get {
                return ResourceManager.GetString("Feature_EllipseMajor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of major axis of the ellipse that has the same orientatio
        ///n of main axis and the same center as the referred object.
        /// </summary>
        internal static string Feature_EllipseMajor1 {
            get {
                return ResourceManager.GetString("Feature_EllipseMajor1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of major axis in physical coordinates of the ellipse that
        /// has the same orientation of main axis and the same center as the 
        ///referred object.
        /// </summary>
        internal static string Feature_EllipseMajorP {
            get {
                return ResourceManager.GetString("Feature_EllipseMajorP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of major axis in physical coordinates of the ellipse that
        /// has the same orientation of main axis and the same center as the 
        ///referred object.
        /// </summary>
        internal static string Feature_EllipseMajorP1 {
            get {
                return ResourceManager.GetString("Feature_EllipseMajorP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of short axis of the ellipse that has the same orientatio
        ///n of main axis and the same center as the referred object.
        /// </summary>
        internal static string Feature_EllipseMinor {
            get {
                return ResourceManager.GetString("Feature_EllipseMinor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of short axis of the ellipse that has the same orientatio
        ///n of main axis and the same center as the referred object.
        /// </summary>
        internal static string Feature_EllipseMinor1 {
            get {
                return ResourceManager.GetString("Feature_EllipseMinor1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of short axis in physical coordinates of the ellipse that
        /// has the same orientation of main axis and the same center as the 
        ///referred object.
        /// </summary>
        internal static string Feature_EllipseMinorP {
            get {
                return ResourceManager.GetString("Feature_EllipseMinorP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of short axis in physical coordinates of the ellipse that
        /// has the same orientation of main axis and the same center as the 
        ///referred object.
        /// </summary>
        internal static string Feature_EllipseMinorP1 {
            get {
                return ResourceManager.GetString("Feature_EllipseMinorP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   exposure time in seconds of referred image.
        /// </summary>
        internal static string Feature_ExposureTime {
            get {
                return ResourceManager.GetString("Feature_ExposureTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the longest distance between two points of the outer 
        ///polygon of an object.
        /// </summary>
        internal static string Feature_FeretMax {
            get {
                return ResourceManager.GetString("Feature_FeretMax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the longest distance between two points of the outer 
        ///polygon of an object.
        /// </summary>
        internal static string Feature_FeretMax1 {
            get {
                return ResourceManager.GetString("Feature_FeretMax1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of the longest distance in mathematical degrees between tw
        ///o points observed in one object.
        /// </summary>
        internal static string Feature_FeretMaxAngle {
            get {
                return ResourceManager.GetString("Feature_FeretMaxAngle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of the longest distance in mathematical degrees between tw
        ///o points observed in one object.
        /// </summary>
        internal static string Feature_FeretMaxAngle1 {
            get {
                return ResourceManager.GetString("Feature_FeretMaxAngle1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of the longest distance in mathematical degrees between tw
        ///o points observed in one object.
        /// </summary>
        internal static string Feature_FeretMaxAngleP {
            get {
                return ResourceManager.GetString("Feature_FeretMaxAngleP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   angle of the longest distance in mathematical degrees between tw
        ///o points observed in one object.
        /// </summary>
        internal static string Feature_FeretMaxAngleP1 {
            get {
                return ResourceManager.GetString("Feature_FeretMaxAngleP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the longest distance between two points of the outer 
        ///polygon of the object.
        /// </summary>
        internal static string Feature_FeretMaxP {
            get {
                return ResourceManager.GetString("Feature_FeretMaxP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the longest distance between two points of the outer 
        ///polygon of the object.
        /// </summary>
        internal static string Feature_FeretMaxP1 {
            get {
                return ResourceManager.GetString("Feature_FeretMaxP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter parallel to the orientatio
        ///n angle of the longest distance line.
        /// </summary>
        internal static string Feature_FeretMin {
            get {
                return ResourceManager.GetString("Feature_FeretMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter parallel to the orientatio
        ///n angle of the longest distance line.
        /// </summary>
        internal static string Feature_FeretMin1 {
            get {
                return ResourceManager.GetString("Feature_FeretMin1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the orientation angle of the minimal feret diameter i
        ///n mathematical degrees.
        /// </summary>
        internal static string Feature_FeretMinAngle {
            get {
                return ResourceManager.GetString("Feature_FeretMinAngle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the orientation angle of the minimal feret diameter i
        ///n mathematical degrees.
        /// </summary>
        internal static string Feature_FeretMinAngle1 {
            get {
                return ResourceManager.GetString("Feature_FeretMinAngle1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the orientation angle in physical coordinates of the 
        ///minimal feret diameter in mathematical degrees.
        /// </summary>
        internal static string Feature_FeretMinAngleP {
            get {
                return ResourceManager.GetString("Feature_FeretMinAngleP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the orientation angle in physical coordinates of the 
        ///minimal feret diameter in mathematical degrees.
        /// </summary>
        internal static string Feature_FeretMinAngleP1 {
            get {
                return ResourceManager.GetString("Feature_FeretMinAngleP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter in physical coordinates pa
        ///rallel to the orientation angle of the longest distance line.
        /// </summary>
        internal static string Feature_FeretMinP {
            get {
                return ResourceManager.GetString("Feature_FeretMinP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter in physical coordinates pa
        ///rallel to the orientation angle of the longest distance line.
        /// </summary>
        internal static string Feature_FeretMinP1 {
            get {
                return ResourceManager.GetString("Feature_FeretMinP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter perpendicular to the orien
        ///tation angle of the longest distance line.
        /// </summary>
        internal static string Feature_FeretMinV {
            get {
                return ResourceManager.GetString("Feature_FeretMinV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter perpendicular to the orien
        ///tation angle of the longest distance line.
        /// </summary>
        internal static string Feature_FeretMinV1 {
            get {
                return ResourceManager.GetString("Feature_FeretMinV1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter in physical coordinates pe
        ///rpendicular to the orientation angle f the longest distance line.
        /// </summary>
        internal static string Feature_FeretMinVP {
            get {
                return ResourceManager.GetString("Feature_FeretMinVP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   calculates the minimal feret diameter in physical coordinates pe
        ///rpendicular to the orientation angle f the longest distance line.
        /// </summary>
        internal static string Feature_FeretMinVP1 {
            get {
                return ResourceManager.GetString("Feature_FeretMinVP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ratio of feret max and feret min.
        /// </summary>
        internal static string Feature_FeretRatio {
            get {
                return ResourceManager.GetString("Feature_FeretRatio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of fibre of referred object.
        /// </summary>
        internal static string Feature_FibreLength {
            get {
                return ResourceManager.GetString("Feature_FibreLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   length of fibre of referred object.
        /// </summary>
        internal static string Feature_FibreLength1 {
            get {
                return ResourceManager.GetString("Feature_FibreLength1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   fill factor of referred object.
        /// </summary>
        internal static string Feature_FillFactor {
            get {
                return ResourceManager.GetString("Feature_FillFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   first point of referred object.
        /// </summary>
        internal static string Feature_FirstPoint {
            get {
                return ResourceManager.GetString("Feature_FirstPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   form circle of referred object.
        /// </summary>
        internal static string Feature_FormCircle {
            get {
                return ResourceManager.GetString("Feature_FormCircle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred frame of frames.
        /// </summary>
        internal static string Feature_Frame1Area {
            get {
                return ResourceManager.GetString("Feature_Frame1Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred frame of frames.
        /// </summary>
        internal static string Feature_Frame1Area1 {
            get {
                return ResourceManager.GetString("Feature_Frame1Area1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred frame of frames.
        /// </summary>
        internal static string Feature_Frame1Area100 {
            get {
                return ResourceManager.GetString("Feature_Frame1Area100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bounding box bottom in physical units of referred frame of frame
        ///s.
        /// </summary>
        internal static string Feature_Frame1BoundBottom1 {
            get {
                return ResourceManager.GetString("Feature_Frame1BoundBottom1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bounding box height in physical units of referred frame of frame
        ///s.
        /// </summary>
        internal static string Feature_Frame1BoundHeight1 {
            get {
                return ResourceManager.GetString("Feature_Frame1BoundHeight1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bounding box left in physical units of referred frame of frames.
        /// </summary>
        internal static string Feature_Frame1BoundLeft1 {
            get {
                return ResourceManager.GetString("Feature_Frame1BoundLeft1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bounding box right in physical units of referred frame of frames
        ///.
        /// </summary>
        internal static string Feature_Frame1BoundRight1 {
            get {
                return ResourceManager.GetString("Feature_Frame1BoundRight1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bounding box top in physical units of referred frame of frames.
        /// </summary>
        internal static string Feature_Frame1BoundTop1 {
            get {
                return ResourceManager.GetString("Feature_Frame1BoundTop1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   bounding box width in physical units of referred frame of frames
        ///.
        /// </summary>
        internal static string Feature_Frame1BoundWidth1 {
            get {
                return ResourceManager.GetString("Feature_Frame1BoundWidth1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of frames of frames selection.
        /// </summary>
        internal static string Feature_Frame1Count {
            get {
                return ResourceManager.GetString("Feature_Frame1Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   value of overwritten frame attribute according to index [FRAME_X
        ///INDEX].
        /// </summary>
        internal static string Feature_Frame1Index {
            get {
                return ResourceManager.GetString("Feature_Frame1Index", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred frame.
        /// </summary>
        internal static string Feature_FrameArea {
            get {
                return ResourceManager.GetString("Feature_FrameArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   area in physical units of referred frame.
        /// </summary>
        internal static string Feature_FrameArea1 {
            get {
                return ResourceManager.GetString("Feature_FrameArea1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the x,y pixel coordinates of the calculated bounding polygo
        ///n.
        /// </summary>
        internal static string Feature_GetBoundingPolygon {
            get {
                return ResourceManager.GetString("Feature_GetBoundingPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the x,y pixel coordinates of the generated fourier polygon.
        /// </summary>
        internal static string Feature_GetFourierPolygon {
            get {
                return ResourceManager.GetString("Feature_GetFourierPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the x,y coordinates in physical units of the calculated bou
        ///nding octangle.
        /// </summary>
        internal static string Feature_GetOctangle {
            get {
                return ResourceManager.GetString("Feature_GetOctangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets xy-coordinates in physical units of the oriented rectangle.
        /// </summary>
        internal static string Feature_GetOrientedRectangle {
            get {
                return ResourceManager.GetString("Feature_GetOrientedRectangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the x,y physical coordinates of the calculated bounding pol
        ///ygon.
        /// </summary>
        internal static string Feature_GetOrientedRectangle1 {
            get {
                return ResourceManager.GetString("Feature_GetOrientedRectangle1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the x,y physical coordinates of the calculated bounding pol
        ///ygon.
        /// </summary>
        internal static string Feature_GetOuterBoundingPolygon {
            get {
                return ResourceManager.GetString("Feature_GetOuterBoundingPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets xy-coordinates in physical units of the bounding rectangle 
        ///area of a region in the corresponding frame of the referred index
        ///.
        /// </summary>
        internal static string Feature_GetOuterRectangle {
            get {
                return ResourceManager.GetString("Feature_GetOuterRectangle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the x,y pixel coordinates of the generated polygon.
        /// </summary>
        internal static string Feature_GetPolygon {
            get {
                return ResourceManager.GetString("Feature_GetPolygon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the bit value of the region at pixel position referred by x
        ///, y.
        /// </summary>
        internal static string Feature_GetRegionBit {
            get {
                return ResourceManager.GetString("Feature_GetRegionBit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets the value of the region at pixel position referred by x, y.
        /// </summary>
        internal static string Feature_GetRegionValue {
            get {
                return ResourceManager.GetString("Feature_GetRegionValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets x chord objects in x direction.
        /// </summary>
        internal static string Feature_GetXChords {
            get {
                return ResourceManager.GetString("Feature_GetXChords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   gets y chord objects in x direction.
        /// </summary>
        internal static string Feature_GetYChords {
            get {
                return ResourceManager.GetString("Feature_GetYChords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   grain size of the object according to the ASTM. (E 112 -13 Stand
        ///ard Test Methods for Determining Average Grain Size / Article 9.1.
        /// </summary>
        internal static string Feature_GrainSizeNumber {
            get {
                return ResourceManager.GetString("Feature_GrainSizeNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///uniform distribution.
        /// </summary>
        internal static string Feature_Haralick01 {
            get {
                return ResourceManager.GetString("Feature_Haralick01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 8.97e22.
        /// </summary>
        internal static string Feature_Haralick01Range {
            get {
                return ResourceManager.GetString("Feature_Haralick01Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///symmetry.
        /// </summary>
        internal static string Feature_Haralick02 {
            get {
                return ResourceManager.GetString("Feature_Haralick02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 7.33e20.
        /// </summary>
        internal static string Feature_Haralick02Range {
            get {
                return ResourceManager.GetString("Feature_Haralick02Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973), li
        ///near dependence.
        /// </summary>
        internal static string Feature_Haralick03 {
            get {
                return ResourceManager.GetString("Feature_Haralick03", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.31e10.
        /// </summary>
        internal static string Feature_Haralick03Range {
            get {
                return ResourceManager.GetString("Feature_Haralick03Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///contrast.
        /// </summary>
        internal static string Feature_Haralick04 {
            get {
                return ResourceManager.GetString("Feature_Haralick04", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.16e7.
        /// </summary>
        internal static string Feature_Haralick04Range {
            get {
                return ResourceManager.GetString("Feature_Haralick04Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///sum of inverse differences.
        /// </summary>
        internal static string Feature_Haralick05 {
            get {
                return ResourceManager.GetString("Feature_Haralick05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 7.48e2.
        /// </summary>
        internal static string Feature_Haralick05Range {
            get {
                return ResourceManager.GetString("Feature_Haralick05Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///entropy.
        /// </summary>
        internal static string Feature_Haralick06 {
            get {
                return ResourceManager.GetString("Feature_Haralick06", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.36e2.
        /// </summary>
        internal static string Feature_Haralick06Range {
            get {
                return ResourceManager.GetString("Feature_Haralick06Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///variance.
        /// </summary>
        internal static string Feature_Haralick07 {
            get {
                return ResourceManager.GetString("Feature_Haralick07", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.31e10.
        /// </summary>
        internal static string Feature_Haralick07Range {
            get {
                return ResourceManager.GetString("Feature_Haralick07Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///sum average.
        /// </summary>
        internal static string Feature_Haralick08 {
            get {
                return ResourceManager.GetString("Feature_Haralick08", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.33e8.
        /// </summary>
        internal static string Feature_Haralick08Range {
            get {
                return ResourceManager.GetString("Feature_Haralick08Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///sum entropy.
        /// </summary>
        internal static string Feature_Haralick09 {
            get {
                return ResourceManager.GetString("Feature_Haralick09", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.11e2.
        /// </summary>
        internal static string Feature_Haralick09Range {
            get {
                return ResourceManager.GetString("Feature_Haralick09Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973), di
        ///fference variance.
        /// </summary>
        internal static string Feature_Haralick10 {
            get {
                return ResourceManager.GetString("Feature_Haralick10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.73e8.
        /// </summary>
        internal static string Feature_Haralick10Range {
            get {
                return ResourceManager.GetString("Feature_Haralick10Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///difference entropy.
        /// </summary>
        internal static string Feature_Haralick11 {
            get {
                return ResourceManager.GetString("Feature_Haralick11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 6.98e1.
        /// </summary>
        internal static string Feature_Haralick11Range {
            get {
                return ResourceManager.GetString("Feature_Haralick11Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///information correlation 1.
        /// </summary>
        internal static string Feature_Haralick12 {
            get {
                return ResourceManager.GetString("Feature_Haralick12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   max: 1.83.
        /// </summary>
        internal static string Feature_Haralick12Range {
            get {
                return ResourceManager.GetString("Feature_Haralick12Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///information correlation 2.
        /// </summary>
        internal static string Feature_Haralick13 {
            get {
                return ResourceManager.GetString("Feature_Haralick13", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FIX: range unknown.
        /// </summary>
        internal static string Feature_Haralick13Range {
            get {
                return ResourceManager.GetString("Feature_Haralick13Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Haralick Feature after Haralick, Shangmugam, Dinstein (1973),
        ///maximum correlation.
        /// </summary>
        internal static string Feature_Haralick14 {
            get {
                return ResourceManager.GetString("Feature_Haralick14", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FIX: range unknown.
        /// </summary>
        internal static string Feature_Haralick14Range {
            get {
                return ResourceManager.GetString("Feature_Haralick14Range", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of holes in the image.
        /// </summary>
        internal static string Feature_HoleCount {
            get {
                return ResourceManager.GetString("Feature_HoleCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ID of referred object.
        /// </summary>
        internal static string Feature_ID {
            get {
                return ResourceManager.GetString("Feature_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the DateTime the picture was acquired.
        /// </summary>
        internal static string Feature_ImageAcquisitionTime {
            get {
                return ResourceManager.GetString("Feature_ImageAcquisitionTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name of channel of referred image.
        /// </summary>
        internal static string Feature_ImageChannelName {
            get {
                return ResourceManager.GetString("Feature_ImageChannelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   depth of focus of referred image.
        /// </summary>
        internal static string Feature_ImageDepthOfFocus {
            get {
                return ResourceManager.GetString("Feature_ImageDepthOfFocus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name of document of referred image.
        /// </summary>
        internal static string Feature_ImageDocumentName {
            get {
                return ResourceManager.GetString("Feature_ImageDocumentName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   focus position of referred image.
        /// </summary>
        internal static string Feature_ImageFocusPosition {
            get {
                return ResourceManager.GetString("Feature_ImageFocusPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   height of allocated memory of referred image in pixel.
        /// </summary>
        internal static string Feature_ImageHeight {
            get {
                return ResourceManager.GetString("Feature_ImageHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   height of allocated memory of referred image in pixel.
        /// </summary>
        internal static string Feature_ImageHeight1 {
            get {
                return ResourceManager.GetString("Feature_ImageHeight1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   index of block of referred image.
        /// </summary>
        internal static string Feature_ImageIndexBlock {
            get {
                return ResourceManager.GetString("Feature_ImageIndexBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   index of channel of referred image.
        /// </summary>
        internal static string Feature_ImageIndexChannel {
            get {
                return ResourceManager.GetString("Feature_ImageIndexChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   index of position of referred image.
        /// </summary>
        internal static string Feature_ImageIndexPosition {
            get {
                return ResourceManager.GetString("Feature_ImageIndexPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   index of scene of referred image.
        /// </summary>
        internal static string Feature_ImageIndexScene {
            get {
                return ResourceManager.GetString("Feature_ImageIndexScene", resourceCulture);
            }
        }
        
        /// <summary>
        ///   index of time of referred image.
        /// </summary>
        internal static string Feature_ImageIndexTime {
            get {
                return ResourceManager.GetString("Feature_ImageIndexTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   index of z of referred image.
        /// </summary>
        internal static string Feature_ImageIndexZ {
            get {
                return ResourceManager.GetString("Feature_ImageIndexZ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   the last file write time.
        /// </summary>
        internal static string Feature_ImageLastWriteTime {
            get {
                return ResourceManager.GetString("Feature_ImageLastWriteTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   number of channel of multi channel image of referred image.
        /// </summary>
        internal static string Feature_ImageMultiChannelIndex {
            get {
                return ResourceManager.GetString("Feature_ImageMultiChannelIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name of channel of multi channel image of referred image.
        /// </summary>
        internal static string Feature_ImageMultiChannelName {
            get {
                return ResourceManager.GetString("Feature_ImageMultiChannelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   offset in physical units of the calculated position of the refer
        ///red image in x direction in reference to the calculated position o
        ///f the referred parent image.
        /// </summary>
        internal static string Feature_ImageOffsetX {
            get {
                return ResourceManager.GetString("Feature_ImageOffsetX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   offset in physical units of the calculated position of the refer
        ///red image in x direction in reference to the calculated position o
        ///f the referred parent image.
        /// </summary>
        internal static string Feature_ImageOffsetX1 {
            get {
                return ResourceManager.GetString("Feature_ImageOffsetX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   offset in physical units of the calculated position of the refer
        ///red image in y direction in reference to the calculated position o
        ///f the referred parent image.
        /// </summary>
        internal static string Feature_ImageOffsetY {
            get {
                return ResourceManager.GetString("Feature_ImageOffsetY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   offset in physical units of the calculated position of the refer
        ///red image in y direction in reference to the calculated position o
        ///f the referred parent image.
        /// </summary>
        internal static string Feature_ImageOffsetY1 {
            get {
                return ResourceManager.GetString("Feature_ImageOffsetY1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   relative time of referred block image.
        /// </summary>
        internal static string Feature_ImageRelativeTime {
            get {
                return ResourceManager.GetString("Feature_ImageRelativeTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   relative time of referred block image.
        /// </summary>
        internal static string Feature_ImageRelativeTime1 {
            get {
                return ResourceManager.GetString("Feature_ImageRelativeTime1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   relative time of referred block image.
        /// </summary>
        internal static string Feature_ImageRelativeTime2 {
            get {
                return ResourceManager.GetString("Feature_ImageRelativeTime2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   relative time of referred block image.
        /// </summary>
        internal static string Feature_ImageRelativeTime3 {
            get {
                return ResourceManager.GetString("Feature_ImageRelativeTime3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   relative time of referred block image.
        /// </summary>
        internal static string Feature_ImageRelativeTime4 {
            get {
                return ResourceManager.GetString("Feature_ImageRelativeTime4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   relative focus position of referred image.
        /// </summary>
        internal static string Feature_ImageRelFocusPosition {
            get {
                return ResourceManager.GetString("Feature_ImageRelFocusPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   scale in x direction.
        /// </summary>
        internal static string Feature_ImageScaleX {
            get {
                return ResourceManager.GetString("Feature_ImageScaleX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   scale in y direction.
        /// </summary>
        internal static string Feature_ImageScaleY {
            get {
                return ResourceManager.GetString("Feature_ImageScaleY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name of column of referred image.
        /// </summary>
        internal static string Feature_ImageSceneColumn {
            get {
                return ResourceManager.GetString("Feature_ImageSceneColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name of scene container of referred image.
        /// </summary>
        internal static string Feature_ImageSceneContainerName {
            get {
                return ResourceManager.GetString("Feature_ImageSceneContainerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   name of scene container of referred image.
        /// </summary>
        internal static string Feature_ImageSceneName {
            get {
                return ResourceManager.GetString("Feature_ImageSceneName", resourceCulture);
            }
        }
    }
}
