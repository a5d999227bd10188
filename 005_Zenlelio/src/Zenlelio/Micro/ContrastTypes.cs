using System;
namespace Zenlelio.Micro
{
	/// <summary>
	/// Combinable flags. Unknown is 0, so HasFlag(Unknown) is true for every value.
	/// </summary>
	[Flags]
	public enum ContrastTypes : long
	{
		Unknown = 0,
		/// <summary>
		/// No contrast type: the name that the smart setup rules use for Unknown.
		/// </summary>
		PH0 = 1,
		PH1 = 2,
		PH2 = 4,
		PH3 = 8,
		DIC1 = 16,
		DIC2 = 32,
		DIC3 = 64,
		VAR1 = 128,
		VAR2 = 256,
		PGC = 512,
		BrightField = 1024,
		DarkField = 2048,
		DIC0 = 4096,
		PlasDIC35 = 8192,
		PlasDIC5 = 16384,
		RAC = 32768,
		RLBrightField = 65536,
		RLDarkField = 131072,
		RLDIC = 262144,
		RLCDIC = 524288,
		RLCDIC1 = 1048576,
		RLCDIC2 = 2097152,
		RLTIC = 4194304,
		RLPol = 16777216,
		TLPol = 33554432,
		NoContrast = 67108864,
		BrightFieldPlus = 134217728,
		Relief = 268435456,
		// Names that the smart setup (013, 017) uses
		BrightfieldRingAperture = 536870912,
		// Contrast elements of objectives and condenser positions that the acquisition engine's image metadata
		// (022 MetadataManager) names; they need bits beyond 32, so the enum is a long.
		Ph4 = 1L << 30,
		DIC_20 = 1L << 31,
		DIC_25 = 1L << 32,
		DIC_60 = 1L << 33,
		DIC_63 = 1L << 34,
		DIC_100 = 1L << 35,
		DIC_Nikon_10 = 1L << 36,
		DIC_Nikon_20 = 1L << 37,
		DIC_Nikon_50 = 1L << 38,
		DIC_Nikon_100 = 1L << 39,
		SoftContrast = 1L << 40,
		HMC = 1L << 41,
		AC = 1L << 42,
		BF_60 = 1L << 43,
		BF_63 = 1L << 44,
		DF_60 = 1L << 45,
		DF_63 = 1L << 46,
		IsolatedContrast = 1L << 47,
		RCP = 1L << 48,
		LmP = 1L << 49,
		LumOnly = 1L << 50,
		// Contrast methods that the smart setup's path rules (013) of another version name
		Fluorescence = 1L << 51,
		RecticularOrRaster = 1L << 52,
		FlatPolarizedInterferenceContrast = 1L << 53,
		RelativeShearEffect = 1L << 54,
		// The contrast type of a channel without fluorescence that 013's camera experiments name
		NonFluorescence = 1L << 55,
		/// <summary>
		/// Group masks; test membership with (value &amp; AllTLPhase) != 0.
		/// </summary>
		AllTLPhase = PH0 | PH1 | PH2 | PH3,
		AllTLDIC = DIC0 | DIC1 | DIC2 | DIC3, // 16 32 64 4096
		AllRLDIC = RLDIC | RLCDIC | RLCDIC1 | RLCDIC2
	}
}
