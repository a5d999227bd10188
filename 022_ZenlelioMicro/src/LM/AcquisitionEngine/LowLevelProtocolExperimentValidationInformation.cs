/*
 * Records how an experiment's start was validated: a software (Begin) result and a hardware (Do)
 * result, each with a text, plus one entry per component holding the requested and calculated
 * trigger modes and a reason. Components are registered once by id through
 * AddComponentValidationInformation and then filled in through the returned interface.
 * ValidationResult and CalculatedTriggerMode are recomputed on every read from these stored values
 * by taking the lowest value, so the enum order decides what counts as worst. GetValidationReasons
 * and ToString turn the data into text. SaveToXml and LoadFromXml persist it as attributes plus a
 * Components element and call protected Core hooks last.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Contains the low level protocol validation information of an experiment.
    /// </summary>
    public class LowLevelProtocolExperimentValidationInformation : IXPersistable
    {
        #region private fields

        /// <summary>
        /// Per-component entries in registration order. The order decides whether Unknown or
        /// NotFulfilled is met first in CalculatedTriggerMode, and the order of reason lines and
        /// ToString blocks.
        /// </summary>
        private List<LowLevelProtocolComponentValidationInformation> componentsValidationInformation = new List<LowLevelProtocolComponentValidationInformation>();

        #endregion // private fields

        #region ctor

        /// <summary>
        /// Initializes a new instance of the LowLevelProtocolExperimentValidationInformation class.
        /// </summary>
        public LowLevelProtocolExperimentValidationInformation()
        {
            // Both phases start as None with empty texts, so GetValidationReasons adds nothing for
            // them until a description is set.
            BeginValidationResult = ExperimentValidationResult.None;
            BeginValidationErrorDescription = string.Empty;

            DoValidationResult = ExperimentValidationResult.None;
            DoValidationErrorDescription = string.Empty;
        }

        #endregion // ctor

        #region public properties

        /// <summary>
        /// Gets the worst experiment validation result which is a combination of Experiment and all components.
        /// </summary>
        public ExperimentValidationResult ValidationResult
        {
            get
            {
                // Takes the smallest of the Begin result, the Do result and every component
                // result, so the enum's numeric order defines which outcome dominates; with no
                // components it is just the smaller of Begin and Do.
                ExperimentValidationResult result = BeginValidationResult;
                if (DoValidationResult < result)
                {
                    result = DoValidationResult;
                }
                foreach (LowLevelProtocolComponentValidationInformation component in this.componentsValidationInformation)
                {
                    if (component.ValidationResult < result)
                    {
                        result = component.ValidationResult;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the calculated trigger mode. This is the lowest trigger mode of all components
        /// that are not equal to ExperimentTriggerMode.Unknown and ExperimentTriggerMode.NotApplicable.
        /// </summary>
        public ExperimentTriggerMode CalculatedTriggerMode
        {
            get
            {
                // NotApplicable is the start value and also the result when there are no
                // components or all of them are NotApplicable.
                ExperimentTriggerMode mode = ExperimentTriggerMode.NotApplicable;

                foreach (LowLevelProtocolComponentValidationInformation component in this.componentsValidationInformation)
                {
                    switch (component.CalculatedTriggerMode)
                    {
                        case ExperimentTriggerMode.Unknown:
                            // Unknown and NotFulfilled end the scan at once, so whichever appears
                            // first in list order is returned even if the other comes later. A
                            // newly registered component reports Unknown until its calculated mode
                            // is set, which makes this property return Unknown.
                            return ExperimentTriggerMode.Unknown;

                        case ExperimentTriggerMode.NotApplicable:
                            continue;

                        case ExperimentTriggerMode.NotFulfilled:
                            return ExperimentTriggerMode.NotFulfilled;

                        default:
                            // The first real mode replaces the NotApplicable start value, and
                            // later ones replace it only when smaller. Example: modes
                            // NotApplicable, M2, M1 with M1 below M2 give M2 after the second
                            // entry and M1 after the third.
                            if (mode == ExperimentTriggerMode.NotApplicable)
                            {
                                mode = component.CalculatedTriggerMode;
                            }
                            else if (mode > component.CalculatedTriggerMode)
                            {
                                mode = component.CalculatedTriggerMode;
                            }
                            break;
                    }
                }

                return mode;
            }
        }

        /// <summary>
        /// Gets/Sets Validation result of BeginValidation.
        /// (used for software validation only within starting an experiment)
        /// </summary>
        public ExperimentValidationResult BeginValidationResult
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the BeginValidationErrorDescription.
        /// (used for software validation only within starting an experiment)
        /// </summary>
        public string BeginValidationErrorDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets Validation result of DoValidation.
        /// (used for hardware validation only within starting an experiment)
        /// </summary>
        public ExperimentValidationResult DoValidationResult
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DoValidationErrorDescription.
        /// (used for hardware validation only within starting an experiment)
        /// </summary>
        public string DoValidationErrorDescription
        {
            get;
            set;
        }

        #endregion // public properties

        #region public methods

        /// <summary>
        /// Gets component validation information. 
        /// </summary>
        /// <param name="componentId">Component id.</param>
        /// <returns>ILowLevelProtocolComponentValidationInformation or null if component does not exist.</returns>
        public ILowLevelProtocolComponentValidationInformation GetComponentValidationInformation(string componentId)
        {
            // Case-sensitive linear search by id through string.Compare; returns the first match,
            // or null.
            foreach (LowLevelProtocolComponentValidationInformation component in this.componentsValidationInformation)
            {
                if (string.Compare(component.ComponentId, componentId) == 0)
                {
                    return component;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Adds component validation information.
        /// </summary>
        /// <param name="componentId">Component Id.</param>
        /// <param name="componentName">Component name.</param>
        /// <param name="requestedTriggerMode">Requested trigger mode.</param>
        /// <returns>ILowLevelProtocolComponentValidationInformation.</returns>
        public ILowLevelProtocolComponentValidationInformation AddComponentValidationInformation(string componentId, string componentName, ExperimentTriggerMode requestedTriggerMode)
        {
            // An id already present returns the existing entry unchanged, so the componentName and
            // requestedTriggerMode of a second call are ignored.
            ILowLevelProtocolComponentValidationInformation item = GetComponentValidationInformation(componentId);
            if (item == null)
            {
                // Everything else keeps the constructor defaults: calculated mode Unknown, result
                // None and reason "unknown".
                LowLevelProtocolComponentValidationInformation newItem = new LowLevelProtocolComponentValidationInformation();
                newItem.ComponentId = componentId;
                newItem.ComponentName = componentName;
                newItem.RequestedTriggerMode = requestedTriggerMode;
                this.componentsValidationInformation.Add(newItem);
                item = newItem;
            }
            return item;
        }

        /// <summary>
        /// Gets all validation reasons.
        /// </summary>
        /// <param name="onlyUnFulfilledTriggerModes">Get only reasons for components with unfulfilled trigger mode information.</param>
        /// <returns>List of reasons.</returns>
        public List<string> GetValidationReasons(bool onlyUnFulfilledTriggerModes)
        {
            List<string> reasons = new List<string>();
            // Phase texts come first, Begin before Do, and only when they are not null or empty.
            if (!string.IsNullOrEmpty(BeginValidationErrorDescription))
            {
                reasons.Add(BeginValidationErrorDescription);
            }
            if (!string.IsNullOrEmpty(DoValidationErrorDescription))
            {
                reasons.Add(DoValidationErrorDescription);
            }
            foreach (LowLevelProtocolComponentValidationInformation component in this.componentsValidationInformation)
            {
                if (onlyUnFulfilledTriggerModes)
                {
                    // With the filter on, only components whose calculated mode differs from the
                    // requested one are listed; this includes a component still at Unknown when
                    // another mode was requested.
                    if (component.RequestedTriggerMode != component.CalculatedTriggerMode)
                    {
                        // Each line reads "id (name): reason", using ReasonForTriggerMode, which
                        // is "unknown" until set.
                        reasons.Add(string.Format("{0} ({1}): {2}", component.ComponentId, component.ComponentName, component.ReasonForTriggerMode));
                    }
                }
                else
                {
                    // Without the filter every component is listed, whether its mode was met or
                    // not.
                    reasons.Add(string.Format("{0} ({1}): {2}", component.ComponentId, component.ComponentName, component.ReasonForTriggerMode));
                }
            }
            return reasons;
        }

        #endregion // public methods

        #region IXPersistable Members

        /// <summary>
        /// Saves a experiment validation protocol storage in the passed IXStorage instance.
        /// </summary>
        /// <param name="st">The storage instance to store the low level validation protocol to.</param>
        public void SaveToXml(IXStorage st)
        {
            // set attributes
            st.SetAttributeValue("Result", PropertyConverter.GetInvariantStringFromEnum(ValidationResult));
            // Result, written just above, is derived and is not read back by LoadFromXml; the two
            // phase results follow as invariant enum strings.
            st.SetAttributeValue("BeginValidationResult", PropertyConverter.GetInvariantStringFromEnum(BeginValidationResult));
            st.SetAttributeValue("DoValidationResult", PropertyConverter.GetInvariantStringFromEnum(DoValidationResult));
            st.SetAttributeValue("BeginValidationErrorDescription", BeginValidationErrorDescription);
            st.SetAttributeValue("DoValidationErrorDescription", DoValidationErrorDescription);

            // save components
            IXStorage componentsRoot = st.AddElement("Components");
            // Each component is handed to SaveAddElementData as a Component element under
            // Components, in list order.
            foreach (LowLevelProtocolComponentValidationInformation component in this.componentsValidationInformation)
            {
                componentsRoot.SaveAddElementData("Component", component);
            }

            // call derived core routine
            SaveToXmlCore(st);
        }

        /// <summary>
        /// Loads a protocol from the passed IXStorage instance.
        /// </summary>
        /// <param name="st">The storage instance to load the protocol from.</param>
        public void LoadFromXml(IXStorage st)
        {
            try
            {
                // load attributes
                BeginValidationResult = PropertyConverter.GetEnumFromString(st.GetAttributeValue("BeginValidationResult", BeginValidationResult.ToString()), this.BeginValidationResult);
                // Each read passes the current value as the fallback, so an attribute missing from
                // the XML leaves the property as it was. Enum text is parsed with
                // GetEnumFromString, which also gets the current value as its default.
                DoValidationResult = PropertyConverter.GetEnumFromString(st.GetAttributeValue("DoValidationResult", DoValidationResult.ToString()), this.DoValidationResult);
                BeginValidationErrorDescription = st.GetAttributeValue("BeginValidationErrorDescription", BeginValidationErrorDescription);
                DoValidationErrorDescription = st.GetAttributeValue("DoValidationErrorDescription", DoValidationErrorDescription);

                // load components
                IXStorage componentsRoot = st.GetElement("Components");
                // Components are appended to the existing list without clearing it; a missing
                // Components element loads none.
                if (componentsRoot != null)
                {
                    IXStorage[] xmlComponents = componentsRoot.GetElements("Component");
                    foreach (IXStorage xmlComponent in xmlComponents)
                    {
                        // Entries start from constructor defaults, so attributes absent in the XML
                        // leave Unknown modes, a None result and the "unknown" reason.
                        LowLevelProtocolComponentValidationInformation component = new LowLevelProtocolComponentValidationInformation();
                        xmlComponent.LoadElementData(component);
                        this.componentsValidationInformation.Add(component);
                    }
                }

                // call derived core routine
                LoadFromXmlCore(st);
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed; whatever was read before the failure stays set.
                ServiceManager.Instance.LogException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Gets this experiment validation information. 
        /// </summary>
        /// <returns>ToString information.</returns>
        public override string ToString()
        {
            string description = string.Empty;

            // The text starts with the derived ValidationResult, then the Do description only when
            // present, then a blank line and one block per component.
            description += "Result: " + ValidationResult.ToString() + "\n";
            if (!string.IsNullOrEmpty(DoValidationErrorDescription))
            {
                description += "Reason: " + DoValidationErrorDescription + "\n";
            }
            description += "\n";
            foreach (LowLevelProtocolComponentValidationInformation component in this.componentsValidationInformation)
            {
                description += component.ToString() + "\n";
            }

            return description;
        }

        #region protected methods

        /// <summary>
        /// Saves object data into an xml storage according to the derived type.
        /// <see cref="SaveToXml"/>
        /// </summary>
        /// <param name="st">The storage instance to save the object data to.</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            // nothing to save
        }

        /// <summary>
        /// Loads object data from an xml storage according to the derived type.
        /// <see cref="LoadFromXml"/>
        /// </summary>
        /// <param name="st">The storage instance to load the object data from.</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            // nothing to load
        }

        #endregion // protected methods

        #region inner classes
        /// <summary>
        /// Contains the low level protocol validation information of an experiment component.
        /// </summary>
        class LowLevelProtocolComponentValidationInformation : ILowLevelProtocolComponentValidationInformation, ILowLevelProtocolComponentValidationInformationEx, IXPersistable
        {
            #region ctor

            /// <summary>
            /// Initializes a new instance of the LowLevelProtocolComponentValidationInformation class.
            /// </summary>
            public LowLevelProtocolComponentValidationInformation()
            {
                // New entries start with Unknown modes, a None result and the reason "unknown";
                // ComponentName gets no value here and stays null until set.
                this.ComponentId = string.Empty;
                ValidationResult = ExperimentValidationResult.None;
                RequestedTriggerMode = ExperimentTriggerMode.Unknown;
                CalculatedTriggerMode = ExperimentTriggerMode.Unknown;
                ReasonForTriggerMode = "unknown";
            }

            #endregion // ctor

            #region public properties

            /// <summary>
            /// Gets or Sets the experiment validation result of the experiment component.
            /// </summary>
            public ExperimentValidationResult ValidationResult
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or Sets the requested trigger mode for the experiment component.
            /// </summary>
            public ExperimentTriggerMode RequestedTriggerMode
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or Sets the calculated trigger mode for the experiment component.
            /// </summary>
            public ExperimentTriggerMode CalculatedTriggerMode
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or Sets the descriptive reason for the trigger mode.
            /// </summary>
            public string ReasonForTriggerMode
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the component id. 
            /// </summary>
            public string ComponentId
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the component name.
            /// </summary>
            public string ComponentName
            {
                get;
                set;
            }

            #endregion // public properties

            #region public methods

            /// <summary>
            /// Caluclates the validation reason by comparing RequestedTriggerMode, CalculatedTriggerMode and the errorOccoured parameter.
            /// </summary>
            /// <param name="errorOccoured">Error flag.</param>
            public void CalculateValidationResult(bool errorOccoured)
            {
                // An error wins over the trigger comparison. Otherwise equal requested and
                // calculated modes give Valid and any difference gives Fallback; for example,
                // equal modes with errorOccoured true still give Error.
                if (errorOccoured)
                {
                    ValidationResult = ExperimentValidationResult.Error;
                }
                else if (RequestedTriggerMode == CalculatedTriggerMode)
                {
                    ValidationResult = ExperimentValidationResult.Valid;
                }
                else
                {
                    ValidationResult = ExperimentValidationResult.Fallback;
                }
            }
            #endregion // public methods

            #region IXPersistable Members

            /// <summary>
            /// Saves object data in the passed IXStorage instance.
            /// </summary>
            /// <param name="st">The storage instance to store the object data to.</param>
            public void SaveToXml(IXStorage st)
            {
                // write attributes
                st.SetAttributeValue("ComponentId", this.ComponentId);
                st.SetAttributeValue("ComponentName", this.ComponentName);
                st.SetAttributeValue("RequestedTriggerMode", PropertyConverter.GetInvariantStringFromEnum(RequestedTriggerMode));
                st.SetAttributeValue("CalculatedTriggerMode", PropertyConverter.GetInvariantStringFromEnum(CalculatedTriggerMode));
                // The XML names Result and Reason stand for ValidationResult and
                // ReasonForTriggerMode and must match the names read in LoadFromXml.
                st.SetAttributeValue("Result", PropertyConverter.GetInvariantStringFromEnum(ValidationResult));
                st.SetAttributeValue("Reason", ReasonForTriggerMode);

                // call derived core routine
                SaveToXmlCore(st);
            }

            /// <summary>
            /// Loads object data from the passed IXStorage instance.
            /// </summary>
            /// <param name="st">The storage instance to load the object data from.</param>
            public void LoadFromXml(IXStorage st)
            {
                try
                {
                    // read attributes
                    this.ComponentId = st.GetAttributeValue("ComponentId", this.ComponentId);
                    ComponentName = st.GetAttributeValue("ComponentName", this.ComponentName);
                    // Enum attributes are read as text with the current value's name as fallback,
                    // then parsed by GetEnumFromString with the current value as default, so
                    // absent or unreadable text keeps the old mode.
                    RequestedTriggerMode = PropertyConverter.GetEnumFromString(st.GetAttributeValue("RequestedTriggerMode", this.RequestedTriggerMode.ToString()), this.RequestedTriggerMode);
                    CalculatedTriggerMode = PropertyConverter.GetEnumFromString(st.GetAttributeValue("CalculatedTriggerMode", this.CalculatedTriggerMode.ToString()), this.CalculatedTriggerMode);
                    ValidationResult = PropertyConverter.GetEnumFromString(st.GetAttributeValue("Result", this.ValidationResult.ToString()), this.ValidationResult);
                    ReasonForTriggerMode = st.GetAttributeValue("Reason", this.ReasonForTriggerMode);

                    // call derived core routine
                    LoadFromXmlCore(st);
                }
                catch (System.Exception ex)
                {
                    // Failures are logged, not rethrown, so properties read before the error keep
                    // their new values.
                    ServiceManager.Instance.LogException(ex);
                }
            }

            #endregion

            /// <summary>
            /// Gets this validation information of this component. 
            /// </summary>
            /// <returns>ToString information.</returns>
            public override string ToString()
            {
                // ComponentName heads the block and each field follows on its own line with four
                // spaces of indent; the reason line is left out when the reason is empty.
                string description = ComponentName;
                description += "\n    Result: " + ValidationResult.ToString();
                description += "\n    Requested Mode: " + RequestedTriggerMode.ToString();
                description += "\n    Calculated Mode: " + CalculatedTriggerMode.ToString();
                if (!string.IsNullOrEmpty(ReasonForTriggerMode))
                {
                    description += "\n    Reason: " + ReasonForTriggerMode;
                }
                return description;
            }

            #region protected methods

            /// <summary>
            /// Saves object data into an xml storage according to the derived type.
            /// <see cref="SaveToXml"/>
            /// </summary>
            /// <param name="st">The storage instance to save the object data to.</param>
            protected virtual void SaveToXmlCore(IXStorage st)
            {
                // nothing to save
            }

            /// <summary>
            /// Loads object data from an xml storage according to the derived type.
            /// <see cref="LoadFromXml"/>
            /// </summary>
            /// <param name="st">The storage instance to load the object data from.</param>
            protected virtual void LoadFromXmlCore(IXStorage st)
            {
                // nothing to load
            }

            #endregion // protected methods
        }
        #endregion // inner classes
    }
}
