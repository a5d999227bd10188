/*
 * Upgrades experiments stored in the version 1.0 layout. Loading does not read the storage at all;
 * it rewrites hardware settings already in the experiment so that components stored under the ids
 * AOTF1 and AOTF2 end up under MDSController. The rewrite covers both the shared settings pool and
 * each acquisition block's bleaching setting. Saving in version 1.0 is refused with an exception.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Provides support for legacy LoadSave for the experiment type.
  /// </summary>
  [PlugIn("XPersistableLegacyLoadSave", typeof(HardwareExperiment))]
  public class HardwareExperimentLegacyLoadSave : XPersistableLegacyLoadSavePlugIn<HardwareExperiment>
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
    public override void Load(HardwareExperiment objectToLoad, IXStorage st, double version)
    {
      if (version == 1.0)
      {
        this.EnsureExperimentVersion1_0_Compatibility(objectToLoad);
      }
    }

    /// <summary>
    /// Saves the specified object to the provided storage.
    /// </summary>
    /// <param name="objectToSave">The object to save.</param>
    /// <param name="st">The storage to save to.</param>
    /// <param name="version">The version to use for saving.</param>
    public override void Save(HardwareExperiment objectToSave, IXStorage st, double version)
    {
      if (version == 1.0)
      {
        // Throws only for 1.0; for any other version, Save does nothing.
        throw new System.NotSupportedException("Save for HardwareExperiment is not available in legacy mode.");
      }
    }

    /// <summary>
    /// Ensures the experiment version 1.0 compatibility.
    /// </summary>
    /// <param name="exp">The experiment to check.</param>
    private void EnsureExperimentVersion1_0_Compatibility(HardwareExperiment exp)
    {
      // analyze the ldm settings changed in micro tree again, because
      // - ldm plugins register during loading of ldms
      // - but exp. is loaded from disk first and might not find its referenced parts due
      //   to the fact that ldms are loaded afterwards and could therefore not register their
      //   plugins' parts.
      exp.ModificationBlockers.Add("HardwareExperiment_EnsureExperimentVersion1_0_Compatibility");
      // The pool settings are rewritten here, and each acquisition block's bleaching setting goes
      // through the same rename in the loop below.
      foreach (Devices.HardwareSetting setting in exp.HardwareSettingsPool)
      {
        this.AdaptSettingForMDSController(setting);
      }

      foreach (ExperimentBlockBase ld in exp.ExperimentBlocks)
      {
        AcquisitionBlock acb = ld as AcquisitionBlock;
        if (acb != null)
        {
          // Blocks that are not acquisition blocks, or that have no BleachingSetup helper, are
          // skipped.
          BleachingSetup photoBleachSetup = acb.GetHelperSetup(typeof(BleachingSetup)) as BleachingSetup;
          if (photoBleachSetup != null)
          {
            this.AdaptSettingForMDSController(photoBleachSetup.BleachingSetting);
          }
        }
      }

      // Uses the same key string as the Add above, so the blocker is present only while the
      // settings are being rewritten.
      exp.ModificationBlockers.Remove("HardwareExperiment_EnsureExperimentVersion1_0_Compatibility");
    }

    /// <summary>
    /// Adapts for MDS 1.0 controller, that the aotf_1 becomes mds_controller.
    /// </summary>
    /// <param name="setting">The setting to adapt.</param>
    private void AdaptSettingForMDSController(Devices.HardwareSetting setting)
    {
      // Remembers whether AOTF1 was renamed, so that at most one collection ends up with the
      // MDSController id.
      bool aotf1Found = false;
      ParameterCollection aotf1Collection = setting.Find(Devices.ComponentIds.AOTF1);
      if (aotf1Collection != null)
      {
        aotf1Found = true;
        aotf1Collection.Id = Devices.ComponentIds.MDSController;
      }

      ParameterCollection aotf2Collection = setting.Find(Devices.ComponentIds.AOTF2);
      if (aotf2Collection != null)
      {
        // With both present, AOTF1 keeps its parameters under the new id and AOTF2 is removed;
        // with only AOTF2, AOTF2 is renamed instead. A setting with neither id is left unchanged.
        if (aotf1Found)
        {
          setting.Remove(Devices.ComponentIds.AOTF2);
        }
        else
        {
          aotf2Collection.Id = Devices.ComponentIds.MDSController;
        }
      }
    }
  }
}
