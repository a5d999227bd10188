/*
 * Defines the actions a track rule can carry out on a track proposal: rejecting it, adding a
 * before or after parameter for a component, or adding contrast type flags, a tag or a name token.
 * Each action is a static delegate that reads its named variables from the action it runs for and
 * calls one method on the proposal. The constructor registers every action in Items under its name
 * constant, together with a description and the variables it expects, each with a default value.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
  /// <summary>
  /// A collection of track-related rule actions.
  /// </summary>
  public class TrackProposalActions : RuleActionCollection<TrackProposal>
  {
    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string RejectAction = "TA-Reject";

    /// <summary>
    /// This action marks the proposal as rejected.
    /// </summary>
    private static readonly RuleAction<TrackProposal>.ActionLogic rejectAction = (action, proposal) =>
    {
      // Rulebook.ApplyRules does not check for rejection, so later track rules still run on a
      // rejected proposal.
      proposal.Reject();
    };


    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string AddBeforeParameterAction = "TA-AddBeforeParameter";

    /// <summary>
    /// This action adds a 'before' parameter for the specified component to the proposed track.
    /// </summary>
    private static readonly RuleAction<TrackProposal>.ActionLogic addBeforeParameterAction = (action, proposal) =>
    {
      // All three values are read by name from the variables declared in CreateItems, each
      // declared with an empty string as its default.
      string componentId = action.GetValue("ComponentId");
      string name = action.GetValue("Name");
      string value = action.GetValue("Value");

      proposal.AddBeforeParameter(componentId, new Parameter(name, value));
    };


    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string AddAfterParameterAction = "TA-AddAfterParameter";

    /// <summary>
    /// This action adds an 'after' parameter for the specified component to the proposed track.
    /// </summary>
    private static readonly RuleAction<TrackProposal>.ActionLogic addAfterParameterAction = (action, proposal) =>
    {
      string componentId = action.GetValue("ComponentId");
      string name = action.GetValue("Name");
      string value = action.GetValue("Value");

      // Works like the 'before' action except that the parameter goes through AddAfterParameter,
      // and a new Parameter is built on each run.
      proposal.AddAfterParameter(componentId, new Parameter(name, value));
    };


    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string AddContrastTypesAction = "TA-AddContrastType";

    /// <summary>
    /// This action adds the specified contrast types flags to the proposed track.
    /// </summary>
    private static readonly RuleAction<TrackProposal>.ActionLogic addContrastTypesAction = (action, proposal) =>
    {
      // The stored text is turned into ContrastTypes with None as the fallback value, which is
      // also the default this action is registered with.
      ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);
      proposal.AddContrastTypes(contrastTypes);
    };


    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string AddTagAction = "TA-AddTag";

    /// <summary>
    /// This action adds a tag to the proposed track.
    /// </summary>
    private static readonly RuleAction<TrackProposal>.ActionLogic addTagAction = (action, proposal) =>
    {
      string tag = action.GetValue("Tag");
      proposal.AddTag(tag);
    };


    /// <summary>
    /// The name of this action.
    /// </summary>
    public const string AddNameTokenAction = "TA-AddNameToken";

    /// <summary>
    /// This action adds a name token to the proposed track.
    /// </summary>
    private static readonly RuleAction<TrackProposal>.ActionLogic addNameTokenAction = (action, proposal) =>
    {
      // The token is passed on as read, with no check for an empty value.
      string nameToken = action.GetValue("NameToken");
      proposal.AddNameToken(nameToken);
    };


    /// <summary>
    /// Initializes a new instance of the TrackProposalActions class.
    /// </summary>
    public TrackProposalActions()
    {
      // Filling Items in the constructor gives every instance all six actions.
      this.CreateItems();
    }

    private void CreateItems()
    {
      // Each entry uses the same constant as both its key in Items and the action's name, so a
      // lookup by name and the name the action reports stay equal.
      this.Items[RejectAction] = new RuleAction<TrackProposal>(RejectAction, "Reject the proposal.", rejectAction);

      this.Items[AddBeforeParameterAction] = new RuleAction<TrackProposal>(AddBeforeParameterAction, "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].", addBeforeParameterAction,
        new RuleVariable("ComponentId", ""), new RuleVariable("Name", ""), new RuleVariable("Value", ""));

      this.Items[AddAfterParameterAction] = new RuleAction<TrackProposal>(AddAfterParameterAction, "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].", addAfterParameterAction,
        new RuleVariable("ComponentId", ""), new RuleVariable("Name", ""), new RuleVariable("Value", ""));

      this.Items[AddContrastTypesAction] = new RuleAction<TrackProposal>(AddContrastTypesAction, "Add the specified [ContrastTypes] to the proposal.", addContrastTypesAction,
        new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));

      this.Items[AddTagAction] = new RuleAction<TrackProposal>(AddTagAction, "Add the specified [Tag] to the proposal.", addTagAction,
        new RuleVariable("Tag", ""));

      this.Items[AddNameTokenAction] = new RuleAction<TrackProposal>(AddNameTokenAction, "Add the specified [NameToken] to the proposal.", addNameTokenAction,
        new RuleVariable("NameToken", ""));
    }
  }
}
