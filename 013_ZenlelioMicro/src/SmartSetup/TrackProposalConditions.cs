/*
 * Defines the tests a track rule can make on a track proposal: whether it carries a given tag, has
 * given contrast types or uses a given illumination type. Each test is a static delegate that
 * reads its variable from the condition and returns a bool. The constructor registers all three in
 * Items under their name constants, with a default value for each variable.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
  /// <summary>
  /// A collection of track-related rule conditions.
  /// </summary>
  public class TrackProposalConditions : RuleConditionCollection<TrackProposal>
  {
    /// <summary>
    /// The name of this condition.
    /// </summary>
    public const string HasTagCondition = "TC-HasTag";

    /// <summary>
    /// This condition checks whether the proposed track has the specified tag.
    /// </summary>
    private static readonly RuleCondition<TrackProposal>.ConditionLogic hasTagCondition = (condition, proposal) =>
    {
      string tag = condition.GetValue("Tag");
      return proposal.HasTag(tag);
    };


    /// <summary>
    /// The name of this condition.
    /// </summary>
    public const string HasContrastTypesCondition = "TC-HasContrastTypes";

    /// <summary>
    /// This condition checks whether the proposed track has the specified contrast types.
    /// </summary>
    private static readonly RuleCondition<TrackProposal>.ConditionLogic hasContrastTypesCondition = (condition, proposal) =>
    {
      // The text becomes a ContrastTypes value with None as the fallback, and the proposal's own
      // HasContrastTypes decides the match.
      ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);
      return proposal.HasContrastTypes(contrastTypes);
    };


    /// <summary>
    /// The name of this condition.
    /// </summary>
    public const string HasIlluminationTypeCondition = "TC-HasIlluminationType";

    /// <summary>
    /// This condition checks whether the track has the specified illumination type.
    /// </summary>
    private static readonly RuleCondition<TrackProposal>.ConditionLogic hasIlluminationTypeCondition = (condition, proposal) =>
    {
      IlluminationType illuminationType = PropertyConverter.GetEnumFromString(condition.GetValue("IlluminationType"), IlluminationType.None);
      // This is an exact equality test, so with the registered default of None it is true only for
      // a proposal whose IlluminationType equals None.
      return proposal.IlluminationType == illuminationType;
    };


    /// <summary>
    /// Initializes a new instance of the TrackProposalConditions class.
    /// </summary>
    public TrackProposalConditions()
    {
      this.CreateItems();
    }

    private void CreateItems()
    {
      // The name constant is both the key in Items and the condition's name, which
      // TrackProposalRules passes to Conditions.Create.
      this.Items[HasTagCondition] = new RuleCondition<TrackProposal>(HasTagCondition, "The proposal has the specified [Tag].", hasTagCondition,
        new RuleVariable("Tag", ""));

      this.Items[HasContrastTypesCondition] = new RuleCondition<TrackProposal>(HasContrastTypesCondition, "The proposal has the specified [ContrastTypes].", hasContrastTypesCondition,
        new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));

      this.Items[HasIlluminationTypeCondition] = new RuleCondition<TrackProposal>(HasIlluminationTypeCondition, "The track has the specified [IlluminationType]", hasIlluminationTypeCondition,
        new RuleVariable("IlluminationType", IlluminationType.None.ToString()));
    }
  }
}
