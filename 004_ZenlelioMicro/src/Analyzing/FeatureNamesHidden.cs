/*
 * Holds the read-only set of names that FeatureNamesGenerator.Append leaves out of its output. It
 * covers drawing, region, neighbour, helper-method, user text-block and particle-variable names.
 * It is one shared collection built once.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Analyzing
{
    internal static class FeatureNamesHidden
    {
        #region Properties

         /// <summary>
         /// Returns the shared wrapper. Contains on it uses the default string equality, which is
         /// ordinal and case-sensitive, so a name that differs only in case is not treated as
         /// hidden.
         /// </summary>
         internal static ReadOnlyCollection<string> Names
         {
            get { return namesHidden; }
         }

         /// <summary>
         /// Many names here also appear in the module lists, such as Angle, Number, Distance and
         /// every name in FeatureModuleDraw. Adding a name here removes it from generator output
         /// even when a module offers it. Removing one makes Append keep it.
         /// </summary>
         private static ReadOnlyCollection<string> namesHidden = new ReadOnlyCollection<string>(new string[]
         {	        
            "Acp",
            "AddCircle",
            "AddCircleP",
            "AddLine",
            "AddLineP",
            "AddNormal",
            "AddPoint",
            "AddPointP",
            "AddPolygon",
            "Angle",
            "Center1",
            "ClassNameParent",
            "Color",
            "CoordinatesX",
            "CoordinatesY",
            "CoordinateX",
            "CoordinateY",
            "IntensityMoment",
            "IntensityMoment1",
            "Distance",
            "Distance1",
            "Distances",
            "Distances1",
            "DrawBoolean",
            "DrawBoundingRectangle",
            "DrawCenter",
            "DrawDateTime",
            "DrawDiameter",
            "DrawFeretMax",
            "DrawFeretMin",
            "DrawRegionsFloat",
            "DrawRegionsInteger",
            "DrawFloat",
            "DrawFourierPolygon",
            "DrawInteger",
            "DrawOctangle",
            "DrawOrientedRectangle",
            "DrawOuterBoundingPolygon",
            "DrawPolygon",  
            "DrawText",
            "RegionsArea",
            "RegionsArea1",
            "RegionsCount",
            "RegionsIntensityMaximum",
            "RegionsIntensityMean",
            "RegionsIntensityMinimum",
            "RegionsIntensityStd",         
            "FirstPoint",
            "GetBoundingPolygon",
            "GetFourierPolygon",
            "GetOctangle",
            "GetOrientedRectangle",
            "GetOuterBoundingPolygon",
            "GetPolygon",
            "GetRegionBit",
            "GetRegionValue",
            "GetXChords",
            "GetYChords",
            "IsContourCCW",
            "MaximumPos",
            "MeanArg1",
            "MeanReg",
            "MinimumPos",
            "Moment",
            "Moment1",
            "NeighBorderLength0",
            "NeighClassCount",
            "NeighClassCount0",
            "NeighDistance",
            "NeighDistanceClass",
            "NeighHasRegClass",
            "NeighHasRegClass0",
            "NeighHasRegClassPara",
            "NeighHasRegClassPara0",
            "NeighRegCount0",
            "NeighRegCountClass",
            "NeighRegCountClass0",
            "NeighRegCountClassPara",
            "NeighRegCountClassPara0",
            "NeighRegionID",
            "NeighRelArea",
            "NeighRelArea0",
            "NeighRelBorderLength0",
            "Number",
            "SetRegionBit",
            "SetRegionValue",
            // measure textblocks
            "User0",
            "User1", 
            "User2", 
            "User3",
            // particle analysis parameters
            "Var0",
            "Var0Hack", 
            "Var1", 
            "Var2"
          });

          #endregion

    }
}
