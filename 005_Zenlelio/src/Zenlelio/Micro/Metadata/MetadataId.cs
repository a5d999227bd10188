/*
 * Collects the string keys that name metadata entries as compile-time constants, grouped by dotted
 * prefixes such as Image, SEM.Parameters, ParticleAnalysis, File, Document, Instrument, Detector
 * and User. The class holds no state and no methods. Other code passes these keys to read or write
 * entries, so the string value, not the member name, is what identifies an entry. C# copies const
 * values into each calling assembly at compile time, so a changed value reaches other assemblies
 * only after they are rebuilt. Some members share one value and so address the same entry.
 */
namespace Zenlelio.Micro.Metadata;

/// <summary>
///     Well-known identifiers of metadata entries.
/// </summary>
public static class MetadataId
{
    /// <summary>
    /// Most SEM acquisition keys sit under the SEM.Parameters prefix, but a few further down use
    /// the shared Image prefix. The ImageSem member prefix does not tell which string prefix a key
    /// has.
    /// </summary>
    public const string ImageSemDetectorNames = "SEM.Parameters.Detector";
    public const string ImageSemColumnType = "SEM.Parameters.ColumnType";
    public const string ImageSemColumnScanRotation = "SEM.Parameters.ScanRotation";
    public const string ImageSemScanDwellTime = "SEM.Parameters.DwellTime";
    public const string ImageSemApertureNumber = "SEM.Parameters.ApertureNumber";
    public const string ImageSemBeamCurrent = "SEM.Parameters.BeamCurrent";
    public const string ImageSemChamberPressure = "SEM.Parameters.ChamberPressure";
    public const string ImageSemFilamentCurrent = "SEM.Parameters.FilamentCurrent";
    public const string ImageSemFrameStoreResolution = "SEM.Parameters.FrameStoreResolution";
    public const string ImageSemHighCurrentMode = "SEM.Parameters.HighCurrentMode";
    public const string ImageSemSampleId = "SEM.Parameters.SampleId";
    public const string ImageSemStageTemperature = "SEM.Parameters.StageTemperature";
    public const string ImageSemVpAperture = "SEM.Parameters.VPAperture";
    /// <summary>
    /// Resolves to the same key as ImageWorkingDistance, so a value written through one constant is
    /// read back through the other. Changing only one of the two values would split them into
    /// separate entries.
    /// </summary>
    public const string ImageSemWorkingDistance = "Image.WorkingDistance";
    public const string ImageSemMagnification = "SEM.Parameters.Magnification";
    public const string ImageSemAccelarationVoltage = "SEM.Parameters.AcceleratingVoltage";
    public const string ImageSemProbeCurrent = "SEM.Parameters.ProbeCurrent";
    public const string ImageSemElectronDose = "SEM.Parameters.ElectronDose";
    public const string ImageSemScanSpeed = "SEM.Parameters.ScanSpeed";
    public const string ImageSemNoiseReductionInfo = "SEM.Parameters.NoiseReduction";
    public const string ImageSemBrightness = "SEM.Parameters.Brightness";
    public const string ImageSemContrast = "SEM.Parameters.Contrast";
    /// <summary>
    /// Shares its value with ImageStagePositionX, and the Y member below shares its value with
    /// ImageStagePositionY. The Z position stays under SEM.Parameters, so the X, Y and Z stage keys
    /// sit under different prefixes.
    /// </summary>
    public const string ImageSemStagePositionX = "Image.StageXPosition";
    public const string ImageSemStagePositionY = "Image.StageYPosition";
    public const string ImageSemStagePositionZ = "SEM.Parameters.StageZPosition";
    public const string ImageSemStageRotation = "SEM.Parameters.StageRotation";
    public const string ImageSemStageTilt = "SEM.Parameters.StageTilt";
    public const string ImageSemStagePositionM = "SEM.Parameters.StageMPosition";
    public const string ImageSemStageTiltCorrection = "SEM.Parameters.StageTiltCorrection";
    public const string ImageSemSpecimenCurrent = "SEM.Parameters.SpecimenCurrent";
    public const string ImageSemApertureSize = "SEM.Parameters.ApertureSize";
    public const string ImageSemSystemVacuum = "SEM.Parameters.SystemVacuum";
    public const string ImageWorkingDistance = "Image.WorkingDistance";
    public const string ImageSizeX = "Image.SizeX";
    public const string ImageSizeY = "Image.SizeY";
    public const string ImagePixelSizeX = "Image.PixelSizeX";
    public const string ImagePixelSizeY = "Image.PixelSizeY";
    public const string ImagePixelType = "Image.PixelType";
    public const string ImageScalingY = "Image.ScalingY";
    public const string ImageScalingX = "Image.ScalingX";
    /// <summary>
    /// Image.Channel (singular) and Image.Channels (plural) are distinct prefixes. For example,
    /// ImageChannelColor and ImageChannelsColor name two different entries, so writer and reader
    /// must use the same one.
    /// </summary>
    public const string ImageChannelColor = "Image.Channel.Color";
    public const string ImageTimeSeriesCount = "Image.TimeSeriesCount";
    public const string ImageTimeSeriesInfo = "Image.TimeSeriesInfo";
    public const string ImageImmersionEventCount = "Image.ImmersionEventCount";
    public const string ImageFocusPosition = "Image.FocusPosition";
    public const string ImageChannelName = "Image.Channel.Name";
    public const string ImageChannelDescription = "Image.Channel.Description";
    public const string ImageChannelInfo = "Image.ChannelInfo";
    public const string ImageAcquisitionDuration = "Image.AcquisitionDuration";
    public const string ImageAcquisitionTime = "Image.AcquisitionTime";
    public const string ImageChannelsColor = "Image.Channels.Color";
    public const string ImageChannelCount = "Image.ChannelCount";
    public const string ImageChannelsDyeName = "Image.Channels.DyeName";
    public const string ImageChannelsExposureTime = "Image.Channels.ExposureTime";
    public const string ImageChannelLightSource = "Image.Channel.LightSource";
    public const string ImageChannelExposureTime = "Image.Channel.ExposureTime";
    public const string ImageChannelReflector = "Image.Channel.Reflector";
    public const string ImageChannelsReflector = "Image.Channels.Reflector";
    public const string ImageChannelsDetector = "Image.Channels.Detector";
    public const string ImageChannelsDescription = "Image.Channels.Description";
    public const string ImageChannelsIndex = "Image.Channels.Index";
    public const string ImageChannelsText = "Image.Channels.Text";
    public const string ImageChannelContrastMethod = "Image.Channel.ContrastMethod";
    public const string ImageChannelLightSourceIntensity = "Image.Channel.LightSourceIntensity";
    public const string ImageChannelFlashDuration = "Image.Channel.FlashDuration";
    /// <summary>
    /// The value writes WaveLength with a capital L, as does the excitation key below. The key is
    /// this exact string, not the spelling of the member name.
    /// </summary>
    public const string ImageChannelEmissionWavelength = "Image.Channel.EmissionWaveLength";
    public const string ImageChannelExcitation = "Image.Channel.ExcitationWaveLength";

