/*
 * Names thirty-one pieces of image information, numbered 0 to 30 with no gaps. They run from None
 * through text fields, times, voxel sizes, image and scan sizes and file size, to scan settings.
 */
namespace AimImageViewer40 {
    
    
    public enum enumAimImageInformationText {
        
        /// <summary>
        /// None at 0 is also the value of an unassigned field of this type.
        /// </summary>
        eAimImageInformationTextNone = 0,
        
        eAimImageInformationTextName = 1,
        
        eAimImageInformationTextDescription = 2,
        
        eAimImageInformationTextNotes = 3,
        
        eAimImageInformationTextUser = 4,
        
        eAimImageInformationTextTimeAcquisition = 5,
        
        eAimImageInformationTextTimeModified = 6,
        
        /// <summary>
        /// VoxelSize at 7 is followed by its per-axis forms X, Y and Z at 8 to 10.
        /// </summary>
        eAimImageInformationTextVoxelSize = 7,
        
        eAimImageInformationTextVoxelSizeX = 8,
        
        eAimImageInformationTextVoxelSizeY = 9,
        
        eAimImageInformationTextVoxelSizeZ = 10,
        
        /// <summary>
        /// ImagePixels comes in Long and Short forms at 11 and 12, as ScanField does at 14 and 15.
        /// </summary>
        eAimImageInformationTextImagePixelsLong = 11,
        
        eAimImageInformationTextImagePixelsShort = 12,
        
        eAimImageInformationTextChannelBits = 13,
        
        eAimImageInformationTextScanFieldLong = 14,
        
        eAimImageInformationTextScanFieldShort = 15,
        
        eAimImageInformationTextFileSize = 16,
        
        eAimImageInformationTextImageSize = 17,
        
        /// <summary>
        /// The last group runs from ScanMode at 18 to Lasers at 30, with no gaps.
        /// </summary>
        eAimImageInformationTextScanMode = 18,
        
        eAimImageInformationTextZoom = 19,
        
        eAimImageInformationTextObjective = 20,
        
        eAimImageInformationTextSpeed = 21,
        
        eAimImageInformationTextPosition = 22,
        
        eAimImageInformationTextAverage = 23,
        
        eAimImageInformationTextDetectorGain = 24,
        
        eAimImageInformationTextAmplifierGain = 25,
        
        eAimImageInformationTextAmplifierOffset = 26,
        
        eAimImageInformationTextPinhole = 27,
        
        eAimImageInformationTextFilters = 28,
        
        eAimImageInformationTextBeamSplitters = 29,
        
        eAimImageInformationTextLasers = 30,
    }
}
