/*
 * Holds the track-level rules and builds the default set. The base class gets the track conditions
 * and actions, and CreateRules then uses them to build conditions by name.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
  #region /// Proposal rules: Track ...............................

  /// <summary>
  /// A collection of track-related rules.
  /// </summary>
  public class TrackProposalRules : RuleCollection<TrackProposal>
  {
    /// <summary>
    /// Initializes a new instance of the TrackProposalRules class.
    /// </summary>
    public TrackProposalRules()
      : base(new TrackProposalConditions(), new TrackProposalActions())
    {
    }

    #region Persistence

    public const string PersistenceElement = "TrackRules";

    /// <summary>
    /// Adds four rules: one built without a condition and three that each match one illumination
    /// type exactly. Their action groups are created with no arguments, and repeated calls append
    /// further copies.
    /// </summary>
    public void CreateRules()
    {
      RuleActionGroup<TrackProposal> actionGroup1 = new RuleActionGroup<TrackProposal>();
      RuleActionGroup<TrackProposal> actionGroup2 = new RuleActionGroup<TrackProposal>();
      RuleActionGroup<TrackProposal> actionGroup3 = new RuleActionGroup<TrackProposal>();
      RuleActionGroup<TrackProposal> actionGroup4 = new RuleActionGroup<TrackProposal>();

      this.Rules.Add(new Rule<TrackProposal>("All Tracks", actionGroup1));
      // The enum value is turned into text through GetInvariantStringFromEnum, and the condition
      // later reads that text back with GetEnumFromString.
      this.Rules.Add(new Rule<TrackProposal>("Transmitted Light Tracks", this.Conditions.Create(TrackProposalConditions.HasIlluminationTypeCondition, new RuleVariable("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(IlluminationType.Transmitted))), actionGroup2));
      this.Rules.Add(new Rule<TrackProposal>("Reflected Light Tracks", this.Conditions.Create(TrackProposalConditions.HasIlluminationTypeCondition, new RuleVariable("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(IlluminationType.Reflected))), actionGroup3));
      this.Rules.Add(new Rule<TrackProposal>("Fluorescence Tracks", this.Conditions.Create(TrackProposalConditions.HasIlluminationTypeCondition, new RuleVariable("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(IlluminationType.Fluorescence))), actionGroup4));
    }

    #endregion
  }
  #endregion
}
