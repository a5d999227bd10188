// Stand-in for ZisDataSegmentType of the raw image decoder assembly (absent): the ids of the segments of a frame's decoder side data (SegmentedBinaryData).
namespace Zenlelio.Micro.RawImageDecoders
{
    public enum ZisDataSegmentType
    {
        /// <summary>
        /// The side data that the frame had before it was wrapped.
        /// </summary>
        OriginalContext = 1,
        /// <summary>
        /// The dual camera calibration's data.
        /// </summary>
        DualCameraCalibration = 2,
        BlackReferenceDarkImage = 10,
        /// <summary>
        /// The bias frame that dark correction is measured against.
        /// </summary>
        BlackReferenceGainImage = 11,
        /// <summary>
        /// The frame at the reference linear gain (present only with linear gain).
        /// </summary>
        BlackReferenceOffsetImage = 12,
        ShadingReferenceImage = 20,
    }
}
