/*
 * Builds the catalogue of named conditions that rules test against a NodeProposal, each one a
 * delegate that returns true or false from the condition's variables and the proposal's state. The
 * constructor fills the catalogue once per instance. Some conditions hand tag, contrast-type,
 * light-path-type and device lookups straight to the proposal. Others compare successor counts,
 * integrate a band spectrum taken from the proposal's light-path information, or inspect the
 * node's own or reference device when it is a changer, a reflector changer or an AOTF. Text
 * variables are parsed through PropertyConverter with a fallback chosen per condition, and that
 * fallback decides whether a missing or unreadable setting makes the test pass or fail. The static
 * emptyReflectorIds list is shared by all instances and read only by the empty-reflector
 * condition.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.LM;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.SmartSetup
{
    public class NodeProposalConditions : RuleConditionCollection<NodeProposal>
    {
        /// <summary>
        /// Each constant is both the Items key and the name passed to its RuleCondition; the NC-
        /// prefix keeps condition names apart from the NA- action names.
        /// </summary>
        public const string HasTagCondition = "NC-HasTag";
        public const string HasContrastTypesCondition = "NC-HasContrastTypes";
        public const string HasLightPathTypeCondition = "NC-HasLightPathType";
        public const string HasComponentIdCondition = "NC-HasComponentId";
        public const string HasDeviceTypeCondition = "NC-HasDeviceType";
        public const string HasNoSuccessorsCondition = "NC-HasNoSuccessors";
        public const string HasMinSuccessorsCondition = "NC-HasMinSuccessors";
        public const string HasMaxSuccessorsCondition = "NC-HasMaxSuccessors";
        public const string HasMinSignalFromPredecessorCondition = "NC-HasMinSignalFromPredecessor";
        public const string HasMinSignalTowardSuccessorCondition = "NC-HasMinSignalTowardSuccessor";
        public const string HasChangerElementTypeCondition = "NC-HasChangerElementType";
        public const string HasAnyEmptyReflectorElementCondition = "NC-HasAnyEmptyReflectorElement";
        public const string HasContextChangerElementTypeCondition = "NC-HasContextChangerElementType";
        public const string HasMinWavelengthAreasCondition = "NC-HasMinWavelengthAreas";
        public const string HasChangerElementUniqueNameCondition = "NC-HasChangerElementUniqueName";
        public const string HasAOTFFunctionCondition = "NC-HasAOTFFunction";        

        /// <summary>
        /// Items is filled at construction, so an instance can be queried for any condition right
        /// away.
        /// </summary>
        public NodeProposalConditions()
        {
            CreateItems();
        }

        /// <summary>
        /// Registers one RuleCondition per constant. The RuleVariable entries after each delegate
        /// declare the names read with GetValue and their defaults; a condition with no entries,
        /// such as HasNoSuccessors or the empty-reflector check, ignores its condition argument.
        /// </summary>
        private void CreateItems()
        {
            Items[HasTagCondition] = new RuleCondition<NodeProposal>(HasTagCondition,
                                                                     "The proposal has the specified [Tag].",
                                                                     (condition, proposal) =>
                                                                     {
                                                                         string tag = condition.GetValue("Tag");
                                                                         // The tag is passed unchanged, and how it is
                                                                         // matched, including the empty default, is decided
                                                                         // by the proposal's HasTag.
                                                                         return proposal.HasTag(tag);
                                                                     },
                                                                     new RuleVariable("Tag", string.Empty));
            Items[HasContrastTypesCondition] = new RuleCondition<NodeProposal>(HasContrastTypesCondition,
                                                                               "The proposal has the specified [ContrastTypes].",
                                                                               (condition, proposal) =>
                                                                               {
                                                                                   // Unreadable text falls back to ContrastTypes.Unknown,
                                                                                   // the same value as the default, and the comparison
                                                                                   // itself is left to the proposal's HasContrastTypes.
                                                                                   ContrastTypes contrastTypes = Micro.Utilities.PropertyConverter.GetEnumFromString<ContrastTypes>(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);
                                                                                   return proposal.HasContrastTypes(contrastTypes);
                                                                               },
                                                                               new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));
            Items[HasLightPathTypeCondition] = new RuleCondition<NodeProposal>(HasLightPathTypeCondition,
                                                                               "The node has the specified [LightPathType]",
                                                                               (condition, proposal) =>
                                                                               {
                                                                                   // The test is plain equality, so the proposal's
                                                                                   // LightPathType must equal the parsed value exactly.
                                                                                   // With the default, or any text that falls back,
                                                                                   // only a proposal whose type is None matches.
                                                                                   LightPathType lightPathType = Micro.Utilities.PropertyConverter.GetEnumFromString<LightPathType>(condition.GetValue("LightPathType"), LightPathType.None);
                                                                                   return proposal.LightPathType == lightPathType;
                                                                               },                                                                               
                                                                               new RuleVariable("LightPathType", LightPathType.None.ToString()));
            Items[HasComponentIdCondition] = new RuleCondition<NodeProposal>(HasComponentIdCondition,
                                                                             "The node has a component with the specified [ComponentId]",
                                                                             (condition, proposal) =>
                                                                             {
                                                                                 string componentId = condition.GetValue("ComponentId");
                                                                                 // Uses the HasDevice overload that takes a component
                                                                                 // id string; the overload that takes a Type serves
                                                                                 // the next condition.
                                                                                 return proposal.HasDevice(componentId);
                                                                             },
                                                                             new RuleVariable("ComponentId", string.Empty));
            Items[HasDeviceTypeCondition] = new RuleCondition<NodeProposal>(HasDeviceTypeCondition,
                                                                            "The node has a device with the specified [DeviceType]",
                                                                            (condition, proposal) =>
                                                                            {
                                                                                // Type.GetType resolves the text as a type name. A
                                                                                // type outside the calling assembly and mscorlib
                                                                                // needs an assembly-qualified name, and a name that
                                                                                // cannot be resolved yields null, which is then
                                                                                // passed on to HasDevice.
                                                                                Type deviceType = Type.GetType(condition.GetValue("DeviceType"));
                                                                                return proposal.HasDevice(deviceType);
                                                                            },
                                                                            new RuleVariable("DeviceType", string.Empty));
            Items[HasNoSuccessorsCondition] = new RuleCondition<NodeProposal>(HasNoSuccessorsCondition,
                                                                              "The node has no successors in the light path.",
                                                                              (condition, proposal) =>
                                                                              {
                                                                                  // Gives the same outcome as HasMaxSuccessors with
                                                                                  // its default Maximum of 0, but with nothing to
                                                                                  // configure.
                                                                                  return proposal.SuccessorCount == 0;
                                                                              });
            Items[HasMinSuccessorsCondition] = new RuleCondition<NodeProposal>(HasMinSuccessorsCondition,
                                                                               "The node has at least [Minimum] successors in the light path.",
                                                                               (condition, proposal) =>
                                                                               {
                                                                                   // When Minimum cannot be read, the fallback
                                                                                   // Int32.MaxValue makes the test fail for any count
                                                                                   // below Int32.MaxValue, while the declared default
                                                                                   // "0" makes it pass for every count of 0 or more.
                                                                                   // Example: Minimum "2" with 3 successors gives 3 >=
                                                                                   // 2, true.
                                                                                   int minimum = Micro.Utilities.PropertyConverter.GetInt32FromString(condition.GetValue("Minimum"), Int32.MaxValue);
                                                                                   return proposal.SuccessorCount >= minimum;
                                                                               },
                                                                               new RuleVariable("Minimum", "0"));
            Items[HasMaxSuccessorsCondition] = new RuleCondition<NodeProposal>(HasMaxSuccessorsCondition,
                                                                               "The node has at most [Maximum] successors in the light path.",
                                                                               (condition, proposal) =>
                                                                               {
                                                                                   // Mirrors the minimum test. When Maximum cannot be
                                                                                   // read, the fallback Int32.MinValue fails every
                                                                                   // count above Int32.MinValue, while the default "0"
                                                                                   // passes only when there are no successors. Example:
                                                                                   // Maximum "1" with 2 successors gives 2 <= 1, false.
                                                                                   int maximum = Micro.Utilities.PropertyConverter.GetInt32FromString(condition.GetValue("Maximum"), Int32.MinValue);
                                                                                   return proposal.SuccessorCount <= maximum;
                                                                               },
                                                                               new RuleVariable("Maximum", "0"));
            Items[HasMinSignalFromPredecessorCondition] = new RuleCondition<NodeProposal>(HasMinSignalFromPredecessorCondition,
                                                                                          "The integrated spectrum from the predecessor is above the [Threshold].",
                                                                                          (condition, proposal) =>
                                                                                          {
                                                                                              // Threshold defaults to an empty string and so falls
                                                                                              // back to 0 here, which reduces the test to a
                                                                                              // non-zero spectrum whose integral is at least 0.
                                                                                              double threshold = Micro.Utilities.PropertyConverter.GetDoubleFromInvariantString(condition.GetValue("Threshold"), 0);
                                                                                              // The false argument is passed as given; its meaning
                                                                                              // lies in GetBandSpectrumFromPredecessor.
                                                                                              BandSpectrum predecessorSpectrum = proposal.LightPathInformation.GetBandSpectrumFromPredecessor(false);
                                                                                              // The Zero check comes first and short-circuits, so
                                                                                              // a proposal that receives no spectrum fails even
                                                                                              // for a threshold of 0 or below, and Integrate is
                                                                                              // never called for it. Example: with threshold 5, an
                                                                                              // integral of 4.2 gives false and an integral of
                                                                                              // exactly 5 gives true, because the comparison is
                                                                                              // inclusive.
                                                                                              return (predecessorSpectrum != BandSpectrum.Zero) && (predecessorSpectrum.Integrate() >= threshold);
                                                                                          },
                                                                                          new RuleVariable("Threshold", string.Empty));
            Items[HasMinSignalTowardSuccessorCondition] = new RuleCondition<NodeProposal>(HasMinSignalTowardSuccessorCondition,
                                                                                          "The integrated spectrum toward the successor with the specified [SuccessorId] is above the [Threshold].",
                                                                                          (condition, proposal) =>
                                                                                          {
                                                                                              double threshold = Micro.Utilities.PropertyConverter.GetDoubleFromInvariantString(condition.GetValue("Threshold"), 0);
                                                                                              // SuccessorId selects which outgoing branch's
                                                                                              // spectrum is measured; its empty default is passed
                                                                                              // unchanged to GetBandSpectrumTowardSuccessor.
                                                                                              string successorId = condition.GetValue("SuccessorId");
                                                                                              BandSpectrum successorSpectrum = proposal.LightPathInformation.GetBandSpectrumTowardSuccessor(successorId, false);
                                                                                              // Same rule as the predecessor check: a Zero
                                                                                              // spectrum fails before any integration, and the
                                                                                              // threshold comparison includes equality.
                                                                                              return (successorSpectrum != BandSpectrum.Zero) && (successorSpectrum.Integrate() >= threshold);
                                                                                          },
                                                                                          new RuleVariable("Threshold", string.Empty),
                                                                                          new RuleVariable("SuccessorId", string.Empty));
            Items[HasChangerElementTypeCondition] = new RuleCondition<NodeProposal>(HasChangerElementTypeCondition,
                                                                                    "The node's device is a changer whose current item has the specified [ChangerElementType].",
                                                                                    (condition, proposal) =>
                                                                                    {
                                                                                        // The variable defaults to an empty string, which
                                                                                        // falls back to ChangerElementType.None, so a
                                                                                        // condition left unset matches only a current item
                                                                                        // whose type is None.
                                                                                        ChangerElementType type = Micro.Utilities.PropertyConverter.GetEnumFromString<ChangerElementType>(condition.GetValue("ChangerElementType"), ChangerElementType.None);
                                                                                        Changer changer = proposal.Head as Changer;
                                                                                        if(changer == null)
                                                                                            return false;
                                                                                        return changer.CurrentChangerItem.Type == type;
                                                                                    },                                                                                    
                                                                                    new RuleVariable("ChangerElementType", string.Empty));
            Items[HasAnyEmptyReflectorElementCondition] = new RuleCondition<NodeProposal>(HasAnyEmptyReflectorElementCondition,
                                                                                          "The node's device is a reflector changer whose items contain any empty position.",
                                                                                          (condition, proposal) =>
                                                                                          {
                                                                                              ReflectorChanger changer = proposal.Head as ReflectorChanger;
                                                                                              if(changer == null)
                                                                                                  return false;
                                                                                              // Every configured changer element is scanned, not
                                                                                              // only the current one, so the test holds as soon as
                                                                                              // any position carries one of the listed UniqueName
                                                                                              // values; a configuration with no elements returns
                                                                                              // false.
                                                                                              foreach (ChangerElementConfiguration changerElement in changer.Configuration.ChangerElements)
                                                                                              {
                                                                                                  // List.Contains uses the default string equality, so
                                                                                                  // matching is exact and case-sensitive.
                                                                                                  if (emptyReflectorIds.Contains(changerElement.UniqueName))
                                                                                                      return true;
                                                                                              }
                                                                                              return false;
                                                                                          });
            Items[HasContextChangerElementTypeCondition] = new RuleCondition<NodeProposal>(HasContextChangerElementTypeCondition,
                                                                                    "The node's reference device is a changer whose current item has the specified [ChangerElementType].",
                                                                                    (condition, proposal) =>
                                                                                    {
                                                                                        // Makes the same test as HasChangerElementType, with
                                                                                        // the same None fallback for unset text, but on the
                                                                                        // proposal's ReferenceDevice instead of its head.
                                                                                        ChangerElementType type = Micro.Utilities.PropertyConverter.GetEnumFromString<ChangerElementType>(condition.GetValue("ChangerElementType"), ChangerElementType.None);
                                                                                        Changer changer = proposal.ReferenceDevice as Changer;
                                                                                        if(changer == null)
                                                                                            return false;
                                                                                        return changer.CurrentChangerItem.Type == type;
                                                                                    },
                                                                                    new RuleVariable("ChangerElementType", string.Empty));            
            Items[HasMinWavelengthAreasCondition] = new RuleCondition<NodeProposal>(HasMinWavelengthAreasCondition,
                                                                                    "The node's device is a changer whose current item has at least [Minimum] wavelength areas.",
                                                                                    (condition, proposal) =>
                                                                                    {
                                                                                        // Here the fallback is 0, so an unreadable Minimum,
                                                                                        // like the default "0", lets every element type
                                                                                        // handled below pass.
                                                                                        int minimum = Micro.Utilities.PropertyConverter.GetInt32FromString(condition.GetValue("Minimum"), 0);
                                                                                        Changer changer = proposal.Head as Changer;
                                                                                        if(changer == null)
                                                                                            return false;
                                                                                        ChangerElementConfiguration currentChangerItem = changer.CurrentChangerItem;
                                                                                        // Each element type keeps its wavelength areas on
                                                                                        // its own configuration class, so the item is cast
                                                                                        // to the class matching its Type before the count is
                                                                                        // read. For a SpectralInfluencer the transmission
                                                                                        // areas are counted. Example: Minimum "2" with a
                                                                                        // reflector holding 3 areas gives 3 >= 2, true.
                                                                                        switch (currentChangerItem.Type)
                                                                                        {
                                                                                            case ChangerElementType.ReflectorElement :
                                                                                                ReflectorConfiguration reflectorElement = currentChangerItem as ReflectorConfiguration;
                                                                                                return reflectorElement.WavelengthAreas.Count >= minimum;
                                                                                            case ChangerElementType.ColorSplitter :
                                                                                                ColorBeamSplitterConfiguration colorSplitterElement = currentChangerItem as ColorBeamSplitterConfiguration;
                                                                                                return colorSplitterElement.WavelengthAreas.Count >= minimum;
                                                                                            case ChangerElementType.EmissionFilterElement :
                                                                                                EmissionFilterConfiguration emissionFilterElement = currentChangerItem as EmissionFilterConfiguration;
                                                                                                return emissionFilterElement.WavelengthAreas.Count >= minimum;
                                                                                            case ChangerElementType.ExcitationFilterElement :
                                                                                                ExcitationFilterConfiguration excitationFilterElement = currentChangerItem as ExcitationFilterConfiguration;
                                                                                                return excitationFilterElement.WavelengthAreas.Count >= minimum;
                                                                                            case ChangerElementType.SpectralInfluencer:
                                                                                                SpectralInfluencerConfiguration spectralInfluencerElement = currentChangerItem as SpectralInfluencerConfiguration;
                                                                                                return spectralInfluencerElement.TransmissionWavelengthAreas.Count >= minimum;
                                                                                        }
                                                                                        // Element types with no case above never pass,
                                                                                        // whatever the Minimum.
                                                                                        return false;
                                                                                    },
                                                                                    new RuleVariable("Minimum", "0"));
            Items[HasChangerElementUniqueNameCondition] = new RuleCondition<NodeProposal>(HasChangerElementUniqueNameCondition,
                                                                                    "The node's device is a changer whose current item has the specified [UniqueName].",
                                                                                    (condition, proposal) =>
                                                                                    {
                                                                                        string uniqueName = condition.GetValue("UniqueName");
                                                                                        Changer changer = proposal.Head as Changer;
                                                                                        if(changer == null)
                                                                                            return false;
                                                                                        ChangerElementConfiguration currentChangerItem = changer.CurrentChangerItem;
                                                                                        // String == is exact and case-sensitive, so the
                                                                                        // empty default matches only an item whose
                                                                                        // UniqueName is empty.
                                                                                        return currentChangerItem.UniqueName == uniqueName;
                                                                                    },
                                                                                    new RuleVariable("UniqueName", string.Empty));
            Items[HasAOTFFunctionCondition] = new RuleCondition<NodeProposal>(HasAOTFFunctionCondition,
                                                                                    "The node's device is an AOTF and has the specified [Function].",
                                                                                    (condition, proposal) =>
                                                                                    {
                                                                                        string function = condition.GetValue("Function");
                                                                                        // Unset or unreadable text falls back to None.
                                                                                        AOTFFunctions reqFunction = Micro.Utilities.PropertyConverter.GetEnumFromString<AOTFFunctions>(function, AOTFFunctions.None);
                                                                                        // A request of None returns false at once, before
                                                                                        // the head device is looked at.
                                                                                        if (reqFunction == AOTFFunctions.None)
                                                                                            return false;
                                                                                        // A head that is not an AOTF makes the cast yield
                                                                                        // null and the condition false rather than an error.
                                                                                        AOTF aotf = proposal.Head as AOTF;
                                                                                        if(aotf == null)
                                                                                            return false;
                                                                                        // The test is a bitwise overlap, so it passes when
                                                                                        // the configured functions share at least one bit
                                                                                        // with the requested value. If the request combines
                                                                                        // several bits, any one of them being present is
                                                                                        // enough.
                                                                                        return (aotf.Configuration.Functions & reqFunction) != AOTFFunctions.None;
                                                                                    },
                                                                                    new RuleVariable("Function", string.Empty));
        }

        /// <summary>
        /// Holds the UniqueName values that HasAnyEmptyReflectorElement treats as empty reflector
        /// positions; the list is static, so every instance reads the same entries.
        /// </summary>
        private static List<string> emptyReflectorIds = new List<string>()
        {
            "Reflector.none",
            "Reflector.424931-0000-000",
            "Reflector.424920-0000-000",
            "Reflector.424933-0000-000"
        };
    }
}