    /// <summary>
    /// These microtome keys nest under Image.Channel.EmChannel and end in the same leaf names as
    /// the EmInsituMicrotome.ExperimentMetadata keys near the end of the class. The full strings
    /// differ, so the two sets never address the same entry.
    /// </summary>
    public const string ImageChannelEmChannelEmInsituMicrotomeKnifeOscillation =
        "Image.Channel.EmChannel.EmChannelEmInsituMicrotome.KnifeOscillation";

    public const string ImageChannelEmChannelEmInsituMicrotomeCuttingSpeed =
        "Image.Channel.EmChannel.EmChannelEmInsituMicrotome.CuttingSpeed";

    public const string ImageChannelEmChannelEmInsituMicrotomeCutThickness =
        "Image.Channel.EmChannel.EmChannelEmInsituMicrotome.CutThickness";

    public const string ImageChannelEmChannelEmInsituMicrotomeFocalCcInUse =
        "Image.Channel.EmChannel.EmChannelEmInsituMicrotome.FocalCcInUse";

    public const string ImageChannelEmChannelEmInsituMicrotomeFocalCcPressure =
        "Image.Channel.EmChannel.EmChannelEmInsituMicrotome.FocalCcPressure";

    public const string ImageChannelBeamType = "Image.Channel.BeamType";
    public const string ImageSizePixels = "Image.SizePixels";
    public const string ImageScalingInfo = "Image.ScalingInfo";
    public const string ImageScalingName = "Image.ScalingName";
    public const string ImageScalingFactorDepth = "Image.ScalingFactor.Depth";
    public const string ImageScalingFactorHeight = "Image.ScalingFactor.Height";
    public const string ImageScalingFactorWidth = "Image.ScalingFactor.Width";
    public const string ImageScalingTypeDepth = "Image.ScalingType.Depth";
    public const string ImageScalingTypeHeight = "Image.ScalingType.Height";
    public const string ImageScalingTypeWidth = "Image.ScalingType.Width";
    public const string ImageSizeScaled = "Image.SizeScaled";
    public const string ImageBitDepth = "Image.BitDepth";
    /// <summary>
    /// Same value as ImageSemStagePositionX, and the next member matches ImageSemStagePositionY, so
    /// each pair of names reads and writes a single entry.
    /// </summary>
    public const string ImageStagePositionX = "Image.StageXPosition";
    public const string ImageStagePositionY = "Image.StageYPosition";
    public const string ImageStagePositionInfo = "Image.StagePositionInfo";
    public const string ImageTilesCount = "Image.TilesCount";
    public const string ImageTilesInfo = "Image.TilesInfo";
    public const string ImageZStackCount = "Image.ZStackCount";
    public const string ImageZStackInfo = "Image.ZStackInfo";
    public const string ImageSampling = "Image.Sampling";
    /// <summary>
    /// The value sits under the Image prefix rather than under a prefix taken from the member name.
    /// </summary>
    public const string MuSpimBeamSplitter = "Image.BeamSplitter";
    /// <summary>
    /// Inclusion and Particle keys use the Analysis prefix, while the keys from
    /// ParticleAnalysisMorphologicalClassification onward use ParticleAnalysis. ParticleWidth
    /// therefore never collides with any ParticleAnalysis key.
    /// </summary>
    public const string InclusionId = "Analysis.InclusionId";
    public const string InclusionGlobalType = "Analysis.InclusionGlobalType";
    public const string InclusionSpecificType = "Analysis.InclusionSpecificType";
    public const string InclusionWidth = "Analysis.InclusionWidth";
    public const string InclusionLength = "Analysis.InclusionLength";
    public const string ParticleId = "Analysis.ParticleId";
    public const string ParticleMaterial = "Analysis.ParticleMaterial";
    public const string ParticleWidth = "Analysis.ParticleWidth";
    public const string ParticleLength = "Analysis.ParticleLength";
    public const string ParticleHeight = "Analysis.ParticleHeight";
    public const string ParticleAnalysisMorphologicalClassification = "ParticleAnalysis.MorphologicalClassification";
    public const string ParticleAnalysisChemicalClassification = "ParticleAnalysis.ChemicalClassification";
    public const string ParticleAnalysisArea = "ParticleAnalysis.Area";
    public const string ParticleAnalysisFeretMinDiameter = "ParticleAnalysis.FeretMinDiameter";
    public const string ParticleAnalysisFeretMaxDiameter = "ParticleAnalysis.FeretMaxDiameter";
    public const string ParticleAnalysisMaximumInscribedCircle = "ParticleAnalysis.MaximumInscribedCircle";
    public const string ParticleAnalysisPolarizationChannel = "ParticleAnalysis.PolarizationChannel";
    public const string ParticleAnalysisLuminosityValue = "ParticleAnalysis.LuminosityValue";

