/*
 * Assigns a compass heading to each successor of a light-path device and decides whether each
 * device is drawn, using delegates stored per device id and per component location. The static
 * constructor builds one DefaultMapping through CreateOcularMapping. GetSuccessorHeadings and
 * GetDeviceVisibility look up the registered function for a device, and fall back to an empty list
 * or to Visible when none is registered. The static successor functions share state only through
 * DefaultMapping.ActuallyAssignedHeadings, whose entries override their own choices. Most of them
 * place a successor through GetPossibleHeading, which keeps siblings apart and stops a successor
 * from pointing back at its device.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Compounds;
    using Zenlelio.Micro.Devices.Controls;
    using Zenlelio.Micro.Devices.Mtb;

    /// <summary>
    /// Holds two registries of mapping delegates plus a table of headings already assigned. Other
    /// instances can be built and filled through AddSuccessorMapping and AddVisibilityMapping. The
    /// static successor functions, however, always read assigned headings from DefaultMapping,
    /// never from the instance that called them, so a custom instance still shares that one table.
    /// </summary>
    public class LightPathMapping
    {
        /// <summary>
        /// Dictionary, that maps successor to the function which returns the mapping function
        /// </summary>
        private Dictionary<string, SuccessorMapping> successorMappings = new Dictionary<string, SuccessorMapping>();

        /// <summary>
        /// Dictionary, that maps component location to the function, determining the visibility
        /// </summary>
        private Dictionary<string, VisibilityMapping> visibilityMappings = new Dictionary<string, VisibilityMapping>();

        /// <summary>
        /// Keyed by component id string, the same Id the successor functions read from
        /// ComponentId.Id, plus the literal key "CSUControl" read by the two spinning-disk
        /// mappings. No code in this class adds entries; it is filled through the
        /// ActuallyAssignedHeadings getter. Where a successor functions checks it, an entry found
        /// here takes precedence over the heading the function would otherwise compute.
        /// </summary>
        private Dictionary<string, LightPathHeading> actuallyAssignedHeadings = new Dictionary<string, LightPathHeading>();

        /// <summary>
        /// Runs before the first use of any static member, so DefaultMapping is already built when
        /// a successor function reads DefaultMapping.ActuallyAssignedHeadings. The delegates
        /// registered during construction only dereference DefaultMapping when they are invoked, so
        /// building the mapping inside the static constructor does not recurse into it.
        /// </summary>
        static LightPathMapping()
        {
            DefaultMapping = LightPathMapping.CreateOcularMapping();
        }

        /// <summary>
        /// Determines how LightPath element's successors are mapped visually.
        /// </summary>
        /// <param name="device"> LightPath device to map </param>
        /// <param name="deviceHeading"> Heading, the selected component is mounted on </param>
        /// <param name="predecessorHeading"> Heading, the predecessor component is mounted on </param>
        /// <param name="lightPathType"> Type of lightpath </param>
        /// <param name="isInverted"> true, if the lightpath elem is inverted </param>
        /// <returns> List of LightPathHeading for successors </returns>
        public delegate List<LightPathHeading> SuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted);

        /// <summary>
        /// Determines, if a lightpath device should be visible
        /// </summary>
        /// <param name="componentLocation"> Component Location for device lookup </param>
        /// <param name="lightPathType"> LightPath type </param>
        /// <param name="isInverted"> IsInverted flag </param>
        /// <returns> Visibility </returns>
        public delegate Visibility VisibilityMapping(string componentLocation, LightPathType lightPathType, bool isInverted);

        /// <summary>
        /// Gets the default mapping
        /// </summary>
        public static LightPathMapping DefaultMapping { get; private set; }

        /// <summary>
        /// Gets the actuall assigned headings.
        /// </summary>
        public Dictionary<string, LightPathHeading> ActuallyAssignedHeadings
        {
            // Returns the live dictionary, not a copy, so callers add and remove entries on it
            // directly and the successor functions see the change at their next call.
            get { return this.actuallyAssignedHeadings; }
        }

        /// <summary>
        /// Maps observation path to south and epi path to north
        /// </summary>
        /// <param name="isInverted"> if true, invert the mapping </param>
        /// <returns> Inverted mapping </returns>
        public static LightPathHeading InvertedNorthSouthMapping(bool isInverted)
        {
            // False gives south and true gives north. InvertedSouthNorthMapping is its exact
            // mirror, so two calls with the same flag always give opposite headings; the
            // transmitted-light and lamp mappings use this one to sit opposite the observation
            // side.
            if (isInverted)
            {
                return LightPathHeading.North;
            }
            else
            {
                return LightPathHeading.South;
            }
        }

        /// <summary>
        /// Maps observation path to north and epi path to south
        /// </summary>
        /// <param name="isInverted"> if true, invert the mapping </param>
        /// <returns> Inverted mapping </returns>
        public static LightPathHeading InvertedSouthNorthMapping(bool isInverted)
        {
            // False gives north and true gives south. Most successor functions use this as the
            // default placement for a successor whose id they don't recognise, so on an upright
            // stand such a successor goes north and on an inverted one south.
            if (isInverted)
            {
                return LightPathHeading.South;
            }
            else
            {
                return LightPathHeading.North;
            }
        }

        /// <summary>
        /// Gets the opposite heading.
        /// </summary>
        /// <param name="heading"> Heading, to get the opposite </param>
        /// <returns> Opposite heading </returns>
        public static LightPathHeading GetOppositeHeading(LightPathHeading heading)
        {
            // Pairs each of the eight compass values with the value 180 degrees round from it.
            // GetPossibleHeading relies on this to keep a successor from being drawn back onto its
            // device: for example, a device at east makes west the forbidden direction.
            if (heading == LightPathHeading.West)
            {
                return LightPathHeading.East;
            }
            else if (heading == LightPathHeading.East)
            {
                return LightPathHeading.West;
            }
            else if (heading == LightPathHeading.North)
            {
                return LightPathHeading.South;
            }
            else if (heading == LightPathHeading.South)
            {
                return LightPathHeading.North;
            }
            else if (heading == LightPathHeading.NorthEast)
            {
                return LightPathHeading.SouthWest;
            }
            else if (heading == LightPathHeading.NorthWest)
            {
                return LightPathHeading.SouthEast;
            }
            else if (heading == LightPathHeading.SouthEast)
            {
                return LightPathHeading.NorthWest;
            }
            else if (heading == LightPathHeading.SouthWest)
            {
                return LightPathHeading.NorthEast;
            }

            // Undefined, and any value other than the eight handled above, comes back as
            // undefined. For a device with an undefined heading, GetPossibleHeading therefore
            // forbids only undefined, which its scan skips anyway.
            return LightPathHeading.Undefined;
        }

        /// <summary>
        /// Default Successor Mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> DefaultSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            // Serves the rear-port and LSM port changers registered in CreateOcularMapping. Each
            // successor first takes any heading already recorded for its id. Otherwise it asks for
            // the device's own heading, so the first unrecorded successor continues straight on
            // and later ones are moved by GetPossibleHeading. Example: a device at north with two
            // unrecorded successors gives north, then the lowest-valued heading that is not north,
            // south or undefined.
            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            // GetLightPath selects the successor list for the requested path type. The result
            // holds one heading per successor, index for index.
            LightPathInformation lightPath = device.GetLightPath(lightPathType);

            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // A recorded heading is added even if it repeats an earlier entry. Only the
                // GetPossibleHeading branch checks for collisions, and it does see recorded
                // values, because they are already in successorHeadings by then.
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else
                {
                    // The device heading is passed both as the wish and as the device position.
                    // Because a heading is never its own opposite, the wish is rejected only when
                    // an earlier sibling already holds it.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, deviceHeading, deviceHeading));
                }
            }

            return successorHeadings;
        }

        /// <summary>
        /// VivaTome filterchanger successor mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> IList<LightPathHeading> with one heading </returns>
        public static List<LightPathHeading> VivaTomeFilterChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            // Every type-checked mapping below starts this way: a device whose runtime type
            // doesn't match the function it was registered under is rejected with
            // NotSupportedException instead of being mapped.
            if (!(device is VivaTomeFilterChanger))
            {
                throw new NotSupportedException();
            }

            // Always returns exactly one heading, whatever the number of successors. Path types
            // other than observation and epi leave this value undefined, so the caller receives a
            // single undefined entry rather than an empty list.
            LightPathHeading outputHeading = LightPathHeading.Undefined;

            switch (lightPathType)
            {
                case LightPathType.Observation:
                    // On an inverted stand the successor goes south if the chain of observation
                    // predecessors reaches a camera adapter on the baseport changer's front port.
                    // Because of the short-circuit &&, IsObservationPathFromFrontPort is evaluated
                    // only when isInverted is true.
                    if (isInverted && IsObservationPathFromFrontPort(device))
                    {
                        outputHeading = LightPathHeading.South;
                    }
                    else
                    {
                        // Otherwise the output turns relative to the incoming light. A predecessor
                        // at east or west sends the successor north. Any other predecessor
                        // heading, including north, south, the diagonals and undefined, sends it
                        // east.
                        switch (predecessorHeading)
                        {
                            case LightPathHeading.East:                                
                            case LightPathHeading.West:
                                outputHeading = LightPathHeading.North;
                                break;
                            default:
                                outputHeading = LightPathHeading.East;
                                break;
                        }
                    }

                    break;

                case LightPathType.Reflected:
                    // The epi path passes straight through, so the successor keeps the
                    // predecessor's heading.
                    outputHeading = predecessorHeading;
                    break;

                default:
                    break;
            }

            // Path types other than these two fall through with the undefined value set above.
            return new List<LightPathHeading>() { outputHeading };
        }

        /// <summary>
        /// DoubleCameraAdapter successor mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> DoubleCameraAdapterSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            // Accepts the plain adapter and both changer variants, which CreateOcularMapping
            // registers against this same function.
            if (!(device is DoubleCameraAdapter) &&
                !(device is DoubleCameraAdapterChanger) &&
                !(device is MotorizedDoubleCameraAdapterChanger))
            {
                throw new NotSupportedException();
            }

            // Only the first observation-path successor is inspected, whichever lightPathType was
            // requested, and its id decides the pair of headings. A null or empty successor list
            // leaves the empty string, which matches no branch, so the fixed pair at the end is
            // returned.
            string observationPathSuccessorComponentId = string.Empty;

            if ((device.ObservationPath.Successors != null) && (device.ObservationPath.Successors.Count > 0))
            {
                observationPathSuccessorComponentId = device.ObservationPath.Successors[0].ComponentId.Id;
            }

            // string.Contains is ordinal and case-sensitive, and the branches are tried in order,
            // so an id holding "Left" takes this branch before any later marker is considered.
            // Left and Right produce the same call. With the device at north both headings equal
            // north, and the helper turns them into southWest and southEast.
            if (observationPathSuccessorComponentId.Contains("Left"))
            {
                // Passes the device heading first and north second.
                return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, deviceHeading, LightPathHeading.North);
            }
            else if (observationPathSuccessorComponentId.Contains("Right"))
            {                
                return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, deviceHeading, LightPathHeading.North);
            }
            else if (observationPathSuccessorComponentId.Contains("BaseportChanger_Frontport"))
            {
                // The front port of the baseport changer pairs the device heading with south. A
                // device at south therefore collapses to the northWest and northEast diagonals.
                return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, deviceHeading, LightPathHeading.South);
            }
            else if (observationPathSuccessorComponentId.Contains("BaseportChanger_Baseport"))
            {
                // Here the roles swap: south is passed first and the device heading second. A
                // device at south therefore yields northWest and northEast; any other device gives
                // south and the device heading, in the order the helper chooses.
                return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, LightPathHeading.South, deviceHeading);
            }
            else if (observationPathSuccessorComponentId.Contains("InfinitySpacePortChanger"))
            {
                // Same pairing as the left and right ports.
                return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, deviceHeading, LightPathHeading.North);
            }
            else if (observationPathSuccessorComponentId.Contains("Tube_Cameraport"))
            {                
                // On an inverted stand the tube camera port uses the same south-first pairing as
                // the baseport. On an upright stand it uses the device heading and north, like the
                // side ports.
                if (isInverted)
                {
                    return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, LightPathHeading.South, deviceHeading);
                }

                return DoubleCameraAdapterSuccessorMappingHelper(observationPathSuccessorComponentId, deviceHeading, LightPathHeading.North);
            }

            // No recognised id, including the case of no observation successor at all: a fixed
            // south, north pair is returned without consulting the helper.
            return new List<LightPathHeading>() { LightPathHeading.South, LightPathHeading.North };
        }

        /// <summary>
        /// Builds the two-heading result for a double camera adapter. When both inputs are equal
        /// the two would overlap, so they are replaced by two diagonals on the side away from that
        /// heading. Diagonal or undefined inputs have no replacement and stay equal. Example: first
        /// and second both east become southWest and northWest; an id without "Straight" then
        /// returns them swapped, as northWest, southWest.
        /// </summary>
        public static List<LightPathHeading> DoubleCameraAdapterSuccessorMappingHelper(string successorId, LightPathHeading first, LightPathHeading second)
        {
            if (first == second)
            {
                if (first == LightPathHeading.South)
                {
                    first = LightPathHeading.NorthWest;
                    second = LightPathHeading.NorthEast;
                }
                else if (first == LightPathHeading.North)
                {
                    first = LightPathHeading.SouthWest;
                    second = LightPathHeading.SouthEast;                    
                }
                else if (first == LightPathHeading.East)
                {
                    first = LightPathHeading.SouthWest;
                    second = LightPathHeading.NorthWest;
                }
                else if (first == LightPathHeading.West)
                {
                    first = LightPathHeading.SouthEast;
                    second = LightPathHeading.NorthEast;
                }
            }

            // The match is ordinal and case-sensitive, so an id containing only lower-case
            // "straight" gets the swapped order.
            if (successorId.Contains("Straight"))
            {
                return new List<LightPathHeading>() { first, second };
            }

            // The swapped order puts the second argument first. For a straight-through id, the
            // first argument, which is usually the device heading, leads the list.
            return new List<LightPathHeading>() { second, first };
        }

        /// <summary>
        /// Specimen successor mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> SpecimenSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is Specimen))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);            

            // Each path type places every successor on one heading by a fixed rule, so several
            // successors on the same path share a heading; only the oblique branch spreads them
            // out. Path types not listed here yield an empty list.
            if (lightPathType == LightPathType.Observation)
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    // Observation successors go north on an upright stand and south on an inverted
                    // one. No collision check is made.
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
            }
            else if (lightPathType == LightPathType.Reflected)
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    // One specific reflected-light lamp id is drawn to the west. Every other epi
                    // successor follows the observation side's north/south rule.
                    if (successor.ComponentId == ComponentIds.ReoRLLamp)
                    {
                        successorHeadings.Add(LightPathHeading.West);
                    }
                    else
                    {
                        successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                    }
                    
                }                
            }
            else if (lightPathType == LightPathType.Transmitted)
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    // Transmitted light uses the mirror rule, south when upright and north when
                    // inverted, so it sits opposite the observation successors.
                    successorHeadings.Add(LightPathMapping.InvertedNorthSouthMapping(isInverted));
                }
            }
            else if (lightPathType == LightPathType.Oblique)
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    // Passing the list built so far gives each successor the next unused diagonal,
                    // in the order southEast, southWest, northWest, northEast. A fifth successor
                    // and any after it get undefined.
                    successorHeadings.Add(LightPathMapping.GetPossibleObliqueHeading(successorHeadings));
                }
            }

            // The list may be empty, but never null.
            return successorHeadings;
        }

        /// <summary>
        /// IntermediateTube mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> IntermediateTubeSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is IntermediateTubeContrastChanger) &&
                !(device is IntermediateTube))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
                       
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else
                {
                    // Side ports are recognised by id text: "left" asks for west, "right" asks for
                    // east, and anything else asks for the north/south default. Each wish goes
                    // through GetPossibleHeading. So if the device itself sits at east, a "left"
                    // successor, which would point straight back at it, is moved to another free
                    // heading.
                    if (successor.ComponentId.Contains("left", true))
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.West, deviceHeading));
                    }
                    else if (successor.ComponentId.Contains("right", true))
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                    }
                    else
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathMapping.InvertedSouthNorthMapping(isInverted), deviceHeading));
                    }
                }                
            }

            // One heading per successor, in successor order, with no two taken from
            // GetPossibleHeading being equal unless every candidate was already used.
            return successorHeadings;
        }

        /// <summary>
        /// ReflectorChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> ReflectorChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is ReflectorChanger) &&
                !(device is ReflectorChanger2) && 
                !(device is BeamsplitterChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
           
            // Observation successors all continue on the device's own heading without a collision
            // check, so several successors stack on that one heading. Path types other than
            // observation and epi give an empty list.
            if (lightPathType == LightPathType.Observation)
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    successorHeadings.Add(deviceHeading);
                }
            }
            else if (lightPathType == LightPathType.Reflected)
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    // An epi successor with no observation predecessor and no observation
                    // successors lies outside the observation path and is drawn east. Successors
                    // that are also part of the observation path keep the device's heading.
                    if (successor.ObservationPath.Predecessor == null && successor.ObservationPath.Successors.Count == 0)
                    {
                        successorHeadings.Add(LightPathHeading.East);
                    }
                    else
                    {
                        successorHeadings.Add(deviceHeading);
                    }
                }
            }

            // Registered for both reflector changers and the beamsplitter changer, so all three
            // lay out their successors in the same way.
            return successorHeadings;
        }

        /// <summary>
        /// Condenser mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> CondenserSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is Condenser))
            {
                throw new NotSupportedException();
            }

            // Exactly one east heading is returned however many successors the device has, and
            // none of the other parameters is consulted.
            return new List<LightPathHeading>() { LightPathHeading.East };
        }
        
        /// <summary>
        /// BaseportChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> BaseportChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is BaseportChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);

            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // A heading already recorded for the successor wins over every id rule below.
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("_base", true))
                {
                    // A "_base" successor takes the north/south default directly, without
                    // GetPossibleHeading, so it is not checked against earlier headings or against
                    // the device's opposite. This test comes before "_front", so an id carrying
                    // both markers is treated as the base port.
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
                else if (successor.ComponentId.Contains("_front", true))
                {
                    // The front port asks for east.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                }
                else if (successor.ComponentId.Contains("eyepiece", true))
                {
                    // Eyepiece successors and unmatched ones make the same request: the
                    // north/south default passed through GetPossibleHeading. Example: upright
                    // stand, device at north, and a "_base" successor already given north. An
                    // eyepiece asking for north finds it occupied and receives the lowest-valued
                    // free heading that isn't south or undefined.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathMapping.InvertedSouthNorthMapping(isInverted), deviceHeading));
                }   
                else
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathMapping.InvertedSouthNorthMapping(isInverted), deviceHeading));
                }                
            }

            // Successor order decides who keeps a contested heading, because each
            // GetPossibleHeading call only sees the headings chosen before it.
            return successorHeadings;
        }
        
        /// <summary>
        /// InfinitySpaceportChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> InfinitySpaceportChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is Zenlelio.Micro.Devices.Mtb.InfinitySpacePortChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("left", true))
                {
                    // The left port asks for west.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.West, deviceHeading));
                }
                else if (successor.ComponentId.Contains("right", true))
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                }
                else if (successor.ComponentId.Contains("adapter", true))
                {
                    // Adapter successors ask for west, like the left port. If both are present,
                    // whichever comes later in the successor list is shifted by
                    // GetPossibleHeading. For example, "left" takes west first and an adapter
                    // after it moves to the next free heading.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.West, deviceHeading));
                }                   
                else
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathMapping.InvertedSouthNorthMapping(isInverted), deviceHeading));
                }                
            }

            // Unmatched successors fall back to the north/south default, still passed through the
            // collision check.
            return successorHeadings;
        }

        /// <summary>
        /// Sideport changer mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> SideportChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is SideportChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("left", true))
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.West, deviceHeading));
                }
                else if (successor.ComponentId.Contains("right", true))
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                }           
                else if (successor.ComponentId.Contains("cameraport", true))
                {
                    // The camera port asks for east and the double-adapter id asks for west, the
                    // same as right and left. Because "left" and "right" are tested first, an id
                    // containing either word never reaches these two tests.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                }
                else if (successor.ComponentId.Contains("double", true))
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.West, deviceHeading));
                }     
                else
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathMapping.InvertedSouthNorthMapping(isInverted), deviceHeading));
                }                
            }

            // All wishes here pass through GetPossibleHeading, so the result never repeats a
            // heading unless every candidate was exhausted.
            return successorHeadings;
        }

        /// <summary>
        /// CameraPortChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> CameraPortChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is CameraPortChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("back", true))
                {
                    // Unlike the side-port and baseport mappings, each recognised id gets a fixed
                    // heading with no GetPossibleHeading. Duplicates and headings pointing back at
                    // the device are therefore kept as they are. The tests run in order, back
                    // before front before left before external before internal, which settles ids
                    // that carry more than one marker.
                    successorHeadings.Add(LightPathHeading.North);
                }
                else if (successor.ComponentId.Contains("front", true))
                {
                    successorHeadings.Add(LightPathHeading.East);
                }
                else if (successor.ComponentId.Contains("left", true))
                {
                    successorHeadings.Add(LightPathHeading.West);
                }
                else if (successor.ComponentId.Contains("external", true))
                {
                    successorHeadings.Add(LightPathHeading.West);
                }
                else if (successor.ComponentId.Contains("internal", true))
                {
                    successorHeadings.Add(LightPathHeading.East);
                }
                else
                {
                    // Unmatched successors get the north/south default directly.
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
            }

            return successorHeadings;
        }

        /// <summary>
        /// TubeVisCamChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        /// <remarks>
        /// NARSW-2880 Use deviceHeading if Successor is "ExtFilterwheel" independent of isInverted, because "Filter" vertical mounted at TubeVisCam always look northwards outside.
        /// The north-south-mapping with its corresponding inversion in utitilty.xml looks only valid for "CSU", see also TubeVisCam.OnEvaluateLightPath.
        /// </remarks>
        public static List<LightPathHeading> TubeVisCamChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is TubeVisCamChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("left", true))
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.West, deviceHeading));
                }
                else if (successor.ComponentId.Contains("right", true))
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                }
                else if (successor.ComponentId.Contains("adapter", true))
                {
                    // On an inverted stand an adapter successor stays on the device's own heading;
                    // on an upright stand it asks for east. Asking for deviceHeading never clashes
                    // with the opposite rule, so that wish is changed only when an earlier
                    // successor already holds it.
                    if (isInverted)
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, deviceHeading, deviceHeading));
                    }
                    else
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                    }
                }
                else if (successor.ComponentId.Contains("ExtFilterwheel", true))
                {
                    // Tested after "adapter", so an id containing both words follows the adapter
                    // rule instead.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, deviceHeading, deviceHeading));
                }
                else
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathMapping.InvertedSouthNorthMapping(isInverted), deviceHeading));
                }
            }

            // Recorded headings, side ports and unmatched successors behave as in the side-port
            // mapping.
            return successorHeadings;
        }
        
        /// <summary>
        /// TwoTVVisibleCameraChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> TwoTVVisCamChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is TwoTVVisibleCameraChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("changer", true))
                {
                    // Successors whose id mentions "changer" are drawn east. All others take the
                    // north/south default directly, so two of them share a heading.
                    successorHeadings.Add(LightPathHeading.East);
                }
                else
                {
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
            }

            return successorHeadings;
        }

        /// <summary>
        /// TwoTVCamerasChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> TwoTVCamerasChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is TwoTVCamerasChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey(successor.ComponentId.Id))
                {
                    successorHeadings.Add(LightPathMapping.DefaultMapping.ActuallyAssignedHeadings[successor.ComponentId.Id]);
                }
                else if (successor.ComponentId.Contains("back", true))
                {
                    // A back-port successor continues on the device's heading, moved only if an
                    // earlier sibling already holds it.
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, deviceHeading, deviceHeading));
                }
                else
                {
                    // The north/south default is used unless the device itself already sits there.
                    // In that case east is requested instead, so the successor doesn't overlap its
                    // device. Example: upright stand with the device at north makes the default
                    // north, equal to deviceHeading, so east is requested; a device at west would
                    // send the successor north.
                    LightPathHeading inverted = LightPathMapping.InvertedSouthNorthMapping(isInverted);

                    if (inverted != deviceHeading)
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, inverted, deviceHeading));
                    }
                    else
                    {
                        successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, LightPathHeading.East, deviceHeading));
                    }                    
                }
            }

            // Successor order matters, because each GetPossibleHeading call only sees headings
            // chosen earlier in this loop.
            return successorHeadings;
        }

        /// <summary>
        /// FRAPSlider mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> FRAPSliderSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is FRAPSlider))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // Successors with "aotf" or "laserport" in their id take the north/south default,
                // and every other successor goes east. Both branches give the same result, and no
                // collision check is made, so several laser inputs share one heading.
                if (successor.ComponentId.Contains("aotf", true))
                {
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
                else if (successor.ComponentId.Contains("laserport", true))
                {
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
                else
                {
                    successorHeadings.Add(LightPathHeading.East);
                }
            }

            // Same shape as the TIRF slider mapping below.
            return successorHeadings;
        }

        /// <summary>
        /// TIRFSlider mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> TIRFSliderSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is TIRFSlider))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // Identical rule to the FRAP slider mapping: laser inputs take the north/south
                // default and everything else goes east.
                if (successor.ComponentId.Contains("aotf", true))
                {
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
                else if (successor.ComponentId.Contains("laserport", true))
                {
                    successorHeadings.Add(LightPathMapping.InvertedSouthNorthMapping(isInverted));
                }
                else
                {
                    successorHeadings.Add(LightPathHeading.East);
                }
            }

            return successorHeadings;
        }

        /// <summary>
        /// SpinningDiskPortChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> SpinningDiskPortChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is YokogawaCSUPortChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (lightPathType == LightPathType.Observation)
                {
                    LightPathHeading orientation = LightPathHeading.Undefined;

                    // The orientation comes from the heading recorded on DefaultMapping under the
                    // "CSUControl" key, and only when a Microscope instance exists and reports
                    // that device. Otherwise it stays undefined, which takes the diagonal branch
                    // below.
                    if ((Microscope.Instance != null) && (Microscope.Instance.HasDevice("CSUControl")) &&
                        LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey("CSUControl"))
                    {
                        orientation = LightPathMapping.DefaultMapping.ActuallyAssignedHeadings["CSUControl"];
                    }

                    // The text test matches any heading whose name contains west or east,
                    // diagonals included. For such a sideways orientation the left port follows
                    // that orientation and the top port takes the north/south default. Otherwise
                    // the left port goes northEast and the top port northWest. A successor
                    // matching neither "left" nor "top" adds nothing, so the list can be shorter
                    // than the successor list.
                    if (orientation.ToString().ToLower().Contains("west") || orientation.ToString().ToLower().Contains("east"))
                    {
                        if (successor.ComponentId.Contains("left", true))
                        {
                            successorHeadings.Add(orientation);
                        }
                        else if (successor.ComponentId.Contains("top", true))
                        {
                            LightPathHeading inverted = LightPathMapping.InvertedSouthNorthMapping(isInverted);
                            successorHeadings.Add(inverted);
                        }
                    }
                    else if (successor.ComponentId.Contains("left", true))
                    {
                        successorHeadings.Add(LightPathHeading.NorthEast);
                    }
                    else if (successor.ComponentId.Contains("top", true))
                    {
                        successorHeadings.Add(LightPathHeading.NorthWest);
                    }
                }
                else
                {
                    // On every other path type each successor gets the north/south default.
                    LightPathHeading inverted = LightPathMapping.InvertedSouthNorthMapping(isInverted);
                    successorHeadings.Add(inverted);
                }                
            }

            // Because unmatched observation successors are skipped, callers cannot assume one
            // heading per successor from this function.
            return successorHeadings;
        }

        /// <summary>
        /// SpinningDiskDichroicChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> SpinningDiskDichroicChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is YokogawaCSUDichroicChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // Successors that are the CSU port changer type, and every successor on the epi
                // path, are placed from the "CSUControl" orientation. All other successors keep
                // the device's heading.
                if ((successor is YokogawaCSUPortChanger) || lightPathType == LightPathType.Reflected)
                {
                    LightPathHeading orientation = LightPathHeading.Undefined;

                    if ((Microscope.Instance != null) && (Microscope.Instance.HasDevice("CSUControl")) &&
                        LightPathMapping.DefaultMapping.ActuallyAssignedHeadings.ContainsKey("CSUControl"))
                    {
                        orientation = LightPathMapping.DefaultMapping.ActuallyAssignedHeadings["CSUControl"];
                    }

                    // "west" is tested first, so any orientation naming west (west, northWest,
                    // southWest) gives northEast, and any naming east gives northWest. North,
                    // south and undefined pass through unchanged. Example: southEast lowers to
                    // "southeast", which has no "west" but contains "east", so the result is
                    // northWest.
                    if (orientation.ToString().ToLower().Contains("west"))
                    {
                        successorHeadings.Add(LightPathHeading.NorthEast);
                    }
                    else if (orientation.ToString().ToLower().Contains("east"))
                    {
                        successorHeadings.Add(LightPathHeading.NorthWest);
                    }
                    else
                    {
                        successorHeadings.Add(orientation);
                    }
                }
                else
                {
                    successorHeadings.Add(deviceHeading);
                }
            }

            // One heading per successor, with no collision check between them.
            return successorHeadings;
        }
        
        /// <summary>
        /// SpinningDisk mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> true, if visible </returns>
        public static bool SpinningDiskHelper(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            // Returns true for every input without reading any parameter.
            return true;
        }
       
        /// <summary>
        /// RLLampChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> RLLampChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is ReflectedLightLampChanger))
            {
                throw new NotSupportedException();
            }

            // Two headings are offered first: the device's own heading and the transmitted-style
            // default, south when upright and north when inverted. Each successor removes the
            // heading it takes, and later ones get a free heading, so no two successors share one.
            List<LightPathHeading> headings = new List<LightPathHeading>();
            headings.Add(deviceHeading);
            headings.Add(LightPathMapping.InvertedNorthSouthMapping(isInverted));
			
            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);

            // HXP120Shutter has to be mapped to offset heading when combined with Colibris (because Colibri has same heading)
            // "LedController" has same meaning as "Colibri" for Advanced Microscopes, because it's the same device in different carriers
            bool hasCombinedColibris = false;
            // The first pass only records which of the two special successors are present. When
            // the shutter is present, it is the successor that receives headings[0], the device
            // heading. The LED id is matched only when no shutter is present.
            bool hasColibri = false;

            foreach (LightPathDevice successor in lightPath.Successors)
            {
                if (successor.ComponentId == ComponentIds.HXP120Shutter)
                {
                    hasCombinedColibris = true;
                }
                else if (successor.ComponentId == ComponentIds.Colibri)
                {
                    hasColibri = true;
                }
            }

            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // If not set device map it either to in predicate defined north or just to the next availabe heading
                if (headings.Count == 0)
                {
                    successorHeadings.Add(LightPathMapping.GetPossibleHeading(successorHeadings, deviceHeading, deviceHeading));
                }
                else if (headings.Count == 1)
                {
                    // Once a single heading remains, the next successor takes it unconditionally.
                    // Example, upright stand, device at west, successors [LED, lamp]: the LED
                    // matches the next test and takes west, leaving [south], and the lamp then
                    // gets south. In the order [lamp, LED], the lamp takes index 1, south, leaving
                    // [west], and the LED gets west.
                    successorHeadings.Add(headings[0]);
                    headings.RemoveAt(0);
                }
                // Check, if Colibris are positioned within EpiPath or Combined
                else if ((hasCombinedColibris && successor.ComponentId == ComponentIds.HXP120Shutter) ||
                         (!hasCombinedColibris && hasColibri != false && successor.ComponentId == ComponentIds.Colibri))
                {
                    successorHeadings.Add(headings[0]);
                    headings.RemoveAt(0);
                }
                else
                {
                    // While two headings remain, a successor that doesn't match takes the second
                    // one, the north/south default.
                    successorHeadings.Add(headings[1]);
                    headings.RemoveAt(1);
                }
            }

            // With the shutter present and an LED also listed, the LED is not matched and receives
            // whichever heading the shutter leaves.
            return successorHeadings;
        }

        /// <summary>
        /// Colibri/HXP120Shutter mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> ColibriHXP120ShutterSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is Colibri) &&
                !(device is HXP120Shutter))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            // Successors get east only when this device's predecessor is the reflected-light lamp
            // changer and the device sits on the south heading upright, or north inverted. That is
            // the second heading RLLampChangerSuccessorMapping hands out. In every other case the
            // list is empty.
            if ((lightPath.Predecessor.ComponentId == ComponentIds.RLLampChanger) && (deviceHeading == LightPathMapping.InvertedNorthSouthMapping(isInverted)))
            {
                foreach (LightPathDevice successor in lightPath.Successors)
                {
                    successorHeadings.Add(LightPathHeading.East);
                }
            }
            
            // Every successor that qualifies gets the same east heading.
            return successorHeadings;
        }

        /// <summary>
        /// TLLampChanger mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="predecessorHeading"> that holds, were predecessor is mounted </param>
        /// <param name="type"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <param name="isInverted"> if true, switch north and south </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> TLLampChangerSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is TransmittedLightLampChanger))
            {
                throw new NotSupportedException();
            }

            List<LightPathHeading> successorHeadings = new List<LightPathHeading>();
            LightPathInformation lightPath = device.GetLightPath(lightPathType);
            
            foreach (LightPathDevice successor in lightPath.Successors)
            {
                // A "right" successor goes east. Among the others, when the device's
                // transmitted-light predecessor is a Specimen, the first one is drawn west and
                // later ones fall back to the default, because west is then already in the list.
                // Example: predecessor Specimen, upright stand, successors [a, b] gives a west and
                // b south.
                if (successor.ComponentId.Contains("right", true))
                {
                    successorHeadings.Add(LightPathHeading.East);
                }
                else if ((device.TransmittedLightPath.Predecessor is Specimen) && (!successorHeadings.Contains(LightPathHeading.West)))
                {
                    successorHeadings.Add(LightPathHeading.West);
                }
                else
                {
                    successorHeadings.Add(LightPathMapping.InvertedNorthSouthMapping(isInverted));
                }                
            }

            // Non-right successors after the first share the south/north default heading.
            return successorHeadings;
        }

        /// <summary>
        /// Zoom mapping
        /// </summary>
        /// <param name="device"> that holds the lightpath </param>
        /// <param name="deviceHeading"> that holds, were device is mounted </param>
        /// <param name="lightPathType"> type of lightpath (ObservationPath, TransmittedLightPath, EpiPath) </param>
        /// <returns> successor headings </returns>
        public static List<LightPathHeading> ZoomSuccessorMapping(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, Zenlelio.Micro.Devices.LightPathType lightPathType, bool isInverted)
        {
            if (!(device is Zenlelio.Micro.Devices.Mtb.Zoom))
            {
                throw new NotSupportedException();
            }

            // On the epi path exactly two headings, west then east, are returned whatever the
            // successor count.
            if (lightPathType == LightPathType.Reflected)
            {
                return new List<LightPathHeading>() { LightPathHeading.West, LightPathHeading.East };
            }

            // Every other path gives no headings.
            return new List<LightPathHeading>();
        }

        /// <summary>
        /// Visible Mapping Method
        /// </summary>
        /// <param name="componentLocation"> Component Location for device lookup </param>
        /// <param name="lightPathType"> LightPath type </param>
        /// <param name="isInverted"> IsInverted flag </param>
        /// <returns> LightPathHeading </returns>
        public static Visibility VisibleMapping(string componentLocation, LightPathType lightPathType, bool isInverted)
        {
            // Ignores its arguments and gives the same answer that GetDeviceVisibility returns for
            // an unregistered location.
            return Visibility.Visible;
        }

        /// <summary>
        /// Collapsed Mapping Method
        /// </summary>
        /// <param name="componentLocation"> Component Location for device lookup </param>
        /// <param name="lightPathType"> LightPath type </param>
        /// <param name="isInverted"> IsInverted flag </param>
        /// <returns> LightPathHeading </returns>
        public static Visibility CollapsedMapping(string componentLocation, LightPathType lightPathType, bool isInverted)
        {
            // In WPF, Collapsed removes the element from layout, so it takes no space in the
            // diagram.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Hidden Mapping Method
        /// </summary>
        /// <param name="componentLocation"> Component Location for device lookup </param>
        /// <param name="lightPathType"> LightPath type </param>
        /// <param name="isInverted"> IsInverted flag </param>
        /// <returns> LightPathHeading </returns>
        public static Visibility HiddenMapping(string componentLocation, LightPathType lightPathType, bool isInverted)
        {
            // In WPF, Hidden keeps the element's layout space but doesn't draw it, so the
            // positions around it stay as if the device were shown.
            return Visibility.Hidden;
        }
        
        /// <summary>
        /// Creates a Ocular Mapping object
        /// </summary>
        /// <returns> LightPathMapping object </returns>
        public static LightPathMapping CreateOcularMapping()
        {
            // Builds a fresh mapping on each call; only the static constructor's result becomes
            // DefaultMapping. Successor keys are matched against device.ComponentId.Id, and
            // visibility keys against the component location that callers pass to
            // GetDeviceVisibility.
            LightPathMapping mapping = new LightPathMapping();

            // Add Successor Mappings
            mapping.AddSuccessorMapping("MTBObject", LightPathMapping.SpecimenSuccessorMapping);
            // Several ids share one function, and that function's type check accepts each of the
            // device classes it is registered for.
            mapping.AddSuccessorMapping("MTBReflectorChanger", LightPathMapping.ReflectorChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBReflectorChanger2", LightPathMapping.ReflectorChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBBaseportChanger", LightPathMapping.BaseportChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBSideportChanger", LightPathMapping.SideportChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBCameraPortChanger", LightPathMapping.CameraPortChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBInfinitySpacePortChanger", LightPathMapping.InfinitySpaceportChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBDoubleCameraAdapter", LightPathMapping.DoubleCameraAdapterSuccessorMapping);
            mapping.AddSuccessorMapping("MTBDoubleCameraAdapterChanger", LightPathMapping.DoubleCameraAdapterSuccessorMapping);
            mapping.AddSuccessorMapping("MotorizedDoubleCameraAdapterChanger", LightPathMapping.DoubleCameraAdapterSuccessorMapping);
            mapping.AddSuccessorMapping("MTBIntermediateTubeContrastChanger", LightPathMapping.IntermediateTubeSuccessorMapping);
            mapping.AddSuccessorMapping("MTBIntermediateTube", LightPathMapping.IntermediateTubeSuccessorMapping);
            mapping.AddSuccessorMapping("MTBBeamsplitterChanger", LightPathMapping.ReflectorChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBTubeVisCamChanger", LightPathMapping.TubeVisCamChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTB2TVCamerasChanger", LightPathMapping.TwoTVCamerasChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTB2TVVisCamChanger", LightPathMapping.TwoTVVisCamChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBRearportChanger", LightPathMapping.DefaultSuccessorMapping);
            mapping.AddSuccessorMapping("MTBRLRearportChanger", LightPathMapping.DefaultSuccessorMapping);
            mapping.AddSuccessorMapping("MTBRLRearportLSM", LightPathMapping.DefaultSuccessorMapping);
            mapping.AddSuccessorMapping("MTBTLPortLSMChanger", LightPathMapping.DefaultSuccessorMapping);
            mapping.AddSuccessorMapping("MTBTIRFAngle", LightPathMapping.TIRFSliderSuccessorMapping);
            mapping.AddSuccessorMapping("MTBFRAP", LightPathMapping.FRAPSliderSuccessorMapping);
            // This id and the SD62 filter changer id below also appear as hidden in the visibility
            // list. The two dictionaries are independent, and GetSuccessorHeadings doesn't consult
            // visibility, so their successors are still mapped when asked.
            mapping.AddSuccessorMapping("MTBCSUDichroicChanger", LightPathMapping.SpinningDiskDichroicChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBCSUPortSwitch", LightPathMapping.SpinningDiskPortChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBElnerioSD62FilterChanger", LightPathMapping.VivaTomeFilterChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBRLLampChanger", LightPathMapping.RLLampChangerSuccessorMapping);
            mapping.AddSuccessorMapping("MTBFLLEDController", LightPathMapping.ColibriHXP120ShutterSuccessorMapping);
            mapping.AddSuccessorMapping("MTBHXP120Shutter", LightPathMapping.ColibriHXP120ShutterSuccessorMapping);
            mapping.AddSuccessorMapping("MTBTLLampChanger", LightPathMapping.TLLampChangerSuccessorMapping);
            mapping.AddSuccessorMapping("Condenser", LightPathMapping.CondenserSuccessorMapping);
            mapping.AddSuccessorMapping("MTBZoom", LightPathMapping.ZoomSuccessorMapping);

            // Add Visibility Mappings
            mapping.AddVisibilityMapping("MTBCameraAdapterCalibrationTargetChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapterFocusAdjust", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapterXAdjust", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapterYAdjust", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapterPhiAdjust", LightPathMapping.HiddenMapping);
            // Camera adapter locations combine the adapter with the changer port it sits on,
            // including Straight and Deflected variants, and every one of them is hidden.
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTB2TVCamerasChanger_Back", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTB2TVCamerasChanger_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTB2TVCamerasChanger_Top", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBBaseportChanger_Baseport", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBBaseportChanger_Baseport_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBBaseportChanger_Baseport_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBBaseportChanger_Frontport", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBBaseportChanger_Frontport_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBBaseportChanger_Frontport_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCSU_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCSU_Top", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBInfinitySpacePortChanger_Cameraport", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBInfinitySpacePortChanger_Cameraport_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBInfinitySpacePortChanger_Cameraport_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBIntermediateTube_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBIntermediateTube_Left_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBIntermediateTube_Left_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBIntermediateTube_Right", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBIntermediateTube_Right_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBIntermediateTube_Right_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Cameraport", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Left_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Left_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Right", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Right_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBSideportChanger_Right_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBTube_Cameraport", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBTube_Cameraport_Deflected", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBTube_Cameraport_Straight", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBTube_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBTube_Top", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBElnerioSD62", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBNone_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBNone_Right", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCameraPortChanger_Back", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCameraPortChanger_Front", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCameraPortChanger_Left", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCameraPortChanger_External", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCameraAdapter_MTBCameraPortChanger_Internal", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCondenserContrastChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCondenserFocus", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCondenserFrontLensChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTLApertureStop", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSUDichroicChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULeftEmissionFilterChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSUTopEmissionFilterChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSUPortSwitch", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSUShutter", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSUDiskSpeed", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBElnerioSD62CalibrationOnOffChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBElnerioSD62FilterChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBElnerioSD62GridChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBElnerioSD62LEDOnOffChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBElnerioSD62OnOffChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBElnerioSD62Shutter", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLApoTomeFocus", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLApoTomePhase", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLApoTomeGridChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF1LaserLine1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF1LaserLine2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF1LaserLine3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF1LaserLine4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF1LaserLine5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF1LaserLine6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF2LaserLine1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF2LaserLine2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF2LaserLine3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF2LaserLine4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF2LaserLine5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBAOTF2LaserLine6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserModuleShutter", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserModuleFilterChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFLLEDCombiner1234", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFLLEDCombiner12", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLED1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLED2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFLLEDCombiner34", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLED3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLED4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFLLEDShutter", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLSutterLambdaDGExcitationChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLSutterLambdaDGTransmissionChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLSutterLambdaDGShutter", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDL450Lamp", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDL450ContrastChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDL450BestModeOnOffChanger", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULaserLine1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULaserLine2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULaserLine3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULaserLine4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULaserLine5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBCSULaserLine6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFRAPLaserLine1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFRAPLaserLine2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFRAPLaserLine3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFRAPLaserLine4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFRAPLaserLine5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBFRAPLaserLine6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTIRFLaserLine1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTIRFLaserLine2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTIRFLaserLine3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTIRFLaserLine4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTIRFLaserLine5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBTIRFLaserLine6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDiracLaser1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDiracLaser2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDiracLaser3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDiracLaser4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDiracLaser5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBDiracLaser6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserShutter1", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserShutter2", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserShutter3", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserShutter4", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserShutter5", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBLaserShutter6", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLLEDR", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLLEDG", LightPathMapping.HiddenMapping);
            mapping.AddVisibilityMapping("MTBRLLEDB", LightPathMapping.HiddenMapping);
            // From here on the entries are collapsed rather than hidden, so they take no room in
            // the layout.
            mapping.AddVisibilityMapping("MTBMicroscopeManager", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBRLTLSwitch", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("Incubation", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("CombinedColibri", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("ImmersionController", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBCoupledZoom", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("IOCard", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("LaserModule", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBLaserModule", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("ApoTomeProcessing", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("VivaTome2Processing", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBTLPrescanLamp", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBRLPrescanLamp", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBFiberlight1", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBFiberlight2", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBFiberlight3", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBOtherLamp_Fiberlight1", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBOtherLamp_Fiberlight2", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBOtherLamp_Fiberlight3", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBExtFilterwheel_UNKNOWN", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBExtFilterwheel_UNKNOWN2", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBExtShutter_UNKNOWN", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBExtShutter_UNKNOWN2", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("Vitro", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("MTBHalfPupilAngleChanger", LightPathMapping.CollapsedMapping);
            mapping.AddVisibilityMapping("LinkamHeatingStage", LightPathMapping.CollapsedMapping);

            return mapping;
        }

        /// <summary>
        /// Adds a successor mapping function
        /// </summary>
        /// <param name="componentId"> ComponentId to map function to </param>
        /// <param name="mapping"> Mapping function </param>
        public void AddSuccessorMapping(string componentId, SuccessorMapping mapping)
        {
            // Uses the dictionary indexer, so registering the same id again replaces the earlier
            // function instead of throwing.
            this.successorMappings[componentId] = mapping;
        }

        /// <summary>
        /// Gets successor headings using mappings
        /// </summary>
        /// <param name="device"> LightPath device, the successors should be mapped </param>
        /// <param name="deviceHeading"> Heading to be mapped </param>
        /// <param name="predecessorHeading"> Predecessor heading </param>
        /// <param name="lightPathType"> Type of lightpath (ObservationPath, EpiPath, TransmittedLightPath) </param>
        /// <param name="isInverted"> If true, swap north and south </param>
        /// <returns> List of headings </returns>
        public List<LightPathHeading> GetSuccessorHeadings(LightPathDevice device, LightPathHeading deviceHeading, LightPathHeading predecessorHeading, LightPathType lightPathType, bool isInverted)
        {
            SuccessorMapping mapping;

            // The lookup uses ComponentId.Id exactly as stored, with the default string comparison
            // for Dictionary, which is ordinal and case-sensitive.
            bool result = this.successorMappings.TryGetValue(device.ComponentId.Id, out mapping);

            if (!result)
            {
                // An unregistered device has no placed successors, and the caller gets a new empty
                // list rather than null.
                return new List<LightPathHeading>();
            }
            else
            {
                // The registered function throws NotSupportedException when the device's runtime
                // type isn't one its type check accepts. So an id registered against the wrong
                // function fails at this call, not at registration.
                return mapping(device, deviceHeading, predecessorHeading, lightPathType, isInverted);
            }
        }

        /// <summary>
        /// Adds a visibility mapping function
        /// </summary>
        /// <param name="componentLocation"> ComponentId to map function to </param>
        /// <param name="mapping"> Mapping function </param>
        public void AddVisibilityMapping(string componentLocation, VisibilityMapping mapping)
        {
            // Same replace-on-repeat behaviour as AddSuccessorMapping, but the keys here are
            // component locations, not component ids.
            this.visibilityMappings[componentLocation] = mapping;
        }

        /// <summary>
        /// Gets visibility using mapping
        /// </summary>
        /// <param name="componentLocation"> Component Location for device lookup </param>
        /// <param name="lightPathType"> LightPath type </param>
        /// <param name="isInverted"> IsInverted flag </param>
        /// <returns> LightPathHeading </returns>
        public Visibility GetDeviceVisibility(string componentLocation, LightPathType lightPathType, bool isInverted)
        {
            // Devices on the oblique observation path are always shown. This check runs before the
            // dictionary lookup, so even a location registered as hidden or collapsed appears on
            // that path.
            if (lightPathType == LightPathType.Oblique)
            {
                return Visibility.Visible;
            }

            VisibilityMapping mapping;

            bool result = this.visibilityMappings.TryGetValue(componentLocation, out mapping);

            if (!result)
            {
                return Visibility.Visible;
            }
            else
            {
                return mapping(componentLocation, lightPathType, isInverted);
            }
        }

        /// <summary>
        /// Finds places, that are not occupied
        /// </summary>
        /// <param name="successorHeadings"> List of successor headings </param>
        /// <param name="desiredHeading"> Heading wished </param>
        /// <param name="deviceHeading"> Heading of the device</param>
        /// <returns> LightPathHeading, that is not occupied or occupies it self </returns>
        private static LightPathHeading GetPossibleHeading(List<LightPathHeading> successorHeadings, LightPathHeading desiredHeading, LightPathHeading deviceHeading)
        {
            // The wish is returned unless an earlier sibling already holds it or it points
            // straight back at the device. In that case Enum.GetValues lists the headings in
            // ascending order of their underlying values, and the first that is free, not the
            // opposite and not undefined is taken. Example: device at east and a wish for west.
            // West is the opposite, so the scan picks the lowest-valued free heading other than
            // west.
            LightPathHeading opposite = GetOppositeHeading(deviceHeading);

            // If Heading not occupied return it, else get another one
            if (successorHeadings.Contains(desiredHeading) || desiredHeading == opposite)
            {
                foreach (LightPathHeading heading in Enum.GetValues(typeof(LightPathHeading)))
                {
                    if (!successorHeadings.Contains(heading) && (heading != opposite) && (heading != LightPathHeading.Undefined))
                    {
                        return heading;
                    }
                }
            }
            else
            {
                return desiredHeading;
            }

            // Reached only when every candidate is taken. The caller then receives the original
            // wish, even though it collides.
            return desiredHeading;
        }

        /// <summary>
        /// Gets a oblique heading
        /// </summary>
        /// <param name="successorHeadings"> List of successor headings </param>
        /// <returns> An oblique heading, west, north, undefined </returns>
        private static LightPathHeading GetPossibleObliqueHeading(List<LightPathHeading> successorHeadings)
        {
            // Hands out only diagonals, going clockwise from southEast, so oblique successors
            // never sit on the straight axes. Once all four diagonals are used, undefined is
            // returned.
            if (!successorHeadings.Contains(LightPathHeading.SouthEast))
            {
                return LightPathHeading.SouthEast;
            }
            else if (!successorHeadings.Contains(LightPathHeading.SouthWest))
            {
                return LightPathHeading.SouthWest;
            }
            else if (!successorHeadings.Contains(LightPathHeading.NorthWest))
            {
                return LightPathHeading.NorthWest;
            }
            else if (!successorHeadings.Contains(LightPathHeading.NorthEast))
            {
                return LightPathHeading.NorthEast;
            }

            return LightPathHeading.Undefined;
        }

        /// <summary>
        /// Checks if the observationpath is from the baseport changer to the front port direction.
        /// </summary>
        /// <param name="device"> current element</param>
        /// <returns>If the observation path is to the front port or not</returns>
        private static bool IsObservationPathFromFrontPort(LightPathDevice device)
        {
            // Walks the observation path backwards, one predecessor per recursive call, until it
            // meets a CameraAdapter, whose id alone gives the answer. A chain that ends without an
            // adapter returns false. Only the nearest adapter counts: an adapter on another port
            // stops the walk even if a front-port adapter lies further up. The recursion depth
            // equals the distance to that adapter.
            if (device == null)
            {
                return false;
            }

            if (device is CameraAdapter)
            {
                return device.ComponentId.Contains("BaseportChanger_Frontport");
            }

            return device.ObservationPath.Predecessor != null
                && IsObservationPathFromFrontPort(device.ObservationPath.Predecessor);
        }
    }
}
