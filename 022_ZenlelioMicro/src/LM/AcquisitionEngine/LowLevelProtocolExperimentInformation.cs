/*
 * Gathers the outcome records of an acquisition run's components into one list and derives
 * experiment-wide results from it. The list always starts with an entry keyed "Experiment", which
 * Clear adds and the constructor calls. Experiment-level messages go into that entry, while other
 * components are looked up by id and either added or merged. Level, Description, GetCode and
 * GetUserInformation all walk the same list, taking the highest level, joining texts or picking
 * the first non-negative code and turning it into a user message. SaveToXml and LoadFromXml write
 * and read the list under a Components element and then call protected Core hooks that derived
 * types can override.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Components.RTServer;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Contains the low level protocol information of an experiment.
    /// </summary>
    public class LowLevelProtocolExperimentInformation : ILowLevelProtocolInformation, IXPersistable
    {
        #region nested types

        /// <summary>
        /// Describes the possible error codes of a low level protocol.
        /// </summary>
        public enum LowLevelProtocolInformationCode : int
        {
            /// <summary>
            /// No error.
            /// </summary>
            None = -1,
            /// <summary>
            /// Trigger error.
            /// Camera/Trigger-Box reports wrong internal state.
            /// </summary>
            TriggerError = 0x8000,

            /// <summary>
            /// Camera waited for exposure start exceeds the time limit.
            /// </summary>
            CameraWaitExposureStartTimeout = 0x8001,

            /// <summary>
            /// Camera waited for exposure end exceeds the time limit.
            /// </summary>
            CameraWaitExposureEndTimeout = 0x8002,

            /// <summary>
            /// Camera waited for trigger ready exceeds time limit.
            /// </summary>
            CameraWaitTriggerReadyTimeout = 0x8004,

            /// <summary>
            /// Camera waited for transfer finished exceeds the time limit.
            /// </summary>
            CameraWaitTransferEndTimeout = 0x8008,

            /// <summary>
            /// Camera waited for image ready event exceeds time limit.
            /// </summary>
            CameraWaitImageReadyEventTimeout = 0x8010,
        }

        #endregion // nested types

        #region private definitions

        /// <summary>
        /// Id and name of the built-in entry that collects experiment-wide information; Clear and
        /// both AddInformation overloads look it up by this key, so changing it changes which entry
        /// receives experiment messages.
        /// </summary>
        private const string ExperimentComponentKey = "Experiment";

        #endregion

        #region private fields
        /// <summary>
        /// Ordered list of component entries. Order matters because GetCode returns the first
        /// match, and ToString and GetDescription print in this order. AddComponentInformation
        /// merges into an entry with the same id instead of adding a second one.
        /// </summary>
        private List<LowLevelProtocolComponentInformation> componentsInformation = new List<LowLevelProtocolComponentInformation>();

        #endregion // private fields

        #region ctor

        /// <summary>
        /// Initializes a new instance of the LowLevelProtocolExperimentInformation class.
        /// </summary>
        public LowLevelProtocolExperimentInformation()
        {
            // Going through Clear means the Experiment entry exists from the start, so Level has
            // an entry to compare and AddInformation finds its target.
            Clear();
        }

        #endregion // ctor

        #region public methods

        /// <summary>
        /// Gets if low level protocol error occoured. 
        /// </summary>
        public bool ContainsError
        {
            get
            {
                // Relies on the order of UserInformationType: any level at or above ErrorTemporary
                // counts as an error, and lower levels leave this false.
                return Level >= UserInformationType.Error;
            }
        }

        /// <summary>
        /// Gets the experiment level which is the highest of the components. 
        /// </summary>
        public virtual UserInformationType Level
        {
            get
            {
                // Starting from SuccessFull means the result is never below it. It is the maximum
                // over all entries, so one failing component raises the whole experiment; for
                // example, entries at SuccessFull and ErrorTemporary give ErrorTemporary.
                UserInformationType level = UserInformationType.SuccessFull;
                foreach (LowLevelProtocolComponentInformation componentInformation in this.componentsInformation)
                {
                    if (componentInformation.Level > level)
                    {
                        level = componentInformation.Level;
                    }
                }
                return level;
            }
        }

        /// <summary>
        /// Gets the experiment description which is a combination of the components. 
        /// </summary>
        public virtual string Description
        {
            get
            {
                // Unlike GetDescription, ToString lists every component whatever its level, so
                // this is the unfiltered text.
                return ToString();
            }
        }

        /// <summary>
        /// Gets the experiment information code used for doNotShowAgain. The Component information code of the components will be used
        /// depending on the specified level. Returns -1 if error occoured. 
        /// </summary>
        /// <param name="level">Level of the user information (error level.)</param>
        /// <returns>Information code.</returns>
        public virtual long GetCode(UserInformationType level)
        {
            // Entries are tried in list order and the first code above -1 wins, so after Clear the
            // Experiment entry, being first, takes precedence over any other component.
            foreach (LowLevelProtocolComponentInformation componentInformation in this.componentsInformation)
            {
                long code = componentInformation.GetCode(level);
                if (code > -1)
                {
                    return code;
                }
            }

            // -1 is the value of LowLevelProtocolInformationCode.None, which GetUserInformation
            // matches with no case and so leaves the message as constructed.
            return -1;
        }

        /// <summary>
        /// Gets the experiment description which is a combination of the components. 
        /// </summary>
        /// <param name="level">Level to get the experiment description of. A component returns a description if its level is equal or higher.</param>
        /// <returns>Description.</returns>
        public virtual string GetDescription(UserInformationType level)
        {
            // The header shows the overall Level, not the requested one, so it appears even when
            // no component reaches the requested level.
            string description = "Experiment: " + Level.ToString() + "\n\n";

            foreach (LowLevelProtocolComponentInformation componentInformation in this.componentsInformation)
            {
                // Entries below the requested level are skipped, and each kept entry formats its
                // own text for that same level.
                if (componentInformation.Level >= level)
                {
                    description += componentInformation.GetDescription(level);
                }
            }

            return description;
        }

        /// <summary>
        /// Resets the component information.
        /// </summary>
        public void Clear()
        {
            // Drops every entry, including ones loaded from XML, and puts back a fresh Experiment
            // entry at SuccessFull, so Level and ContainsError return to their start values.
            this.componentsInformation.Clear();
            this.componentsInformation.Add(new LowLevelProtocolComponentInformation(ExperimentComponentKey, ExperimentComponentKey, UserInformationType.SuccessFull, "Full success"));
        }

        /// <summary>
        /// Gets user information based on the information of the low level protocol.
        /// </summary>
        /// <param name="level">Level of the user information (error level.)</param>
        /// <returns>UserInformation or null.</returns>
        public virtual UserInformation GetUserInformation(UserInformationType level)
        {
            // Returns null when the overall level is below the requested one, so callers pass a
            // threshold and only get a message for worse outcomes.
            if (Level >= level)
            {
                // The severity given is the overall Level even when a lower threshold was asked
                // for; only the body text is filtered by the threshold.
                UserInformation userInformation = new UserInformation(Level, GetDescription(level));

                string possibleSolution = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolPossibleSolution;

                // The code is taken at the same threshold and cast to the enum. Codes without a
                // case, including -1 (None), leave the UserInformation with only its level and
                // description.
                switch ((LowLevelProtocolInformationCode)GetCode(level))
                {
                    case LowLevelProtocolInformationCode.TriggerError:
                        userInformation.Message = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolExperimentTriggerErrorExceeded;
                        userInformation.PossibleSolution = possibleSolution;
                        break;

                    case LowLevelProtocolInformationCode.CameraWaitExposureStartTimeout:
                        userInformation.Message = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolExperimentExposureStartExceeded;
                        userInformation.PossibleSolution = possibleSolution;
                        break;

                    case LowLevelProtocolInformationCode.CameraWaitExposureEndTimeout:
                        userInformation.Message = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolExperimentExposureEndExceeded;
                        userInformation.PossibleSolution = possibleSolution;
                        break;

                    case LowLevelProtocolInformationCode.CameraWaitTriggerReadyTimeout:
                        userInformation.Message = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolExperimentExposureStartExceeded;
                        userInformation.PossibleSolution = possibleSolution;
                        break;

                    case LowLevelProtocolInformationCode.CameraWaitTransferEndTimeout:
                        // For the transfer-end and image-ready timeouts only a different suggested
                        // solution is set, and the message from the constructor is kept.
                        userInformation.PossibleSolution = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolPossibleSolution2;
                        break;

                    case LowLevelProtocolInformationCode.CameraWaitImageReadyEventTimeout:
                        userInformation.PossibleSolution = StringResources.LMAcquisitionEngineLibrary.LowLevelProtocolPossibleSolution3;
                        break;
                }

                return userInformation;
            }

            return null;
        }

        /// <summary>
        /// Gets user information that is to be logged based on the information of the low level protocol.
        /// </summary>
        /// <param name="level">Level of the user information (error level.)</param>
        /// <returns>UserInformation or null.</returns>
        public virtual UserInformation GetLogInformation(UserInformationType level)
        {
            if (Level >= level)
            {
                // Same threshold test and severity as GetUserInformation but no code lookup, so
                // the logged entry carries only the level and the filtered description.
                UserInformation userInformation = new UserInformation(Level, GetDescription(level));

                return userInformation;
            }

            return null;
        }

        /// <summary>
        /// Returns the matching entry through its interface, or null when no entry has that id.
        /// </summary>
        public ILowLevelProtocolInformation GetComponentInformation(string componentId)
        {
            return GetComponentInformationEx(componentId);
        }

        /// <summary>
        /// ADds both the component and the experiment level if needed.
        /// </summary>
        /// <param name="level">Component level.</param>
        /// <param name="description">Component description.</param>
        public void AddInformation(UserInformationType level, string description)
        {
            // Experiment-wide messages always go to the entry keyed ExperimentComponentKey; the
            // else branch recreates that entry from this message when it is absent.
            LowLevelProtocolComponentInformation experimentComponent = GetComponentInformationEx(ExperimentComponentKey);

            if (experimentComponent != null)
            {
                experimentComponent.AddInformation(level, description);
            }
            else
            {
                this.componentsInformation.Add(new LowLevelProtocolComponentInformation(ExperimentComponentKey, ExperimentComponentKey, level, description));
            }
        }


        /// <summary>
        /// Initialize experiment component.
        /// </summary>
        /// <param name="information">Component level.</param>
        public void AddInformation(Zenlelio.Micro.Components.RTServer.LowLevelProtocolInformation information)
        {
            // Same routing as the level-and-text overload but takes an RTServer record; merging
            // into an existing entry is left to the entry's own AddInformation.
            LowLevelProtocolComponentInformation experimentComponent = GetComponentInformationEx(ExperimentComponentKey);

            if (experimentComponent != null)
            {
                experimentComponent.AddInformation(information);
            }
            else
            {
                this.componentsInformation.Add(new LowLevelProtocolComponentInformation(ExperimentComponentKey, ExperimentComponentKey, information));
            }
        }

        /// <summary>
        /// Adds/Sets low level protocol information of a component.
        /// </summary>
        /// <param name="information">Information to add.</param>
        public void AddComponentInformation(LowLevelProtocolComponentInformation information)
        {
            // Lookup is by ComponentId. A new id stores the given object itself, so later changes
            // to it by the caller show up here; an existing id merges its content into the entry
            // already held.
            LowLevelProtocolComponentInformation component = GetComponentInformationEx(information.ComponentId);

            if (component == null)
            {
                this.componentsInformation.Add(information);
            }
            else
            {
                component.AddInformation(information);
            }
        }

        /// <summary>
        /// Adds/Sets low level protocol information of a component.
        /// </summary>
        /// <param name="componentId">Component id.</param>
        /// <param name="componentName">Component name.</param>
        /// <param name="level">Component level.</param>
        /// <param name="description">Component description.</param>
        public void AddComponentInformation(string componentId, string componentName, UserInformationType level, string description)
        {
            // Builds a new entry and sends it through the id-based add-or-merge above, so two
            // calls with one id yield one entry.
            LowLevelProtocolComponentInformation information = new LowLevelProtocolComponentInformation(componentId, componentName, level, description);

            if (information != null)
            {
                AddComponentInformation(information);
            }
        }

        /// <summary>
        /// Gets the experiment description which is a combination of the components. 
        /// </summary>
        /// <returns>Description.</returns>
        public override string ToString()
        {
            string description = "Experiment: " + Level.ToString() + "\n\n";

            // Every entry is printed in list order, each followed by a newline, regardless of
            // level.
            foreach (LowLevelProtocolComponentInformation componentInformation in this.componentsInformation)
            {
                description += componentInformation.ToString() + "\n";
            }

            return description;
        }
        #endregion // public methods

        #region IXPersistable Members

        /// <summary>
        /// Saves the low level protocol storage in the passed IXStorage instance.
        /// </summary>
        /// <param name="st">The storage instance to store the low level protocol to.</param>
        public void SaveToXml(IXStorage st)
        {
            try
            {
                // Existing child nodes are removed first, so a repeated save into the same storage
                // node does not leave old components behind.
                st.RemoveNodes();
                IXStorage componentsRoot = st.AddElement("Components");
                foreach (LowLevelProtocolComponentInformation componentInformation in this.componentsInformation)
                {
                    // Each entry becomes its own Component element under Components, in list
                    // order.
                    componentsRoot.SaveAddElementData("Component", componentInformation);
                }

                // call derived core routine
                SaveToXmlCore(st);
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and swallowed, so a save can stop part way with only some
                // components written.
                ServiceManager.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Loads the low level protocol from the passed IXStorage instance.
        /// </summary>
        /// <param name="st">The storage instance to load the low level protocol from.</param>
        public void LoadFromXml(IXStorage st)
        {
            try
            {
                // A storage without a Components element adds no entries but still runs the Core
                // hook.
                IXStorage componentsRoot = st.GetElement("Components");
                if (componentsRoot != null)
                {
                    IXStorage[] components = componentsRoot.GetElements("Component");
                    foreach (IXStorage xmlComponent in components)
                    {
                        // Each element is read into a new entry with empty id and SuccessFull
                        // level, so values missing from the XML keep these defaults. An entry whose
                        // id is already held replaces it in place; others are appended.
                        LowLevelProtocolComponentInformation information = new LowLevelProtocolComponentInformation("", "", UserInformationType.SuccessFull, "Full success");
                        xmlComponent.LoadElementData(information);
                        int index = this.componentsInformation.IndexOf(GetComponentInformationEx(information.ComponentId));
                        if (index >= 0)
                        {
                            this.componentsInformation[index] = information;
                        }
                        else
                        {
                            this.componentsInformation.Add(information);
                        }
                    }
                }
                // call derived core routine
                LoadFromXmlCore(st);
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown, so entries read before the failure stay in
                // the list.
                ServiceManager.Instance.LogException(ex);
            }
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Saves the low level protocol into an xml storage according to the specific core object.
        /// <see cref="SaveToXml"/>
        /// </summary>
        /// <param name="st">The storage instance to save the recipe to.</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            // nothing to save
        }

        /// <summary>
        /// Loads the low level protocol from an xml storage according to the specific core object.
        /// <see cref="LoadFromXml"/>
        /// </summary>
        /// <param name="st">The storage instance to save the low level protocol.</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            // nothing to load
        }

        #endregion // protected methods

        #region private methods

        /// <summary>
        /// Gets the component information.
        /// </summary>
        /// <param name="componentId">Component identifier.</param>
        /// <returns>LowLevelProtocolComponentInformation or null.</returns>
        protected LowLevelProtocolComponentInformation GetComponentInformationEx(string componentId)
        {
            // Linear search with string.Compare, which is case-sensitive; the first entry with an
            // equal id is returned, or null when none matches.
            foreach (LowLevelProtocolComponentInformation componentInformation in this.componentsInformation)
            {
                if (string.Compare(componentInformation.ComponentId, componentId) == 0)
                {
                    return componentInformation;
                }
            }

            return null;
        }
        #endregion // private methods
    }
}
