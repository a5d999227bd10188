/*
 * Registers the named actions that rules can run on a channel proposal. These actions change the
 * proposal's parameters, contrast types, tags and name tokens, reject it, or drop a brightfield
 * contrast type when the condenser position does not fit the objective. Each action is a
 * RuleAction stored in Items under its id constant, with a delegate that reads its string
 * variables through GetValue and calls the proposal. The RuleVariable arguments declare each
 * variable's name and default value.
 */
namespace Zenlelio.Micro.SmartSetup
{    
    /// <summary>
    /// Represents a channel proposal action collection.
    /// </summary>
    public class ChannelProposalActions : RuleActionCollection<ChannelProposal>
    {
      /// <summary>
      /// The proposal reject action id.
      /// </summary>
      public const string RejectAction = "CA-Reject";
      /// <summary>
      /// The add parameter before action id.
      /// </summary>
      public const string AddBeforeParameterAction = "CA-AddBeforeParameter";
      /// <summary>
      /// The add parameter after action id.
      /// </summary>
      public const string AddAfterParameterAction = "CA-AddAfterParameter";
      /// <summary>
      /// The add contrast types action id.
      /// </summary>
      public const string AddContrastTypesAction = "CA-AddContrastType";
      /// <summary>
      /// The add proposal tag action id.
      /// </summary>
      public const string AddTagAction = "CA-AddTag";
      /// <summary>
      /// The add proposal name token action id.
      /// </summary>
      public const string AddNameTokenAction = "CA-AddNameToken";
      /// <summary>
      /// The check RAC support action id.
      /// </summary>
      public const string CheckRACSupportAction = "CA-CheckRACSupport";

      /// <summary>
      /// Used only by the CheckRACSupport action, to find the condenser position needed for an
      /// objective's magnification.
      /// </summary>
      private Zenlelio.Micro.Acquisition.CondensorApertureHelper condensorApertureHelper;

      /// <summary>
      /// Creates a channel proposal action collection.
      /// </summary>
      public ChannelProposalActions()
      {
        // The action delegates read condensorApertureHelper when they run, not when they are
        // created, so filling Items before the helper exists works as long as no action runs
        // during construction.
        CreateItems();
        condensorApertureHelper = new Zenlelio.Micro.Acquisition.CondensorApertureHelper();
      }

      private void CreateItems()
      {
        #region proposal.Reject()
        Items[RejectAction] = new RuleAction<ChannelProposal>(
          RejectAction,
          "Reject the proposal.",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            proposal.Reject();
          }
          );
        #endregion

        #region proposal.AddBeforeParameter()
        // Before and after parameters differ only in which proposal method receives the Parameter
        // built from Name and Value.
        Items[AddBeforeParameterAction] = new RuleAction<ChannelProposal>(
          AddBeforeParameterAction,
          "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            string id = action.GetValue("ComponentId");
            string name = action.GetValue("Name");
            string value = action.GetValue("Value");
            // The three variables default to empty strings, so an unset variable passes an empty
            // component id, name or value.
            proposal.AddBeforeParameter(id, new Parameter(name, value));
          },
          new RuleVariable("ComponentId", string.Empty),
          new RuleVariable("Name",string.Empty),
          new RuleVariable("Value",string.Empty)
          );
        #endregion

