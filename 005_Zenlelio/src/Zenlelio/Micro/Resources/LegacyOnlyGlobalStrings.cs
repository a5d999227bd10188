#pragma warning disable 1591

namespace Zenlelio.Micro.Resources
{
    internal partial class LegacyOnlyGlobalStrings
    {
        
        /// <summary>
        /// The property name and the key string are separate literals, so renaming the property
        /// leaves the lookup unchanged, while editing the string changes which resource entry is
        /// read. The two must be kept in step by hand, because nothing here derives one from the
        /// other.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_SmoothingPrior_Gaussian {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_SmoothingPrior_Gaussian", resourceCulture);
            }
        }
        
        /// <summary>
        /// Of the two SmoothingPrior keys, this one and the Gaussian key differ only in their final
        /// segment. Each name segment in a key is joined by an underscore, so the resource file
        /// must hold this exact spelling.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_SmoothingPrior_None {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_SmoothingPrior_None", resourceCulture);
            }
        }
        
        /// <summary>
        /// The seven StructureElement properties run Cross, Diagonal135, Diagonal45, Horizontal,
        /// Octagon, Square and Vertical, in ordinal order by name rather than by shape. A new entry
        /// in this group goes at its sorted place with a matching key literal.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Cross {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Cross", resourceCulture);
            }
        }
        
        /// <summary>
        /// The digits 135 and 45 are part of the key text and must match the resource entry
        /// character for character.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Diagonal135 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Diagonal135", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Diagonal45 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Diagonal45", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Horizontal {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Horizontal", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Octagon {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Octagon", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Square {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Square", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_StructureElement_Vertical {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_StructureElement_Vertical", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each of the two ThinningElement properties, Arcelli and Levialdi, follows the same
        /// pattern: one read, one lookup, and the key equal to the property name.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_ThinningElement_Arcelli {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_ThinningElement_Arcelli", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_ThinningElement_Levialdi {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_ThinningElement_Levialdi", resourceCulture);
            }
        }
        
        /// <summary>
        /// The six TopoMapAlgorithm properties read their keys with resourceCulture, like every
        /// other getter here. A read under a different culture can therefore return different text
        /// for the same property.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_ComplexWavelets {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_ComplexWavelets", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Contrast {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Contrast", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_MaximumProjection {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_MaximumProjection", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Variance {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Variance", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Wavelets {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Wavelets", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Widefield {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapAlgorithm_Widefield", resourceCulture);
            }
        }
        
        /// <summary>
        /// The seven TopoMapExecutionMode properties share the prefix
        /// Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_ and differ only in the
        /// trailing mode name.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_ComposeSubbandFusion {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_ComposeSubbandFusion", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_ComposeTopoMap {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_ComposeTopoMap", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_MajorityFilter {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_MajorityFilter", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_MapTopography {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_MapTopography", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_SmoothBinomial {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_SmoothBinomial", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_SubbandMaxFilter {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_SubbandMaxFilter", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_SubbandSelectionRule {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_TopoMapExecutionMode_SubbandSelectionRule", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two SplitMode keys, Group and Single, sit directly under Processing, with no
        /// Primitives segment in the key.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_SplitMode_Group {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_SplitMode_Group", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_SplitMode_Single {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_SplitMode_Single", resourceCulture);
            }
        }
        
        /// <summary>
        /// The five StitchingMode properties differ only in the final segment, which can be long,
        /// as in ShadeAndStitchAndFuse. The key literal repeats the whole property name, so a typo
        /// in either place breaks the lookup without any warning.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_StitchingMode_CopyAndStitch {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_StitchingMode_CopyAndStitch", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_StitchingMode_ShadeAndStitch {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_StitchingMode_ShadeAndStitch", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_StitchingMode_ShadeAndStitchAndFuse {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_StitchingMode_ShadeAndStitchAndFuse", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_StitchingMode_StitchAndFuse {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_StitchingMode_StitchAndFuse", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_StitchingMode_StitchInplace {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_StitchingMode_StitchInplace", resourceCulture);
            }
        }
        
        /// <summary>
        /// The property name uses an underscore between TimeProfileImage and ChannelSelection, but
        /// the key passed on the next lines uses a plus sign at that spot. A rename that makes the
        /// key match the property name would look up a different entry.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_TimeProfileImage_ChannelSelection_All {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_TimeProfileImage+ChannelSelection_All", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like the All property above it, this getter keeps the plus sign in its key while the
        /// property name uses an underscore. Both ChannelSelection keys must keep that spelling to
        /// find their entries.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_TimeProfileImage_ChannelSelection_Visible {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_TimeProfileImage+ChannelSelection_Visible", resourceCulture);
            }
        }
        
        /// <summary>
        /// The BreadthFirst and DepthFirst keys sit directly under Processing, as the SplitMode and
        /// StitchingMode keys do.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_TraversalStrategy_BreadthFirst {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_TraversalStrategy_BreadthFirst", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_TraversalStrategy_DepthFirst {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_TraversalStrategy_DepthFirst", resourceCulture);
            }
        }
        
        /// <summary>
        /// The two ChartValueType keys, Intensity and Ratio, carry a ViewModels segment after
        /// Processing, which none of the other groups has.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_ViewModels_ChartValueType_Intensity {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ViewModels_ChartValueType_Intensity", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ViewModels_ChartValueType_Ratio {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ViewModels_ChartValueType_Ratio", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Daubechies properties cover the suffixes 2 through 6 with no gaps. Each digit
        /// appears both in the property name and in its key.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Wavelet_Daubechies2 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_Daubechies2", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_Daubechies3 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_Daubechies3", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_Daubechies4 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_Daubechies4", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_Daubechies5 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_Daubechies5", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_Daubechies6 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_Daubechies6", resourceCulture);
            }
        }
        
        /// <summary>
        /// The DualTreeComplex properties use the suffixes 10, 14, 16 and 18, and each suffix is
        /// repeated in its key. Sorting is ordinal by text, so 10 comes before 14.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Wavelet_DualTreeComplex10 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_DualTreeComplex10", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_DualTreeComplex14 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_DualTreeComplex14", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_DualTreeComplex16 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_DualTreeComplex16", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Wavelet_DualTreeComplex18 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_DualTreeComplex18", resourceCulture);
            }
        }
        
        /// <summary>
        /// The single Haar key closes the Wavelet group and follows the same naming pattern as the
        /// Daubechies and DualTreeComplex keys.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_Wavelet_Haar {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Wavelet_Haar", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three ZHandling keys, CollapseCenterPlane, CollapseEdf and Expand, are the last ones
        /// nested under Processing.
        /// </summary>
        internal static string Zenlelio_Micro_Processing_ZHandling_CollapseCenterPlane {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ZHandling_CollapseCenterPlane", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ZHandling_CollapseEdf {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ZHandling_CollapseEdf", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ZHandling_Expand {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ZHandling_Expand", resourceCulture);
            }
        }
        
        /// <summary>
        /// These keys start at Zenlelio_Micro with no Processing segment. Moving them under
        /// Processing would need the resource entries renamed to match.
        /// </summary>
        internal static string Zenlelio_Micro_SearchStrategy_Exhaustive {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SearchStrategy_Exhaustive", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key sits in the same Zenlelio_Micro group as Exhaustive above. It follows the rule
        /// already stated for that group.
        /// </summary>
        internal static string Zenlelio_Micro_SearchStrategy_Sequential {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_SearchStrategy_Sequential", resourceCulture);
            }
        }
        
        /// <summary>
        /// The six TimeUnitExtended keys mix capitalised and lowercase final segments, such as
        /// Cycles next to days, h, min, ms and s. Each key keeps exactly the casing of its property
        /// name.
        /// </summary>
        internal static string Zenlelio_Micro_TimeUnitExtended_Cycles {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_TimeUnitExtended_Cycles", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_TimeUnitExtended_days {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_TimeUnitExtended_days", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_TimeUnitExtended_h {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_TimeUnitExtended_h", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_TimeUnitExtended_min {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_TimeUnitExtended_min", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_TimeUnitExtended_ms {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_TimeUnitExtended_ms", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_TimeUnitExtended_s {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_TimeUnitExtended_s", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the only key here that does not start with Zenlelio_. It is one bare word,
        /// spelled the same as the property.
        /// </summary>
        internal static string ZenStorageSubMenu {
            get {
                return ResourceManager.GetString("ZenStorageSubMenu", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
