namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Describes the way in which the data of a new session was created.
    /// </summary>
    /// <remarks>
    /// This enum needs to stay in sync with the native ZenMeasurementCalibration.ZenSessionDoc.SessionCreationMode enum.
    /// </remarks>
    public enum SessionCreationMode
    {
        /// <summary>
        /// The creation mode is not recorded
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The session was created via automatic creation, without prior calibration.
        /// </summary>
        Uncalibrated = 1,
        /// <summary>
        /// The session was created via automatic stage calibration. 
        ///</summary>
        AutomaticStageCalibration = 2,
        /// <summary>
        /// The session was created via manual states setting and calibration.
        /// </summary>
        ManualStageZeroCalibration = 3,
        /// <summary>
        /// The session was created via Shuttle-And-Find.
        /// </summary>
        ShuttleAndFindCalibration = 4,
        /// <summary>
        /// The session was created via Shuttle-And-Find, without using a CWS (Reference sample)
        /// </summary>
        ShuttleAndFindCalibrationWithoutCws = 5,
        /// <summary>
        /// The session was created via manual stage setting and calibration.
        /// </summary>
        Manual = 6,
    }
}
