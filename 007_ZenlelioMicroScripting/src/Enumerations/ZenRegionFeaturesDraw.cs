namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting names of the draw features of a Region class (FeatureModuleDraw names). Each member's name is
    /// the feature name that AddFeature hands to the analysis setting (ToString), so the members
    /// keep the spelling of the feature methods.
    /// </summary>
    public enum ZenRegionFeaturesDraw
    {
        DrawBoundingRectangle,
        DrawCenter,
        DrawDiameter,
        DrawFeretMax,
        DrawFeretMin,
        DrawOctangle,
        DrawOrientedRectangle,
        DrawOuterBoundingPolygon,
    }
}