        #region proposal.AddAfterParameter()
        Items[AddAfterParameterAction] = new RuleAction<ChannelProposal>(
          AddAfterParameterAction,
          "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            string id = action.GetValue("ComponentId");
            string name = action.GetValue("Name");
            string value = action.GetValue("Value");
            proposal.AddAfterParameter(id, new Parameter(name, value));
          },
          new RuleVariable("ComponentId",string.Empty),
          new RuleVariable("Name",string.Empty),
          new RuleVariable("Value",string.Empty)
          );
        #endregion

        #region proposal.AddContrastTypes()
        Items[AddContrastTypesAction] = new RuleAction<ChannelProposal>(
          AddContrastTypesAction,
          "Add the specified [ContrastTypes] to the proposal.",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            // The ContrastTypes variable is a string converted to the enum, with None given both
            // as the fallback and as the default.
            ContrastTypes contrastTypes =
              Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString<ContrastTypes>(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);
            proposal.AddContrastTypes(contrastTypes);
          },
          new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString())
          );
        #endregion

        #region proposal.AddTag()
        Items[AddTagAction] = new RuleAction<ChannelProposal>(
          AddTagAction,
          "Add the specified [Tag] to the proposal.",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            // An unset Tag passes an empty string to AddTag.
            string tag = action.GetValue("Tag");
            proposal.AddTag(tag);
          },
          new RuleVariable("Tag", string.Empty)
          );
        #endregion

        #region proposal.AddNameToken()
        Items[AddNameTokenAction] = new RuleAction<ChannelProposal>(
          AddNameTokenAction,
          "Add the specified [NameToken] to the proposal.",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            string nameToken = action.GetValue("NameToken");
            // Like AddTag, an unset NameToken passes an empty string to AddNameToken.
            proposal.AddNameToken(nameToken);
          },
          new RuleVariable("NameToken", string.Empty)
          );
        #endregion

        #region proposal.CheckRingApertureContrast()
        Items[CheckRACSupportAction] = new RuleAction<ChannelProposal>(
          CheckRACSupportAction,
          "Checks whether this channel supports ring aperture contrast (Pollux).",
          delegate(RuleAction<ChannelProposal> action, ChannelProposal proposal)
          {
            // UseRingAperture is stored as an invariant boolean string defaulting to false; false
            // checks plain Brightfield, true checks BrightfieldRingAperture.
            bool useRingAperture = Utilities.PropertyConverter.GetBooleanFromString(action.GetValue("UseRingAperture"), false);

            Zenlelio.Micro.Devices.Mtb.ContrastConfiguration conConfig = null;
            Zenlelio.Micro.Devices.Mtb.ObjectiveConfiguration objConfig = null;

            //get current condenser config
            if (proposal.IlluminationPath.HasDevice("MTBCondenserContrastChanger"))
            {
              // The condenser config comes from the node's Head, while the objective config below
              // comes from the node's ReferenceDevice.
              NodeProposal node = proposal.IlluminationPath.FindNode("MTBCondenserContrastChanger");
              Zenlelio.Micro.Devices.Mtb.CondenserContrastChanger cc = node.Head as Zenlelio.Micro.Devices.Mtb.CondenserContrastChanger;
              if (cc != null)
              {
                conConfig = cc.CurrentChangerItem as Zenlelio.Micro.Devices.Mtb.ContrastConfiguration;
              }
            }

            //get current objective config
            if (proposal.AcquisitionPath.HasDevice("MTBObjectiveChanger"))
            {
              NodeProposal node = proposal.AcquisitionPath.FindNode("MTBObjectiveChanger");
              Zenlelio.Micro.Devices.Mtb.ObjectiveChanger oc = node.ReferenceDevice as Zenlelio.Micro.Devices.Mtb.ObjectiveChanger;
              if (oc != null)
              {
                objConfig = oc.CurrentChangerItem as Zenlelio.Micro.Devices.Mtb.ObjectiveConfiguration;
              }
            }

            // The contrast type is kept only when both configs are found and the needed position
            // equals the current one. Example: with the ring aperture on, if the helper returns
            // position 3 and the condenser is at 3, the action returns; if the condenser is at 2,
            // the type is removed.
            if (conConfig != null && objConfig != null)
            {
              double magnification = objConfig.Magnification;
              // The needed position is looked up from the magnification together with the
              // ring-aperture flag.
              int condPos = condensorApertureHelper.GetNeededCondensorPosition4Aperture(magnification, useRingAperture);
              if (condPos == conConfig.Position)
              {
                // if everything is right then we are done
                return;
              }
            }

            // Also reached when either device or config is missing, so the proposal then loses the
            // checked brightfield type.
            ContrastTypes contrastType = (useRingAperture) ? ContrastTypes.BrightfieldRingAperture : ContrastTypes.BrightField;
            proposal.RemoveContrastTypes(contrastType);
          },
          new RuleVariable("UseRingAperture", Utilities.PropertyConverter.GetInvariantStringFromBoolean(false))
          );
        #endregion
      }
    }
}
