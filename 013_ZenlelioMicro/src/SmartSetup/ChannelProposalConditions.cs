/*
 * Registers the named yes-or-no tests that rules can apply to a channel proposal, each stored in
 * Items under its id constant as a RuleCondition with a delegate returning bool. The tests cover
 * proposal and path tags, contrast and illumination types, whether the current laser line lies
 * inside the current emission filter's passbands, and whether the microscope stand has a given
 * characteristic. Each delegate reads its settings as strings through GetValue, which fall back to
 * the defaults declared by its RuleVariable arguments.
 */
namespace Zenlelio.Micro.SmartSetup
{    
    /// <summary>
    /// Represents a channel proposal condition collection.
    /// </summary>
    public class ChannelProposalConditions : RuleConditionCollection<ChannelProposal>
    {
      /// <summary>
      /// Checks whether a specified tag is assigned to a capture proposal.
      /// </summary>
      public const string HasTagCondition = "CC-HasTag";
      /// <summary>
      /// Checks whether the specified contrast types are assigned to a capture proposal.
      /// </summary>
      public const string HasContrastTypesCondition = "CC-HasContrastTypes";
      /// <summary>
      /// Checks whether a capture proposal has the specified illumination type.
      /// </summary>
      public const string HasIlluminationTypeCondition = "CC-HasIlluminationType";
      /// <summary>
      /// Checks whether the specified tag is assigned to the illumination path of a capture proposal.
      /// </summary>
      public const string HasIlluminationTagCondition = "CC-HasIlluminationTag";
      /// <summary>
      /// Checks whether the specified tag is assigned to the acquisition path of a capture proposal.
      /// </summary>
      public const string HasAcquisitionTagCondition = "CC-HasAcquisitionTag";
      /// <summary>
      /// Checks whether a laser wavelength of a laser line is within one of the defined wavelength areas.
      /// </summary>
      public const string LaserLinePassesEmissionFilterCondition = "CC-LaserLinePassesEmissionFilter";
      /// <summary>
      /// Checks whether the stand has the specified stand characteristic.
      /// </summary>
      public const string HasStandCharacteristicCondition = "CC-HasStandCharacteristic";

      /// <summary>
      /// Creates a new channel proposal condition collection.
      /// </summary>
      public ChannelProposalConditions()
      {
        // Items is filled once here, and each delegate reads its variables only when it is
        // evaluated.
        CreateItems();
      }

      private void CreateItems()
      {
        #region proposal.HasTag()
        Items[HasTagCondition] = new RuleCondition<ChannelProposal>(
          HasTagCondition,
          "The proposal has the specified [Tag].",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            string tag = condition.GetValue("Tag");
            // An unset Tag asks the proposal about an empty string tag.
            return proposal.HasTag(tag);
          },
          new RuleVariable("Tag", string.Empty)
          );
        #endregion

