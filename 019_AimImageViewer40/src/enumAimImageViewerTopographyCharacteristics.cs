/*
 * Twenty-two surface characteristics numbered 0 to 21 with no gaps: valid data points, volumes and
 * their ratios, bearing and surface areas, height statistics, and peak and valley measures.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageViewerTopographyCharacteristics {
        
        /// <summary>
        /// Zero here is a real characteristic, ValidDataPoints, not a None entry, so an unassigned
        /// field of this type selects it.
        /// </summary>
        eAimImageViewerTopographyCharacteristicsValidDataPoints = 0,
        
        eAimImageViewerTopographyCharacteristicsVolumeLevel = 1,
        
        eAimImageViewerTopographyCharacteristicsMaterialVolume = 2,
        
        eAimImageViewerTopographyCharacteristicsVoidVolume = 3,
        
        eAimImageViewerTopographyCharacteristicsMaterialVolumeRatio = 4,
        
        eAimImageViewerTopographyCharacteristicsVoidVolumeRatio = 5,
        
        eAimImageViewerTopographyCharacteristicsSurfaceBearingArea = 6,
        
        eAimImageViewerTopographyCharacteristicsSurfaceBearingAreaRatio = 7,
        
        eAimImageViewerTopographyCharacteristicsSurfaceArea = 8,
        
        eAimImageViewerTopographyCharacteristicsDevelopedSurfaceAreaRatio = 9,
        
        eAimImageViewerTopographyCharacteristicsMeanHeight = 10,
        
        eAimImageViewerTopographyCharacteristicsMeanDeviation = 11,
        
        eAimImageViewerTopographyCharacteristicsRootMeanSquareDeviation = 12,
        
        eAimImageViewerTopographyCharacteristicsSkewness = 13,
        
        eAimImageViewerTopographyCharacteristicsKurtosis = 14,
        
        /// <summary>
        /// Peak (15) and Valley (16) are followed by three peak-to-valley variants at 17 to 19.
        /// </summary>
        eAimImageViewerTopographyCharacteristicsPeak = 15,
        
        eAimImageViewerTopographyCharacteristicsValley = 16,
        
        eAimImageViewerTopographyCharacteristicsPeakToValley = 17,
        
        eAimImageViewerTopographyCharacteristicsAveragePeakToValley = 18,
        
        eAimImageViewerTopographyCharacteristicsMaximumPeakToValley = 19,
        
        /// <summary>
        /// SurfaceBearingAreaRatio1 and SurfaceBearingAreaRatio2 sit at the end, at 20 and 21,
        /// apart from SurfaceBearingAreaRatio at 7. Their explicit numbers keep them there whatever
        /// order the members are listed in.
        /// </summary>
        eAimImageViewerTopographyCharacteristicsSurfaceBearingAreaRatio1 = 20,
        
        eAimImageViewerTopographyCharacteristicsSurfaceBearingAreaRatio2 = 21,
    }
}
