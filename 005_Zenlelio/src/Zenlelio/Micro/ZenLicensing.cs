using System.Runtime.ExceptionServices;
using System.Security;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Contains all available ZEN products.
	/// </summary>
	public enum ZENProductID
	{
		/// <summary>
		/// Values are implicit, 0 to 7, so inserting a member shifts every later number.
		/// </summary>
		lite,
		system,
		desk,
		pro,
		SlideScan,
		LiveScan,
		SEM,
		Mat2013,
		/// <summary>
		/// No product is required (the default of a hardware component).
		/// </summary>
		None
	}

	/// <summary>
	/// Contains all available ZEN licenses.
	/// </summary>
	[LocalizedEnum]
	public enum ZENLicenseID
    {
        /// <summary>
        /// None is 0 and All is last. Numbering is implicit, so adding a license in the middle
        /// renumbers All and every later member, changing any stored numeric value.
        /// </summary>
        None,
        AdvancedProcessing,
        Analysis3D,
        Andor,
        AB_base,
        AB_CellCycle,
        AB_Membrane,
        AB_Morphology,
        AB_Motility,
        AB_Physiology,
        AssetArchive,
        Autofocus,
        Canon,
        Colocalization,
        DCV,
        DevelopmentInternals,
        ExperimentDesigner,
        ExtendedFocus,
        FCS_Confocor,
        FCS_GAaSP,
        FCS_PCH,
        FRAP,
        FRET,
        Hamamatsu,
        Hitachi,
        HDRcameras,
        HDRconfocal,
		ImageAnalysis,
		Linkam,
        Lightsheet_Processing,
        LudlStage,
        LudlWheel,
        MacroEnvironment,
        ManualExtendedFocus,
        Measurement,
        MultiChannel,
        MultiSpotBleach1,
        MultiSpotBleach2,
        NonUSA,
		PAL_M,
        Panorama,
        PCO,
        Physiology,
        PIFOC,
        Polychrome,
        PVCAM,
        ReportTemplateEditor,
        RICS,
        ShuttleFind,
		SIM,
        Sutter,
        Tiles,
        TimeLapse,
        Topo,
        Tracking,
        Uniblitz,
        Unmixing,
        VisArt3d,
        ZPiezoStage,
        ZStack,
        All,
        /// <summary>
        /// Module licenses, after All so that the stored numbers above stay.
        /// </summary>
        ModuleImageAnalysis,
        ModuleInlineDocumentation,
        ModuleMeasureInlineDocumentation,
        FeatureRevisionAreaClassification,
        // The camera drivers' licences (CameraManager.License): checked like every module, no key grants them here.
        ConfocalAcquisition_0,
        CanonSLRCam
	}
}
