/*
 * Loads and saves an acquisition block in the version 1.0 layout through the legacy load/save
 * plug-in mechanism. Loading first rebuilds the block's dimension tree from the stored
 * DimensionOrder. Only then does it fill each dimension and helper setup from its named element,
 * because the objects read into come from that rebuilt tree. Saving derives the order back from
 * the current tree and writes the same element names. A block saved here therefore loads back with
 * the same nesting, as long as its active path matches a DimensionOrder member.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Provides plug in based serialization for version 1.0 of the <see cref="AcquisitionBlock"/>.
  /// </summary>
  [PlugIn("XPersistableLegacyLoadSave", typeof(AcquisitionBlock))]
  public class AcquisitionBlockLegacyLoadSave : XPersistableLegacyLoadSavePlugIn<AcquisitionBlock>
  {
    /// <summary>
    /// Determines whether this instance supports the specified version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>
    /// 	<c>true</c> if this instance supports the specified version; otherwise, <c>false</c>.
    /// </returns>
    public override bool SupportsVersion(double version)
    {
      // Only an exact 1.0 passes; for any other number, Load and Save below do nothing.
      if (version == 1.0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Loads the specified object from the provided storage.
    /// </summary>
    /// <param name="objectToLoad">The object to load.</param>
    /// <param name="st">The storage to load from.</param>
    /// <param name="version">The version to use for loading.</param>
    public override void Load(AcquisitionBlock objectToLoad, IXStorage st, double version)
    {
      if (version == 1.0)
      {
        LoadFromXmlVersion_1_0(objectToLoad, st);
      }
    }

    /// <summary>
    /// Saves the specified object to the provided storage.
    /// </summary>
    /// <param name="objectToSave">The object to save.</param>
    /// <param name="st">The storage to save to.</param>
    /// <param name="version">The version to use for saving.</param>
    public override void Save(AcquisitionBlock objectToSave, IXStorage st, double version)
    {
      if (version == 1.0)
      {
        SaveToXmlVersion_1_0(objectToSave, st);
      }
    }

    /// <summary>
    /// Loads the specified acquisition block from the given XML structure.
    /// </summary>
    /// <param name="acquisitionBlock">The acquisition block.</param>
    /// <param name="st">The XML structure containing version 1.0 of an <see cref="AcquisitionBlock"/>.</param>
    private void LoadFromXmlVersion_1_0(AcquisitionBlock acquisitionBlock, IXStorage st)
    {
      // first adapt the dimension order
      AcquisitionBlockDimensionTreeHelper.DimensionOrder dimensionOrder = st.GetConvertedElementValue(
          "DimensionOrder",
          AcquisitionBlockDimensionTreeHelper.DimensionOrder.C);
      // Must run before the element loads below: it creates missing setups and puts them into the
      // stored order, so GetDimensionSetup returns the objects the data is loaded into. A missing
      // DimensionOrder element falls back to C.
      AcquisitionBlockDimensionTreeHelper.EnsureDefaultDimensionTree(acquisitionBlock, dimensionOrder);

      // and fill the setup data members the new dimension tree logic provides access to
      st.LoadElementData("AcquisitionModeSetup", (AcquisitionModeSetup)acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)));
      st.LoadElementData("MultiTrackSetup", acquisitionBlock.GetDimensionSetup<MultiTrackSetup>());
      st.LoadElementData("ZStackSetup", acquisitionBlock.GetDimensionSetup<ZStackSetup>());
      st.LoadElementData("FocusMapSetup", acquisitionBlock.GetDimensionSetup<FocusMapSetup>());
      st.LoadElementData("LineScanSetup", acquisitionBlock.GetDimensionSetup<LineScanSetup>());
      // The stored element is named TilesSetup while its data goes into the RegionsSetup; the
      // saver uses the same pairing, so files written here load back into the same setup.
      st.LoadElementData("TilesSetup", acquisitionBlock.GetDimensionSetup<RegionsSetup>());
      st.LoadElementData("PanoramaSetup", acquisitionBlock.GetDimensionSetup<PanoramaSetup>());
      st.LoadElementData("TimeSeriesSetup", acquisitionBlock.GetDimensionSetup<TimeSeriesSetup>());
      st.LoadElementData("BleachingSetup", (BleachingSetup)acquisitionBlock.GetHelperSetup(typeof(BleachingSetup)));
      // The focus element is optional on load, so files without it keep the block's current focus
      // settings; the saver always writes it.
      var focusSetupElement = st.GetElement("FocusSetup");
      if (focusSetupElement != null)
      {
        FocusSetup focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));
        focusSetupElement.LoadElementData("FocusStrategySetup", focusSetup.FocusStrategy);
        focusSetupElement.LoadElementData("AutofocusSetup", focusSetup.SoftwareAutofocusParameters);
        focusSetupElement.LoadElementData("DefiniteFocusSetup", focusSetup.DefiniteFocus);
      }
    }

    /// <summary>
    /// Saves the specified acquisition block to the provided XML structure.
    /// </summary>
    /// <param name="acquisitionBlock">The acquisition block.</param>
    /// <param name="st">The XML structure containing version 1.0 of an <see cref="AcquisitionBlock"/>.</param>
    private void SaveToXmlVersion_1_0(AcquisitionBlock acquisitionBlock, IXStorage st)
    {
      // Computed from the live tree, so a tree whose active path matches no DimensionOrder member
      // is saved as C, and loading later rebuilds it in that order.
      st.SetConvertedElementValue("DimensionOrder", AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(acquisitionBlock));
      st.SaveAddElementData("AcquisitionModeSetup", (AcquisitionModeSetup)acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)));
      st.SaveAddElementData("MultiTrackSetup", acquisitionBlock.GetDimensionSetup<MultiTrackSetup>());
      st.SaveAddElementData("ZStackSetup", acquisitionBlock.GetDimensionSetup<ZStackSetup>());
      st.SaveAddElementData("FocusMapSetup", acquisitionBlock.GetDimensionSetup<FocusMapSetup>());
      st.SaveAddElementData("LineScanSetup", acquisitionBlock.GetDimensionSetup<LineScanSetup>());
      st.SaveAddElementData("TilesSetup", acquisitionBlock.GetDimensionSetup<RegionsSetup>());
      st.SaveAddElementData("PanoramaSetup", acquisitionBlock.GetDimensionSetup<PanoramaSetup>());
      st.SaveAddElementData("TimeSeriesSetup", acquisitionBlock.GetDimensionSetup<TimeSeriesSetup>());
      st.SaveAddElementData("BleachingSetup", (BleachingSetup)acquisitionBlock.GetHelperSetup(typeof(BleachingSetup)));
      var focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));
      // The three focus sub-setups go into a nested FocusSetup element, matching the nested reads
      // in the loader.
      IXStorage focusSetupElement = st.AddElement("FocusSetup");
      focusSetupElement.SaveAddElementData("FocusStrategySetup", focusSetup.FocusStrategy);
      focusSetupElement.SaveAddElementData("AutofocusSetup", focusSetup.SoftwareAutofocusParameters);
      focusSetupElement.SaveAddElementData("DefiniteFocusSetup", focusSetup.DefiniteFocus);
    }
  }
}
