/*
 * Names the viewer kinds as int values 0 to 60 with no gaps, grouped by family: basic views,
 * profile, histogram, mean ROI, kinetics, co-localization, unmixing, line and point scan,
 * selection, topography, ICS, a plain diagram and directory views. Each value is written out, so
 * moving a member keeps its number, while editing a number changes what every stored or exchanged
 * value means.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewer {
        
        /// <summary>
        /// Zero is also the value of an unassigned field of this type, so an uninitialized setting
        /// reads as eAimImageViewer1D.
        /// </summary>
        eAimImageViewer1D = 0,
        
        eAimImageViewer2D = 1,
        
        eAimImageViewer3D = 2,
        
        eAimImageViewerOrthogonalSections = 3,
        
        eAimImageViewerCut = 4,
        
        eAimImageViewerPseudo3D = 5,
        
        /// <summary>
        /// Most analysis families come as diagram, table and 2D members. Profile takes 6 to 8, and
        /// histogram takes 9 to 12 because it adds a statistics member.
        /// </summary>
        eAimImageViewerProfileDiagram = 6,
        
        eAimImageViewerProfileTable = 7,
        
        eAimImageViewerProfile2D = 8,
        
        eAimImageViewerHistogram = 9,
        
        eAimImageViewerHistogramTable = 10,
        
        eAimImageViewerHistogramStatistics = 11,
        
        eAimImageViewerHistogram2D = 12,
        
        eAimImageViewerMeanRoiDiagram = 13,
        
        eAimImageViewerMeanRoiTable = 14,
        
        eAimImageViewerMeanRoi2D = 15,
        
        eAimImageViewerKineticsDiagram = 16,
        
        eAimImageViewerKineticsTable = 17,
        
        eAimImageViewerKineticsFitResultsTable = 18,
        
        eAimImageViewerCoLocalizationPlot = 19,
        
        eAimImageViewerCoLocalizationTable = 20,
        
        eAimImageViewerCoLocalization2D = 21,
        
        /// <summary>
        /// LambdaCoded at 22 stands apart from the unmixing family at 23 to 26, which has its own
        /// UnmixingLambdaCoded member.
        /// </summary>
        eAimImageViewerLambdaCoded = 22,
        
        eAimImageViewerUnmixing2D = 23,
        
        eAimImageViewerUnmixingDiagram = 24,
        
        eAimImageViewerUnmixingTable = 25,
        
        eAimImageViewerUnmixingLambdaCoded = 26,
        
        eAimImageViewerLineScanDiagram = 27,
        
        eAimImageViewerLineScanTable = 28,
        
        eAimImageViewerLineScan2D = 29,
        
        eAimImageViewerPointScanDiagram = 30,
        
        eAimImageViewerPointScanTable = 31,
        
        eAimImageViewerPointSelect = 32,
        
        eAimImageViewerRangeSelect2D = 33,
        
        /// <summary>
        /// Topography members span 34 to 43 and ICS members 44 to 57. A range test such as value
        /// &gt;= 34 &amp;&amp; value &lt;= 43 selects a whole family only while these numbers stay
        /// contiguous.
        /// </summary>
        eAimImageViewerTopographyHeightMap = 34,
        
        eAimImageViewerTopographyIntensity = 35,
        
        eAimImageViewerTopographyPseudo3D = 36,
        
        eAimImageViewerTopographyCharacteristics = 37,
        
        eAimImageViewerTopographyProfileCharacteristics = 38,
        
        eAimImageViewerTopographyProfileDiagram = 39,
        
        eAimImageViewerTopographyProfileTable = 40,
        
        eAimImageViewerTopographyBearingArea = 41,
        
        eAimImageViewerTopographyHistogram = 42,
        
        eAimImageViewerTopographyScalebar = 43,
        
        eAimImageViewerIcsTable = 44,
        
        eAimImageViewerIcsFitParameters = 45,
        
        eAimImageViewerIcsCorrelation2D = 46,
        
        eAimImageViewerIcsDeviation2D = 47,
        
        eAimImageViewerIcsCorrelationPseudo3D = 48,
        
        eAimImageViewerIcsDeviationPseudo3D = 49,
        
        eAimImageViewerIcsCorrelationDiagram = 50,
        
        eAimImageViewerIcsCorrelationTable = 51,
        
        eAimImageViewerIcsDeviationDiagram = 52,
        
        eAimImageViewerIcsDeviationTable = 53,
        
        eAimImageViewerIcsCorrelationScaleBar = 54,
        
        eAimImageViewerIcsDeviationScaleBar = 55,
        
        eAimImageViewerIcsMapScaleBar = 56,
        
        eAimImageViewerIcsMap2D = 57,
        
        eAimImageViewerDiagram = 58,
        
        eAimImageViewerDirectoryGallery = 59,
        
        eAimImageViewerDirectoryTable = 60,
    }
}
