/*
 * Defines string identifiers for values that can be observed during an acquisition and groups them
 * into experiment, environment and hardware sets. Each identifier is a group prefix plus a value
 * name, for example "Experiment." plus "CurrentTileIndex". Three private dictionaries, built once
 * by static field initializers, hold the identifiers of each group. Only the hardware dictionary
 * carries data: a tuple per identifier, which GetHardwareInfo hands out. The public id lists are
 * built from those dictionaries on first read, sorted, and then cached for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition
{
    public static class ObservableMapping
    {
        /// <summary>
        /// Each group prefix ends with a dot, which separates the prefix from the value name in
        /// every identifier built below.
        /// </summary>
        public static readonly string ZenService = "ZenService.";
        public static readonly string Analysis = "Analysis.";
        public static readonly string Experiment = "Experiment.";
        public static readonly string Environment = "Environment.";
        public static readonly string Hardware = "Hardware.";

        /// <summary>
        /// Experiment identifiers; each one is also a key of the experiment map, so it appears in
        /// ExperimentObservableIds and ObservableIds.
        /// </summary>
        public static readonly string IsExperimentRunning = Experiment + "IsExperimentRunning";
        public static readonly string IsExperimentPaused = Experiment + "IsExperimentPaused";
        public static readonly string ElapsedTimeInSeconds = Experiment + "ElapsedTimeInSeconds";
        public static readonly string ElapsedTimeInMinutes = Experiment + "ElapsedTimeInMinutes";
        public static readonly string CurrentBlockIndex = Experiment + "CurrentBlockIndex";
        public static readonly string CurrentZSliceIndex = Experiment + "CurrentZSliceIndex";
        public static readonly string CurrentTimePointIndex = Experiment + "CurrentTimePointIndex";
        public static readonly string CurrentTileIndex = Experiment + "CurrentTileIndex";
        public static readonly string CurrentSceneIndex = Experiment + "CurrentSceneIndex";
        public static readonly string ImageFileName = Experiment + "ImageFileName";

        /// <summary>
        /// Environment identifiers, all of them keys of the environment map.
        /// </summary>
        public static readonly string CurrentTimeHour = Environment + "CurrentTimeHour";
        public static readonly string CurrentTimeMinute = Environment + "CurrentTimeMinute";
        public static readonly string CurrentTimeSecond = Environment + "CurrentTimeSecond";
        public static readonly string CurrentTimeMillisecond = Environment + "CurrentTimeMillisecond";
        public static readonly string CurrentDateYear = Environment + "CurrentDateYear";
        public static readonly string CurrentDateMonth = Environment + "CurrentDateMonth";
        public static readonly string CurrentDateDay = Environment + "CurrentDateDay";
        public static readonly string FreeDiskSpaceInMBytes = Environment + "FreeDiskSpaceInMBytes";

        /// <summary>
        /// Incubation identifiers come in value/IsEnabled pairs per channel. Both members of a pair
        /// map to the same component in the hardware map: the value maps to the
        /// "Position"/"CurrentPosition" names and the other to "IsEnabled".
        /// </summary>
        public static readonly string IncubationChannel1Temperature = Hardware + "IncubationChannel1Temperature";
        public static readonly string IncubationChannel1IsEnabled = Hardware + "IncubationChannel1IsEnabled";
        public static readonly string IncubationChannel2Temperature = Hardware + "IncubationChannel2Temperature";
        public static readonly string IncubationChannel2IsEnabled = Hardware + "IncubationChannel2IsEnabled";
        public static readonly string IncubationChannel3Temperature = Hardware + "IncubationChannel3Temperature";
        public static readonly string IncubationChannel3IsEnabled = Hardware + "IncubationChannel3IsEnabled";
        public static readonly string IncubationChannel4Temperature = Hardware + "IncubationChannel4Temperature";
        public static readonly string IncubationChannel4IsEnabled = Hardware + "IncubationChannel4IsEnabled";
        public static readonly string IncubationAirHeaterTemperature = Hardware + "IncubationAirHeaterTemperature";
        public static readonly string IncubationAirHeaterIsEnabled = Hardware + "IncubationAirHeaterIsEnabled";
        public static readonly string IncubationCO2Concentration = Hardware + "IncubationCO2Concentration";
        public static readonly string IncubationCO2IsEnabled = Hardware + "IncubationCO2IsEnabled";
        public static readonly string IncubationO2Concentration = Hardware + "IncubationO2Concentration";
        public static readonly string IncubationO2IsEnabled = Hardware + "IncubationO2IsEnabled";

        /// <summary>
        /// Trigger identifiers do not share numbering with the IO card names they map to:
        /// TriggerDigitalIn5 resolves to "DigitalIn1", and so on up to TriggerDigitalIn8 and
        /// "DigitalIn4".
        /// </summary>
        public static readonly string TriggerDigitalIn5 = Hardware + "TriggerDigitalIn5";
        public static readonly string TriggerDigitalIn6 = Hardware + "TriggerDigitalIn6";
        public static readonly string TriggerDigitalIn7 = Hardware + "TriggerDigitalIn7";
        public static readonly string TriggerDigitalIn8 = Hardware + "TriggerDigitalIn8";
        /// <summary>
        /// The two shutter outputs map to "DigitalOutValue1" and "DigitalOutValue2", and
        /// TriggerDigitalOut7 and TriggerDigitalOut8 map to "DigitalOutValue3" and
        /// "DigitalOutValue4".
        /// </summary>
        public static readonly string TriggerDigitalOutTLShutter = Hardware + "TriggerDigitalOutTLShutter";
        public static readonly string TriggerDigitalOutRLShutter = Hardware + "TriggerDigitalOutRLShutter";
        public static readonly string TriggerDigitalOut7 = Hardware + "TriggerDigitalOut7";
        public static readonly string TriggerDigitalOut8 = Hardware + "TriggerDigitalOut8";

        /// <summary>
        /// Stage axes and focus use "Position" for both names in their tuples.
        /// </summary>
        public static readonly string StageX = Hardware + "StageX";
        public static readonly string StageY = Hardware + "StageY";
        public static readonly string Focus = Hardware + "Focus";

        /// <summary>
        /// Static initializers run in textual order after the identifier fields above, so every key
        /// is already assigned. Moving these fields above those identifiers would pass null keys,
        /// Dictionary.Add would throw ArgumentNullException, and static initialization of the type
        /// would fail. The values of the experiment and environment maps are all null; only their
        /// keys are used.
        /// </summary>
        private static Dictionary<string, object> experimentObservablesMap = CreateExperimentObservablesMap();
        private static Dictionary<string, object> environmentObservablesMap = CreateEnvironmentObservablesMap();
        /// <summary>
        /// Per identifier, the tuple holds the component id, two member names, and a flag that is
        /// true only for the IO card entries.
        /// </summary>
        private static Dictionary<string, Tuple<ComponentId, string, string, bool>> hardwareObservablesMap = CreateHardwareObservablesMap();

        /// <summary>
        /// Caches filled on first read of the matching property. Each property then returns the
        /// same list instance every time, so a change a caller makes to a returned list is seen by
        /// every later caller.
        /// </summary>
        private static List<string> observableIds;
        private static List<string> environmentObservableIds;
        private static List<string> experimentObservableIds;
        private static List<string> hardwareObservableIds;

        public static List<string> ObservableIds
        {
            get
            {
                // The combined list holds the experiment, environment and hardware keys and is
                // sorted as a whole. With these prefixes, all Environment entries come first, then
                // Experiment, then Hardware.
                if (observableIds == null)
                {
                    observableIds = CreateObservableIds();
                    SortListAlphabetically(observableIds);
                }

                return observableIds;
            }
        }

        public static List<string> EnvironmentObservableIds
        {
            get
            {
                if (environmentObservableIds == null)
                {
                    environmentObservableIds = new List<string>();
                    // Keys are copied in the dictionary's enumeration order and then sorted, so
                    // the result does not depend on that order.
                    foreach (KeyValuePair<string, object> pair in environmentObservablesMap)
                    {
                        environmentObservableIds.Add(pair.Key);
                    }

                    SortListAlphabetically(environmentObservableIds);
                }

                return environmentObservableIds;
            }
        }

        public static List<string> ExperimentObservableIds
        {
            get
            {
                if (experimentObservableIds == null)
                {
                    experimentObservableIds = new List<string>();
                    foreach (KeyValuePair<string, object> pair in experimentObservablesMap)
                    {
                        experimentObservableIds.Add(pair.Key);
                    }
                    
                    // After sorting, "Experiment.CurrentBlockIndex" comes first and
                    // "Experiment.IsExperimentRunning" comes last, whatever order the map
                    // initializer uses.
                    SortListAlphabetically(experimentObservableIds);
                }

                return experimentObservableIds;
            }
        }

        public static List<string> HardwareObservableIds
        {
            get
            {
                if (hardwareObservableIds == null)
                {
                    hardwareObservableIds = new List<string>();
                    foreach (KeyValuePair<string, Tuple<ComponentId, string, string, bool>> pair in hardwareObservablesMap)
                    {
                        hardwareObservableIds.Add(pair.Key);
                    }

                    // After sorting, "Hardware.Focus" comes first and
                    // "Hardware.TriggerDigitalOutTLShutter" comes last.
                    SortListAlphabetically(hardwareObservableIds);
                }

                return hardwareObservableIds;
            }
        }

        /// <summary>
        /// Returns the tuple for a hardware identifier, or null for any other string, including
        /// experiment and environment identifiers. For example, StageX gives
        /// (ComponentIds.StageAxisX, "Position", "Position", false), while CurrentDateDay gives
        /// null. A null argument makes ContainsKey throw ArgumentNullException. The returned tuple
        /// is the map's own instance, and its items are read-only.
        /// </summary>
        public static Tuple<ComponentId, string, string, bool> GetHardwareInfo(string observableId)
        {
            if (hardwareObservablesMap.ContainsKey(observableId))
            {
                return hardwareObservablesMap[observableId];
            }

            return null;
        }

        /// <summary>
        /// Only the keys matter here: every value is null, and the map serves as the set of
        /// experiment identifiers.
        /// </summary>
        private static Dictionary<string, object> CreateExperimentObservablesMap()
        {
            return new Dictionary<string, object>
            {
                {IsExperimentRunning, null},
                {IsExperimentPaused, null},
                {ElapsedTimeInMinutes, null},
                {ElapsedTimeInSeconds, null},
                {CurrentBlockIndex, null},
                {CurrentTimePointIndex, null},
                {CurrentZSliceIndex, null},
                {CurrentTileIndex, null},
                {CurrentSceneIndex, null},
                {ImageFileName, null},
            };
        }

        private static Dictionary<string, object> CreateEnvironmentObservablesMap()
        {
            return new Dictionary<string, object>
            {
                {CurrentTimeHour, null},
                {CurrentTimeMinute, null},
                {CurrentTimeSecond, null},
                {CurrentTimeMillisecond, null},
                {CurrentDateYear, null},
                {CurrentDateMonth, null},
                {CurrentDateDay, null},
                {FreeDiskSpaceInMBytes, null},
            };
        }

        private static Dictionary<string, Tuple<ComponentId, string, string, bool>> CreateHardwareObservablesMap()
        {
            // Each key may appear only once; a duplicate key in this initializer would make Add
            // throw during static initialization.
            return new Dictionary<string, Tuple<ComponentId, string, string, bool>>
            {
                {
                    IncubationChannel1Temperature,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel1, "Position", "CurrentPosition", false)
                },
                {
                    IncubationChannel1IsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel1, "IsEnabled", "IsEnabled", false)
                },
                {
                    IncubationChannel2Temperature,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel2, "Position", "CurrentPosition",
                        false)
                },
                {
                    IncubationChannel2IsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel2, "IsEnabled", "IsEnabled", false)
                },
                {
                    IncubationChannel3Temperature,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel3, "Position", "CurrentPosition",
                        false)
                },
                {
                    IncubationChannel3IsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel3, "IsEnabled", "IsEnabled", false)
                },
                {
                    IncubationChannel4Temperature,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel4, "Position", "CurrentPosition",
                        false)
                },
                {
                    IncubationChannel4IsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationTemperatureChannel4, "IsEnabled", "IsEnabled", false)
                },
                {
                    IncubationAirHeaterTemperature,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationAirHeaterChannel, "Position", "CurrentPosition", false)
                },
                {
                    IncubationAirHeaterIsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationAirHeaterChannel, "IsEnabled", "IsEnabled", false)
                },
                {
                    IncubationCO2Concentration,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationCO2Channel, "Position", "CurrentPosition", false)
                },
                {
                    IncubationCO2IsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationCO2Channel, "IsEnabled", "IsEnabled", false)
                },
                {
                    IncubationO2Concentration,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationO2Channel, "Position", "CurrentPosition", false)
                },
                {
                    IncubationO2IsEnabled,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IncubationO2Channel, "IsEnabled", "IsEnabled", false)
                },
                {TriggerDigitalIn5, new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalIn1", "DigitalIn1", true)},
                {TriggerDigitalIn6, new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalIn2", "DigitalIn2", true)},
                {TriggerDigitalIn7, new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalIn3", "DigitalIn3", true)},
                {TriggerDigitalIn8, new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalIn4", "DigitalIn4", true)},
                {
                    TriggerDigitalOutTLShutter,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalOutValue1", "DigitalOutValue1", true)
                },
                {
                    TriggerDigitalOutRLShutter,
                    new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalOutValue2", "DigitalOutValue2", true)
                },
                {TriggerDigitalOut7, new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalOutValue3", "DigitalOutValue3", true)},
                {TriggerDigitalOut8, new Tuple<ComponentId, string, string, bool>(ComponentIds.IOCard, "DigitalOutValue4", "DigitalOutValue4", true)},
                {StageX, new Tuple<ComponentId, string, string, bool>(ComponentIds.StageAxisX, "Position", "Position", false)},
                {StageY, new Tuple<ComponentId, string, string, bool>(ComponentIds.StageAxisY, "Position", "Position", false)},
                {Focus, new Tuple<ComponentId, string, string, bool>(ComponentIds.Focus, "Position", "Position", false)},
            };
        }

        /// <summary>
        /// Concatenates the keys of all three maps in group order and leaves sorting to the caller.
        /// The groups can share no key because each uses its own prefix, so the list has no
        /// duplicates: 10 experiment, 8 environment and 25 hardware entries give 43.
        /// </summary>
        private static List<string> CreateObservableIds()
        {
            List<string> result = new List<string>();

            foreach (KeyValuePair<string, object> pair in experimentObservablesMap)
            {
                result.Add(pair.Key);
            }

            foreach (KeyValuePair<string, object> pair in environmentObservablesMap)
            {
                result.Add(pair.Key);
            }

            foreach (KeyValuePair<string, Tuple<ComponentId, string, string, bool>> pair in hardwareObservablesMap)
            {
                result.Add(pair.Key);
            }

            return result;
        }

        private static void SortListAlphabetically(List<string> list)
        {
            // string.CompareTo compares by the current culture's rules rather than by raw
            // character codes. For these ASCII identifiers, "Environment.CurrentDateDay" still
            // sorts before "Experiment.CurrentBlockIndex" because 'n' precedes 'x'.
            list.Sort((action1, action2) => { return action1.CompareTo(action2); });
        }
    }
}