        #region proposal.HasContrastTypes()
        Items[HasContrastTypesCondition] = new RuleCondition<ChannelProposal>(
          HasContrastTypesCondition,
          "The proposal has the specified [ContrastTypes].",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            // The string is converted to ContrastTypes with None as the fallback; the match itself
            // is left to HasContrastTypes.
            ContrastTypes contrastTypes =
              Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString<ContrastTypes>(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);
            return proposal.HasContrastTypes(contrastTypes);
          },
          new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString())
          );
        #endregion

        #region proposal.HasIlluminationType()
        Items[HasIlluminationTypeCondition] = new RuleCondition<ChannelProposal>(
          HasIlluminationTypeCondition,
          "The channel has the specified [IlluminationType]",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            IlluminationType types =
              Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString<IlluminationType>(condition.GetValue("IlluminationType"), IlluminationType.None);
            // Uses exact equality on the parsed value, with None as both the fallback and the
            // default.
            return proposal.IlluminationType == types;
          },
          new RuleVariable("IlluminationType", IlluminationType.None.ToString())
          );
        #endregion

        #region proposal.IlluminationPath.HasTag()
        Items[HasIlluminationTagCondition] = new RuleCondition<ChannelProposal>(
          HasIlluminationTagCondition,
          "The channel's illumination path has the specified [Tag].",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            string tag = condition.GetValue("Tag");
            // Uses the same Tag variable as the proposal tag test but checks the illumination path
            // only; the acquisition path test below mirrors it.
            return proposal.IlluminationPath.HasTag(tag);
          },
          new RuleVariable("Tag", string.Empty)
          );
        #endregion

        #region proposal.AcquisitionPath.HasTag()
        Items[HasAcquisitionTagCondition] = new RuleCondition<ChannelProposal>(
          HasAcquisitionTagCondition,
          "The channel's acquisition path has the specified [Tag].",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            string tag = condition.GetValue("Tag");
            return proposal.AcquisitionPath.HasTag(tag);
          },
          new RuleVariable("Tag", string.Empty)
          );
        #endregion

        #region proposal.LaserLinePassesEmissionFilter()
        Items[LaserLinePassesEmissionFilterCondition] = new RuleCondition<ChannelProposal>(
          LaserLinePassesEmissionFilterCondition,
          "The channel's laser wavelength passes the emission filter.",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            double wl;
            // The laser is taken from the head of the illumination path's leaf node; only the two
            // shown LaserLine types are handled, and any other device gives false.
            Zenlelio.Micro.Devices.LightPathDevice device = proposal.IlluminationPath.Leaf.Head;
            if (device is Zenlelio.Micro.Devices.LaserLine)
            {
              Zenlelio.Micro.Devices.LaserLine laserLine = proposal.IlluminationPath.Leaf.Head as Zenlelio.Micro.Devices.LaserLine;
              Zenlelio.Micro.Devices.LaserLineConfiguration laserLineConfig = laserLine.Configuration;
              // Both laser line types expose Wavelength on their configuration, so the rest of the
              // test does not depend on which one was found.
              wl = laserLineConfig.Wavelength;
            }
            else if (device is Zenlelio.Micro.Devices.MtbRt.LaserLine)
            {
              Zenlelio.Micro.Devices.MtbRt.LaserLine laserLine = proposal.IlluminationPath.Leaf.Head as Zenlelio.Micro.Devices.MtbRt.LaserLine;
              Zenlelio.Micro.Devices.MtbRt.RTLaserLineConfiguration laserLineConfig = laserLine.Configuration;
              wl = laserLineConfig.Wavelength;
            }
            else
            {
              return false;
            }

            // The filter changer is looked up in the acquisition path by the FilterChangerId
            // variable; if the path lacks that device the test is false.
            string id = condition.GetValue("FilterChangerId");
            if (!proposal.AcquisitionPath.HasDevice(id))
            {
              return false;
            }

            NodeProposal node = proposal.AcquisitionPath.FindNode(id);
            Zenlelio.Micro.Devices.Mtb.Changer changer = node.Head as Zenlelio.Micro.Devices.Mtb.Changer;
            // Only an EmissionFilterConfiguration as the changer's current item is checked; any
            // other item, or none, gives false.
            Zenlelio.Micro.Devices.Mtb.EmissionFilterConfiguration config = changer.CurrentChangerItem as Zenlelio.Micro.Devices.Mtb.EmissionFilterConfiguration;
            if (config == null)
            {
              return false;
            }
            foreach (Zenlelio.Micro.Devices.Mtb.EmissionWavelengthArea area in config.WavelengthAreas)
            {
              // Bounds are inclusive. Example: a 488 laser with areas 500 to 550 and 480 to 495
              // misses the first area and matches the second, returning true.
              if (wl >= area.EmissionLow && wl <= area.EmissionHigh)
              {
                return true;
              }
            }
            // Reached when no area contained the wavelength, or when the configuration listed no
            // areas.
            return false;
          },
          new RuleVariable("FilterChangerId", string.Empty)
          );
        #endregion

        #region microscope.HasStandCharacteristic()
        Items[HasStandCharacteristicCondition] = new RuleCondition<ChannelProposal>(
          HasStandCharacteristicCondition,
          "The channel (microscope) has the specified [StandCharacteristic].",
          delegate(RuleCondition<ChannelProposal> condition, ChannelProposal proposal)
          {
            string standCharacteristic = condition.GetValue("StandCharacteristic");
            if (string.IsNullOrEmpty(standCharacteristic))
            {
              // An empty or missing variable falls back to the Standard characteristic, the same
              // as the declared default.
              standCharacteristic = Zenlelio.Micro.Devices.StandCharacteristic.Standard.ToString();
            }
            // Reads the shared Microscope.Instance; with no instance or no configuration the test
            // is false rather than throwing.
            Zenlelio.Micro.Devices.Microscope scope = Zenlelio.Micro.Devices.Microscope.Instance;
            if (scope == null)
            {
              return false;
            }
            Zenlelio.Micro.Devices.MicroscopeConfiguration config = scope.Configuration;
            if (config == null)
            {
              return false;
            }
            // The final answer comes from the stand's own HasFlag check with the characteristic
            // string.
            return config.Stand.HasFlag((System.Enum)System.Enum.Parse(typeof(Zenlelio.Micro.Devices.StandCharacteristic), standCharacteristic));
          },
          new RuleVariable("StandCharacteristic", Zenlelio.Micro.Devices.StandCharacteristic.Standard)
          );
        #endregion
      }
    }
}