    public const string ParticleAnalysisLuminosityValueUpperRelativeThreshold =
        "ParticleAnalysis.LuminosityValueUpperRelativeThreshold";

    public const string ParticleAnalysisGrayValueLowerRelativeThreshold =
        "ParticleAnalysis.GrayValueLowerRelativeThreshold";

    public const string ParticleAnalysisGrayValueThresholdRange = "ParticleAnalysis.GrayValueThresholdRange";

    public const string ParticleAnalysisGrayValueUpperRelativeThreshold =
        "ParticleAnalysis.GrayValueUpperRelativeThreshold";

    public const string ParticleAnalysisOccupancyRate = "ParticleAnalysis.OccupancyRate";
    public const string ParticleAnalysisMeasurementArea = "ParticleAnalysis.MeasurementArea";
    public const string ParticleAnalysisFibreLength = "ParticleAnalysis.FibreLength";
    /// <summary>
    /// The Extrapolation members drop ParticleAnalysis from their names, but their values still
    /// carry that prefix.
    /// </summary>
    public const string ExtrapolationDiameter = "ParticleAnalysis.ExtrapolationDiameter";
    public const string ExtrapolationArea = "ParticleAnalysis.ExtrapolationArea";
    /// <summary>
    /// The File and Document groups repeat leaf names such as Author, Comment, CreationTime,
    /// Keywords and Title under different prefixes. Each pair therefore names two separate entries.
    /// </summary>
    public const string FileType = "File.Type";
    public const string FileFullName = "File.FullName";
    public const string FileSize = "File.Size";
    public const string FileRating = "File.Rating";
    public const string FileAuthor = "File.Author";
    public const string FileLastWriteTime = "File.LastWriteTime";
    public const string FileName = "File.Name";
    public const string FileTitle = "File.Title";
    public const string FileCreationTime = "File.CreationTime";
    public const string FileDescription = "File.Description";
    public const string FileComment = "File.Comment";
    public const string FileKeywords = "File.Keywords";
    public const string DocumentAuthor = "Document.Author";
    public const string DocumentAuthorDisplayName = "Document.AuthorDisplayName";
    public const string DocumentComment = "Document.Comment";
    public const string DocumentCreationTime = "Document.CreationTime";
    public const string DocumentDescription = "Document.Description";
    public const string DocumentIsProtected = "Document.IsProtected";
    public const string DocumentKeywords = "Document.Keywords";
    public const string DocumentLastWriteTime = "Document.LastWriteTime";
    public const string DocumentName = "Document.Name";
    public const string DocumentRating = "Document.Rating";
    public const string DocumentTags = "Document.Tags";
    public const string DocumentTitle = "Document.Title";
    public const string DocumentUserName = "Document.UserName";
    public const string InstrumentZoom = "Instrument.Zoom";
    public const string InstrumentOptovar = "Instrument.Optovar";
    public const string InstrumentObjectiveMagnification = "Instrument.ObjectiveMagnification";
    public const string InstrumentObjectiveNa = "Instrument.ObjectiveNA";
    public const string InstrumentMicroscopeModel = "Instrument.MicroscopeModel";
    public const string InstrumentMicroscope = "Instrument.Microscope";
    public const string InstrumentObjective = "Instrument.Objective";
    public const string InstrumentObjective2 = "Instrument.Objective2";
    public const string InstrumentReflector = "Instrument.Reflector";
    /// <summary>
    /// The value includes Eyepiece, which the member name leaves out, so lookups must match the
    /// value as written.
    /// </summary>
    public const string InstrumentTotalMagnification = "Instrument.EyepieceTotalMagnification";
    public const string InstrumentDetector = "Instrument.Detector";
    public const string InstrumentUserDefinedMicroscopeName = "Instrument.UserDefinedMicroscopeName";
    /// <summary>
    /// Unlike most keys, this value has no dotted prefix. CreatorTask, CollectionParameterName and
    /// CollectionIndex below are likewise single segments.
    /// </summary>
    public const string Filters = "Filters";
    public const string DetectorAdapter = "Detector.Adapter";
    public const string DetectorBinning = "Detector.Binning";
    public const string DetectorExposureTime = "Detector.ExposureTime";
    public const string DetectorFramerate = "Detector.Framerate";
    public const string DetectorType = "Detector.Type";
    public const string DetectorEMGain = "Detector.EMGain";
    public const string LaserScanningMode = "Laser.ScanningMode";
    public const string LaserSampleRotation = "Laser.SampleRotation";
    /// <summary>
    /// The value is two hyphens rather than a dotted path, and no other constant here has that
    /// value, so it cannot clash with another key.
    /// </summary>
    public const string None = "--";
    public const string SystemNow = "System.Now";
    public const string UserId = "User.Id";
    public const string UserInstitution = "User.Institution";
    public const string UserAddress = "User.Address";
    public const string UserCountry = "User.Country";
    /// <summary>
    /// The member is named LoginName, but its value ends in UserName, so callers matching on the
    /// string must use User.UserName.
    /// </summary>
    public const string UserLoginName = "User.UserName";
    public const string UserDisplayName = "User.DisplayName";
    public const string UserPhone = "User.Phone";
    public const string UserImage = "User.Image";
    public const string UserMobile = "User.Mobile";
    public const string UserEmail = "User.Email";
    public const string UserDepartment = "User.Department";
    public const string UserCity = "User.City";
    public const string UserState = "User.State";
    /// <summary>
    /// Holder, the three numbered markers and the Markers collection are five separate keys under
    /// ShuttleAndFind.Calibration.
    /// </summary>
    public const string ShuttleAndFindCalibrationHolder = "ShuttleAndFind.Calibration.Holder";
    public const string ShuttleAndFindCalibrationMarker1 = "ShuttleAndFind.Calibration.Marker1";
    public const string ShuttleAndFindCalibrationMarker2 = "ShuttleAndFind.Calibration.Marker2";
    public const string ShuttleAndFindCalibrationMarker3 = "ShuttleAndFind.Calibration.Marker3";
    public const string ShuttleAndFindCalibrationMarkers = "ShuttleAndFind.Calibration.Markers";
    public const string EventLinkamHeatingStagePressure = "Event.LinkamHeatingStage.Pressure";
    public const string EventLinkamHeatingStageTemperature = "Event.LinkamHeatingStage.Temperature";
    public const string SubBlockStagePositionInfo = "SubBlock.StagePositionInfo";
    public const string ArchiveEntryID = "Archive.EntryID";
    public const string ArchiveModificationUser = "Archive.ModificationUser";
    public const string ArchiveModificationGroups = "Archive.ModificationGroups";
    public const string ZenCoreArchiveItemId = "ZenCore.ArchiveItemId";
    public const string CreatorTask = "CreatorTask";
    public const string CollectionParameterName = "CollectionParameterName";
    public const string CollectionIndex = "CollectionIndex";
    public const string WorkflowsSubFolder = "Workflows.SubFolder";
    public const string SegmenterType = "IAS.SegmenterType";
    /// <summary>
    /// The value orders the words as CurrentIterationLoop, the reverse of the member name, and sits
    /// under the Job prefix.
    /// </summary>
    public const string CurrentLoopIteration = "Job.CurrentIterationLoop";
    public const string EmInsituMicrotomeKnifeOscillation = "EmInsituMicrotome.ExperimentMetadata.KnifeOscillation";
    public const string EmInsituMicrotomeCuttingSpeed = "EmInsituMicrotome.ExperimentMetadata.CuttingSpeed";
    public const string EmInsituMicrotomeCutThickness = "EmInsituMicrotome.ExperimentMetadata.CutThickness";
    public const string EmInsituMicrotomeFocalCcInUse = "EmInsituMicrotome.ExperimentMetadata.FocalCcInUse";
    public const string EmInsituMicrotomeFocalCcPressure = "EmInsituMicrotome.ExperimentMetadata.FocalCcPressure";
    public const string FinalizationIsReferencedItem = "Finalization.IsReferencedItem";
}
