/*
 * Builds the catalogue of named actions that rules can apply to a NodeProposal. Each action pairs
 * a constant name and a description with a delegate and its declared variables. The constructor
 * fills the catalogue once, so every instance carries all actions ready for lookup by name. Each
 * delegate reads its settings from the RuleAction by variable name, converts them where needed,
 * and then calls one mutating member of the proposal. The parameter, tag, name-token and
 * contrast-type actions only add to the proposal, while Reject and ChangeNodeType alter its state.
 */
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup
{
    public class NodeProposalActions : RuleActionCollection<NodeProposal>
    {
        /// <summary>
        /// Each constant is both the key in Items and the name given to its RuleAction, so the two
        /// always agree; the shared NA- prefix sets action names apart from the NC- condition
        /// names.
        /// </summary>
        public const string RejectAction = "NA-Reject";
        public const string AddBeforeParameterAction = "NA-AddBeforeParameter";
        public const string AddAfterParameterAction = "NA-AddAfterParameter";
        public const string AddContrastTypesAction = "NA-AddContrastType";
        public const string AddTagAction = "NA-AddTag";
        public const string AddNameTokenAction = "NA-AddNameToken";
        public const string ChangeNodeTypeAction = "NA-ChangeNodeType";
        public const string AddChangerElementContrastTypesAction = "NA-AddChangerElementContrastTypes";
        public const string AddContextChangerElementContrastTypesAction = "NA-AddContextChangerElementContrastTypes";
        public const string AddChangerElementNameTokenAction = "NA-AddChangerElementNameToken";

        /// <summary>
        /// Items is filled at construction, so a new instance needs no further setup call before
        /// its actions are looked up.
        /// </summary>
        public NodeProposalActions()
        {
            CreateItems();
        }

        /// <summary>
        /// Registers one RuleAction per constant, keyed by that constant. The RuleVariable entries
        /// after each delegate declare the names the delegate reads with GetValue, together with
        /// their default values.
        /// </summary>
        private void CreateItems()
        {
            Items[RejectAction] = new RuleAction<NodeProposal>(RejectAction,
                                                               "Reject the proposal.",
                                                               (action, proposal) =>
                                                               {
                                                                   // Takes no variables; the whole effect lies in the
                                                                   // proposal's Reject method.
                                                                   proposal.Reject();
                                                               });
            Items[AddBeforeParameterAction] = new RuleAction<NodeProposal>(AddBeforeParameterAction,
                                                                           "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
                                                                           (action, proposal) =>
                                                                           {
                                                                               // The three values are read by the names declared
                                                                               // below. Each defaults to an empty string, so an
                                                                               // action configured without them passes empty
                                                                               // strings through to AddBeforeParameter.
                                                                               string componentId = action.GetValue("ComponentId");
                                                                               string name = action.GetValue("Name");
                                                                               string value = action.GetValue("Value");
                                                                               // The component id selects which component the
                                                                               // parameter belongs to, while name and value travel
                                                                               // together in one Parameter; unlike the action
                                                                               // below, this one calls AddBeforeParameter.
                                                                               proposal.AddBeforeParameter(componentId, new Parameter(name, value));
                                                                           },
                                                                           new RuleVariable("ComponentId", string.Empty),
                                                                           new RuleVariable("Name", string.Empty),
                                                                           new RuleVariable("Value", string.Empty));
            Items[AddAfterParameterAction] = new RuleAction<NodeProposal>(AddAfterParameterAction,
                                                                          "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
                                                                          (action, proposal) =>
                                                                          {
                                                                              // Same variables and defaults as the 'before'
                                                                              // action; only the target method differs.
                                                                              string componentId = action.GetValue("ComponentId");
                                                                              string name = action.GetValue("Name");
                                                                              string value = action.GetValue("Value");
                                                                              proposal.AddAfterParameter(componentId, new Parameter(name, value));
                                                                          },
                                                                          new RuleVariable("ComponentId", string.Empty),
                                                                          new RuleVariable("Name", string.Empty),
                                                                          new RuleVariable("Value", string.Empty));
            Items[AddContrastTypesAction] = new RuleAction<NodeProposal>(AddContrastTypesAction,
                                                                         "Add the specified [ContrastTypes] to the proposal.",
                                                                         (action, proposal) =>
                                                                         {
                                                                             // The text is converted to ContrastTypes with None
                                                                             // as the fallback, so both the default variable
                                                                             // value "None" and any text that falls back hand
                                                                             // None to AddContrastTypes.
                                                                             ContrastTypes contrastTypes = Micro.Utilities.PropertyConverter.GetEnumFromString<ContrastTypes>(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);
                                                                             proposal.AddContrastTypes(contrastTypes);
                                                                         },
                                                                         new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));
            Items[AddTagAction] = new RuleAction<NodeProposal>(AddTagAction,
                                                               "Add the specified [Tag] to the proposal.",
                                                               (action, proposal) =>
                                                               {
                                                                   string tag = action.GetValue("Tag");
                                                                   // The tag text is passed through unchanged, so with
                                                                   // the default an empty string is added.
                                                                   proposal.AddTag(tag);
                                                               },
                                                               new RuleVariable("Tag", string.Empty));
            Items[AddNameTokenAction] = new RuleAction<NodeProposal>(AddNameTokenAction,
                                                                     "Add the specified [NameToken] to the proposal.",
                                                                     (action, proposal) =>
                                                                     {
                                                                         string nameToken = action.GetValue("NameToken");
                                                                         // Works like the tag action but for name tokens; no
                                                                         // trimming or checking happens here.
                                                                         proposal.AddNameToken(nameToken);
                                                                     },
                                                                     new RuleVariable("NameToken", string.Empty));
            Items[ChangeNodeTypeAction] = new RuleAction<NodeProposal>(ChangeNodeTypeAction,
                                                                       "Change the node type to the specified [NodeType].",
                                                                       (action, proposal) =>
                                                                       {
                                                                           // Unreadable text falls back to NodeType.None, which
                                                                           // is then stored on the proposal like any other
                                                                           // value.
                                                                           NodeType nodeType = Micro.Utilities.PropertyConverter.GetEnumFromString<NodeType>(action.GetValue("NodeType"), NodeType.None);
                                                                           // The type is assigned before the switch, so the
                                                                           // name token below is added only once the proposal
                                                                           // already carries its new type.
                                                                           proposal.NodeType = nodeType;

                                                                           // Only Source and Sink add a token: a source gets
                                                                           // the head device's component name, and a sink gets
                                                                           // the name of the head's configuration. Every other
                                                                           // type, None included, adds nothing.
                                                                           switch (nodeType)
                                                                           {
                                                                               case NodeType.Source:
                                                                                   proposal.AddNameToken(proposal.Head.ComponentName);
                                                                                   break;
                                                                               case NodeType.Sink:
                                                                                   proposal.AddNameToken(proposal.Head.Configuration.Name);
                                                                                   break;
                                                                           }
                                                                       },
                                                                       new RuleVariable("NodeType", NodeType.None.ToString()));
            Items[AddChangerElementContrastTypesAction] = new RuleAction<NodeProposal>(AddChangerElementContrastTypesAction,
                                                                                       "Add the contrast types which the current changer item of this node's device supports.",
                                                                                       (action, proposal) =>
                                                                                       {
                                                                                           // Takes no variables; the contrast types come from
                                                                                           // the proposal itself through
                                                                                           // AddChangerElementContrastTypes.
                                                                                           proposal.AddChangerElementContrastTypes();
                                                                                       });
            Items[AddContextChangerElementContrastTypesAction] = new RuleAction<NodeProposal>(AddContextChangerElementContrastTypesAction,
                                                                       "Add the contrast types which the current changer item of this node's reference device supports.",
                                                                       (action, proposal) =>
                                                                       {
                                                                           // Counterpart of the action above that goes through
                                                                           // AddContextChangerElementContrastTypes; its
                                                                           // description names the reference device's changer
                                                                           // item rather than the node's own device.
                                                                           proposal.AddContextChangerElementContrastTypes();
                                                                       });

            Items[AddChangerElementNameTokenAction] = new RuleAction<NodeProposal>(AddChangerElementNameTokenAction,
                                                                                   "Add a name token with the name of the current changer item of this node's device.",
                                                                                   (action, proposal) =>
                                                                                   {
                                                                                       // Takes no variables; the token text is produced by
                                                                                       // the proposal in AddChangerElementNameToken.
                                                                                       proposal.AddChangerElementNameToken();
                                                                                   });
        }
    }
}
