/*
 * Gathers the device parameters that define a structured-illumination acquisition setup (grid,
 * objective, reflector, four LEDs, zoom, filter wheels, excitation filter, camera and optovar)
 * into one object. ExtractDevicesStateFromParameters builds a state by looking each parameter up
 * in a ParameterCollectionGroup by component id and name. Merge overlays one state onto another
 * field by field. The typed read-only properties then turn the stored Parameter objects into plain
 * values. Each of them falls back to a fixed default (ApoTomeGrid.One, 0, false or an empty
 * string) when its parameter is missing, so callers can read any value without checking for null
 * first.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Each Parameter property may be null, meaning the setting was not present in the source it
    /// came from; the derived value properties below rely on that convention.
    /// </summary>
    public class ApoTomeDevicesState
    {
        // empty constructor to be placed in collection
        public ApoTomeDevicesState()
        {
            Valid = false;
        }

        // Construct from existing instance of ApoTomeDevicesState
        public ApoTomeDevicesState(ApoTomeDevicesState other)
        {
            // Assigns each Parameter reference one by one, so a Parameter property added to this
            // class must also be listed here and in Merge, or copies and merges will silently drop
            // it.
            Valid = other.Valid;
            GridParameter = other.GridParameter;
            ObjectivePositionParameter = other.ObjectivePositionParameter;
            ReflectorPositionParameter = other.ReflectorPositionParameter;
            Led1EnabledParameter = other.Led1EnabledParameter;
            Led2EnabledParameter = other.Led2EnabledParameter;
            Led3EnabledParameter = other.Led3EnabledParameter;
            Led4EnabledParameter = other.Led4EnabledParameter;
            ZoomPositionParameter = other.ZoomPositionParameter;
            ExternalFilterPositionParameter = other.ExternalFilterPositionParameter;
            Filter1PositionParameter = other.Filter1PositionParameter;
            Filter2PositionParameter = other.Filter2PositionParameter;
            SutterDG4PositionParameter = other.SutterDG4PositionParameter;
            GenericCameraParameter = other.GenericCameraParameter;
            OptovarPositionParameter = other.OptovarPositionParameter;
        }

        #region Properties
        /// Whether this is a valid ApoTomeDevicesState that actually contains
        /// requested data?
        public bool Valid
        {
            get;
            set;
        }

        /// The Grid Parameter 
        public Parameter GridParameter
        {
            get;
            set;
        }

        /// The Objective Position Parameter 
        public Parameter ObjectivePositionParameter
        {
            get;
            set;
        }

        /// The Reflector Position Parameter 
        public Parameter ReflectorPositionParameter
        {
            get;
            set;
        }

        /// The LED1 Enable Parameter
        public Parameter Led1EnabledParameter
        {
            get;
            set;
        }

        /// The LED2 Enable Parameter
        public Parameter Led2EnabledParameter
        {
            get;
            set;
        }

        /// The LED3 Enable Parameter
        public Parameter Led3EnabledParameter
        {
            get;
            set;
        }

        /// The LED4 Enable Parameter
        public Parameter Led4EnabledParameter
        {
            get;
            set;
        }

        /// The Zoom Position Parameter
        public Parameter ZoomPositionParameter
        {
            get;
            set;
        }

        /// The External Filter ShutterChanger Position Parameter
        public Parameter ExternalFilterPositionParameter
        {
            get;
            set;
        }

        /// The Filter1 Position Parameter
        public Parameter Filter1PositionParameter
        {
            get;
            set;
        }

        /// The Filter2 Position Parameter
        public Parameter Filter2PositionParameter
        {
            get;
            set;
        }


        /// The Generic Camera Parameter 
        public Parameter GenericCameraParameter
        {
            get;
            set;
        }

        /// The Optovar Position Parameter            
        public Parameter OptovarPositionParameter
        {
            get;
            set;
        }


        /// The Sutter DG4 Position Parameter           
        public Parameter SutterDG4PositionParameter
        {
            get;
            set;
        }
        
        /// The current Grid (1 or 2)
        public ApoTomeGrid Grid
        {
            get
            {
                // A missing grid parameter and an unparsable grid value both resolve to
                // ApoTomeGrid.One, since that is also the default passed to the string-to-enum
                // conversion.
                if (GridParameter != null)
                {
                    return PropertyConverter.GetEnumFromString(GridParameter.Value, ApoTomeGrid.One);
                }

                return ApoTomeGrid.One;
            }
        }

        /// Get the ObjectivePosition value
        public int ObjectivePosition
        {
            get
            {
                // Returns 0 both when the parameter is absent and when its value cannot be read as
                // an integer, so 0 cannot tell "no objective data" apart from an actual position
                // 0; the other integer positions below follow the same rule.
                return (ObjectivePositionParameter == null ? 0 : ObjectivePositionParameter.ToInt32Value(0));
            }
        }

        /// Get the ReflectorPosition value
        public int ReflectorPosition
        {
            get
            {
                return (ReflectorPositionParameter == null ? 0 : ReflectorPositionParameter.ToInt32Value(0));
            }
        }

        /// Is the Led1 enabled?
        public bool Led1Enabled
        {
            get
            {
                // Treats a missing LED parameter, or one whose value cannot be read as a boolean,
                // as disabled.
                return (Led1EnabledParameter == null ? false : Led1EnabledParameter.ToBooleanValue(false));
            }
        }

        /// Is the Led2 enabled?
        public bool Led2Enabled
        {
            get
            {
                return (Led2EnabledParameter == null ? false : Led2EnabledParameter.ToBooleanValue(false));
            }
        }

        /// Is the Led3 enabled?
        public bool Led3Enabled
        {
            get
            {
                return (Led3EnabledParameter == null ? false : Led3EnabledParameter.ToBooleanValue(false));
            }
        }

        /// Is the Led4 enabled?
        public bool Led4Enabled
        {
            get
            {
                return (Led4EnabledParameter == null ? false : Led4EnabledParameter.ToBooleanValue(false));
            }
        }

        /// How many LEDs are enabled?
        public int LedEnabledCount
        {
            get
            {
                // Adds one for each enabled LED, giving a result from 0 to 4; for example, with
                // LED1 and LED3 enabled and LED2 and LED4 missing, the count is 1 + 0 + 1 + 0 = 2.
                int count = 0;
                count = count + (Led1Enabled ? 1 : 0);
                count = count + (Led2Enabled ? 1 : 0);
                count = count + (Led3Enabled ? 1 : 0);
                count = count + (Led4Enabled ? 1 : 0);
                return count;
            }
        }

        /// Get the Zoom value
        public double ZoomPosition
        {
            get
            {
                // Unlike the other positions, zoom is read as a double, with 0 as the fallback
                // when it is missing or unreadable.
                return (ZoomPositionParameter == null ? 0 : ZoomPositionParameter.ToDoubleValue(0));
            }
        }

        /// Get the ExternalFilterShutterChanger Position
        public int ExternalFilterPosition
        {
            get
            {
                return (ExternalFilterPositionParameter == null ? 0 : ExternalFilterPositionParameter.ToInt32Value(0));
            }
        }

        /// Get the Filter1 Position
        public int Filter1Position
        {
            get
            {
                return (Filter1PositionParameter == null ? 0 : Filter1PositionParameter.ToInt32Value(0));
            }
        }

        /// Get the Filter2 Position
        public int Filter2Position
        {
            get
            {
                return (Filter2PositionParameter == null ? 0 : Filter2PositionParameter.ToInt32Value(0));
            }
        }

        /// Get the Generic Camera string
        public string GenericCamera
        {
            get
            {
                // Returns the raw string value rather than a converted one, and an empty string
                // rather than null when the parameter is absent.
                return (GenericCameraParameter == null ? string.Empty : GenericCameraParameter.Value);
            }
        }

        /// Get the Optovar Position
        public int OptovarPosition
        {
            get
            {
                return (OptovarPositionParameter == null ? 0 : OptovarPositionParameter.ToInt32Value(0));
            }
        }

        /// Get the SutterDG4 Position
        public int SutterDG4Position
        {
            get
            {
                return (SutterDG4PositionParameter == null ? 0 : SutterDG4PositionParameter.ToInt32Value(0));
            }
        }
        #endregion
        #region Methods
        /// Construct from a ParameterCollectionGroup, taking over every parameter that is found
        public static ApoTomeDevicesState ExtractDevicesStateFromParameters(ParameterCollectionGroup parameterGroup)
        {
            // Starts from the parameterless constructor, so the returned state has Valid set to
            // false; this method never changes it.
            var state = new ApoTomeDevicesState();

            // Every lookup pairs a component id with a parameter name; a lookup that finds nothing
            // leaves its variable null, and the matching property then stays null.
            var gridParameter = parameterGroup.Find(ComponentIds.ApoTome, "ApoTomeGrid");
            var objectivePositionParameter = parameterGroup.Find(ComponentIds.ObjectiveChanger, "Position");
            var reflectorPositionParameter = parameterGroup.Find(ComponentIds.ReflectorChanger, "Position");
            var led1Enabled = parameterGroup.Find(ComponentIds.LED1, "IsEnabled");
            var led2Enabled = parameterGroup.Find(ComponentIds.LED2, "IsEnabled");
            var led3Enabled = parameterGroup.Find(ComponentIds.LED3, "IsEnabled");
            var led4Enabled = parameterGroup.Find(ComponentIds.LED4, "IsEnabled");
            var zoomPositionParameter = parameterGroup.Find(ComponentIds.Zoom, "Position");
            var externalFilterPositionParameter = parameterGroup.Find(ComponentIds.RLExternalFilterwheelLamp, "Position");
            var filter1PositionParameter = parameterGroup.Find(ComponentIds.RLFilterChanger1, "Position");
            var filter2PositionParameter = parameterGroup.Find(ComponentIds.RLFilterChanger2, "Position");
            var sutterDG4PositionParameter = parameterGroup.Find(ComponentIds.SutterLambdaDGExcitationFilter, "Position");
            var genericCameraParameter = parameterGroup.Find(ComponentIds.ApoTomeProcessing, "ApoTomeGenericCamera");
            var optovarPositionParameter = parameterGroup.Find(ComponentIds.OptovarChanger, "Position");

            // Only parameters that were found are stored, so on a group that contains none of them
            // the result is an empty state whose value properties all report their defaults.
            if (gridParameter != null)
            {
                state.GridParameter = gridParameter;
            }

            if (objectivePositionParameter != null)
            {
                state.ObjectivePositionParameter = objectivePositionParameter;
            }
            if (reflectorPositionParameter != null)
            {
                state.ReflectorPositionParameter = reflectorPositionParameter;
            }
            if (led1Enabled != null)
            {
                state.Led1EnabledParameter = led1Enabled;
            }
            if (led2Enabled != null)
            {
                state.Led2EnabledParameter = led2Enabled;
            }
            if (led3Enabled != null)
            {
                state.Led3EnabledParameter = led3Enabled;
            }
            if (led4Enabled != null)
            {
                state.Led4EnabledParameter = led4Enabled;
            }
            if (zoomPositionParameter != null)
            {
                state.ZoomPositionParameter = zoomPositionParameter;
            }
            if (externalFilterPositionParameter != null)
            {
                state.ExternalFilterPositionParameter = externalFilterPositionParameter;
            }
            if (filter1PositionParameter != null)
            {
                state.Filter1PositionParameter = filter1PositionParameter;
            }
            if (filter2PositionParameter != null)
            {
                state.Filter2PositionParameter = filter2PositionParameter;
            }
            if (sutterDG4PositionParameter != null)
            {
                state.SutterDG4PositionParameter = sutterDG4PositionParameter;
            }
            if (genericCameraParameter != null)
            {
                state.GenericCameraParameter = genericCameraParameter;
            }
            if (optovarPositionParameter != null)
            {
                state.OptovarPositionParameter = optovarPositionParameter;
            }

            // The returned state holds the Parameter objects exactly as Find returned them.
            return state;
        }

        /// <summary>
        /// Overlays the non-null parameters of other onto this state and keeps this state's value
        /// wherever other has null. For example, if this state has a grid and an objective, and
        /// other has only an objective, the grid is kept and the objective is taken from other.
        /// Valid is not touched, and other must not be null.
        /// </summary>
        public void Merge(ApoTomeDevicesState other)
        {
            // Each field is handled on its own with the same null test, so the order of these
            // blocks does not affect the result.
            if (other.GridParameter != null)
            {
                this.GridParameter = other.GridParameter;
            }
            if (other.ObjectivePositionParameter != null)
            {
                this.ObjectivePositionParameter = other.ObjectivePositionParameter;
            }
            if (other.ReflectorPositionParameter != null)
            {
                this.ReflectorPositionParameter = other.ReflectorPositionParameter;
            }
            if (other.Led1EnabledParameter != null)
            {
                this.Led1EnabledParameter = other.Led1EnabledParameter;
            }
            if (other.Led2EnabledParameter != null)
            {
                this.Led2EnabledParameter = other.Led2EnabledParameter;
            }
            if (other.Led3EnabledParameter != null)
            {
                this.Led3EnabledParameter = other.Led3EnabledParameter;
            }
            if (other.Led4EnabledParameter != null)
            {
                this.Led4EnabledParameter = other.Led4EnabledParameter;
            }
            if (other.ZoomPositionParameter != null)
            {
                this.ZoomPositionParameter = other.ZoomPositionParameter;
            }
            if (other.ExternalFilterPositionParameter != null)
            {
                this.ExternalFilterPositionParameter = other.ExternalFilterPositionParameter;
            }
            if (other.Filter1PositionParameter != null)
            {
                this.Filter1PositionParameter = other.Filter1PositionParameter;
            }
            if (other.Filter2PositionParameter != null)
            {
                this.Filter2PositionParameter = other.Filter2PositionParameter;
            }
            if (other.SutterDG4PositionParameter != null)
            {
                this.SutterDG4PositionParameter = other.SutterDG4PositionParameter;
            }
            if (other.GenericCameraParameter != null)
            {
                this.GenericCameraParameter = other.GenericCameraParameter;
            }
            if (other.OptovarPositionParameter != null)
            {
                this.OptovarPositionParameter = other.OptovarPositionParameter;
            }
        }
        #endregion
    }
}
