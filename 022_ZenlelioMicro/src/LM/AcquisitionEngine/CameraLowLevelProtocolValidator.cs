/*
 * Works out, for one camera, whether the collected image-acquisition commands can run with
 * hardware triggering, software triggering or neither. AddCommand gathers a parameter entry for
 * each acquire-image command into AddedParameters. When an interaction marker comes first, its
 * parameters are merged into the following acquisitions that share its experiment state. Validate
 * then tests those entries against the camera's description lists, fast ones first and compromise
 * ones second. It records the description that matched, and GetValidatedTriggerDescription later
 * hands that description back for a given trigger mode. Reset empties the collected entries
 * between runs.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Components.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Validation of low level protocol for a ICameraComponent or derivations
    /// (Cameras are normally not derived from HardwareComponent, that's why there are some differences left)
    /// </summary>
    [LowLevelProtocolValidator(typeof(CameraComponent))]
    public class CameraLowLevelProtocolValidator : ILowLevelProtocolValidator
    {
        #region Member

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraLowLevelProtocolValidator));

        #endregion

        #region Construction, destruction

        /// <summary>
        /// Initializes a new instance of camera low level protocol validator.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public CameraLowLevelProtocolValidator(ICameraComponent camera)
        {
            // Created here so that Reset, AddCommand and Validate can use the list without a null
            // check.
            this.AddedParameters = new LowLevelProtocolParameterEntryList();
            this.Camera = camera;
        }

        #endregion

        #region Properties

        /// <summary>
        /// ExperimentContext
        /// </summary>
        public ExperimentContext Context
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the camera.
        /// </summary>
        /// <value>
        /// The camera.
        /// </value>
        protected ICameraComponent Camera
        {
            get;
            private set;

        } // Camera      

        /// <summary>
        /// Parameters for acquire images which are added by AddCommand()
        /// </summary>
        /// <value>The parameters.</value>
        protected LowLevelProtocolParameterEntryList AddedParameters
        {
            get;
            set;

        } // Parameters

        #endregion

        #region ILowLevelProtocolValidator

        /// <summary>
        /// Reset the execution to its initial state.
        /// </summary>
        public virtual void Reset()
        {
            log.DebugFormat(this.ToString() + "Reset()");
            // Only the collected entries are cleared here; markerParameters keeps its value until
            // the next interaction marker replaces it, and the validated description list is
            // rebuilt by the next Validate.
            this.AddedParameters.Clear();
        }

        /// <summary>
        /// Add marker to the protocol.
        /// <para>Markers are not send to the camera, no protocol will be created</para>
        /// </summary>
        /// <param name="marker">Information about protocol section.</param>
        public virtual void AddMarker(HighLevelProtocolMarker marker)
        {
            // Nothing to do here.         
        }

        /// <summary>
        /// Add a high-level protocol command to the protocol.
        /// Return false on error.
        /// </summary>
        /// <param name="command">Command to add.</param>
        /// <param name="data">Additional data needed to add the command.</param>
        /// <returns>True on success, false on error.</returns>
        public virtual bool AddCommand(HighLevelProtocolCommandBase command, params object[] data)
        {
            // Pause and resume commands are accepted without recording anything, so they neither
            // add entries nor count as errors.
            if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode)
            {
                return true;
            }

            // 1) (hack) Remember the parameters of the interaction marker for the following image acquisition.
            HighLevelProtocolInteractionMarker marker = command as HighLevelProtocolInteractionMarker;
            if (marker != null)
            {
                // Stores the marker's parameter set together with its experiment state; a later
                // acquire-image command uses it only if its own state is current-equal to this
                // one.
                this.markerParameters = new Tuple<ParameterCollection, ExperimentStateData>(this.Camera.InteractionBehavior.GetParametersByInteractionMarker(marker.MarkerId), marker.ExperimentState);
                // This must be returned here, or later.
                return true; 
            }

            var hlCommand = command as HighLevelProtocolAcquireImage;
            // Any command that is not a marker, pause, resume or acquire-image command is rejected
            // with false.
            if (hlCommand == null)
            {
                log.Error("AddCommand() takes only a HighLevelProtocolAquireImage!");
                return false;
            }

            bool retVal = false;

            // An acquire-image command lacking parameters or an experiment state records nothing
            // and makes the method return false.
            if ((hlCommand.Parameters != null) && (hlCommand.ExperimentState != null))
            {
                ParameterCollection paramClone = hlCommand.Parameters.Clone();

                // 2) (hack) Use the remembered interaction marker parameters.
                if (this.markerParameters != null && this.markerParameters.Item1 != null && this.markerParameters.Item2 != null)
                {
                    // For example, a marker seen in state S followed by two acquisitions in S gets
                    // its parameters merged into both clones, while an acquisition in another
                    // state gets none of them.
                    if (hlCommand.ExperimentState.IsCurrentEqual(this.markerParameters.Item2))
                    {
                        // Apply parameters to the clone. AcquireImage parameters must take precedence, though (that's why merge happens here).
                        paramClone.Merge(this.markerParameters.Item1);
                    }
                }

                // Add parameter object with experimentStateObject to protocol list.
                AddedParameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(paramClone), hlCommand.ExperimentState));

                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Validates the low level protocol for this component.
        /// </summary>
        /// <param name="validationInformation"></param>
        /// <returns>True if validation done successfully else false.</returns>
        public virtual bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            log.Debug(this.ToString() + "Validate()");

            // Starts from NoTrigger and empties the validated list, so that an early return leaves
            // no description from an earlier run behind.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
            this.successfullyValidatedTriggerDescriptionsList.Clear();

            var description = CameraLowLevelProtocolDescriptionManager.Instance.GetCameraDescription(this.Camera);
            if (description == null)
            {
                // This is the only path that returns false: the camera has no description at all,
                // and the manager's last error becomes the reason.
                validationInformation.ReasonForTriggerMode = CameraLowLevelProtocolDescriptionManager.Instance.LastError;
                return false;
            }

            // *****
            // Try to validate the low level protocal in fast description list.
            // *****
            List<CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware> descriptionList = description.FastDescriptionList;

            string reasonList = string.Empty;
            string errorString = string.Empty;

            if (descriptionList.Count > 0)
            {
                foreach (var descr in descriptionList)
                {
                    // The first fast description that accepts the collected entries wins and sets
                    // HardwareTrigger. Because errorString is overwritten on each failure, the
                    // reason text later holds only the last failing description's error.
                    if (descr.Validate(this.AddedParameters, out errorString))
                    {
                        validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Hardware;
                        validationInformation.ReasonForTriggerMode = "Camera supports hardware trigger (Description: '" + descr.DescriptionName + "').";
                        this.successfullyValidatedTriggerDescriptionsList.Add(descr);

                        return true;
                    }
                }
            }
            else
            {
                errorString = "No hardware trigger description found.";
            }

            // Kept so that a later software-trigger or no-trigger result can also explain why
            // hardware triggering was not chosen.
            reasonList = "Hardware trigger impossible: " + errorString;

            // *****
            // Try to validate the low level protocal in save description list. 
            // *****
            string possibleTriggerReason = string.Empty;

            descriptionList = description.CompromiseDescriptionList;
            if (descriptionList.Count > 0)
            {
                foreach (var descr in descriptionList)
                {
                    // Compromise descriptions are tried only after every fast one has failed, and
                    // a match here means SoftwareTrigger.
                    if (descr.Validate(this.AddedParameters, out possibleTriggerReason))
                    {
                        validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Software;
                        // The reason joins the matched compromise description's name with the
                        // hardware failure text gathered above.
                        validationInformation.ReasonForTriggerMode = "Camera supports software trigger (Description: '" + descr.DescriptionName + "'). \n" + reasonList;
                        this.successfullyValidatedTriggerDescriptionsList.Add(descr);

                        return true;
                    }
                }
            }
            else
            {
                possibleTriggerReason = "No software trigger description found.";
            }

            reasonList = reasonList + " \nSoftware trigger impossible: " + possibleTriggerReason;
            // If neither list matched, the result is NoTrigger with both reasons, yet the method
            // still returns true, so callers have to read CalculatedTriggerMode rather than the
            // return value.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
            validationInformation.ReasonForTriggerMode = reasonList;

            return true;
        }

        public CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware GetValidatedTriggerDescription(ExperimentTriggerMode triggerMode)
        {
            CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware triggerDescription = null;
            // After Validate the list holds at most one description, so this returns that
            // description only if it supports the requested mode, and null otherwise.
            triggerDescription = this.successfullyValidatedTriggerDescriptionsList.Find(
                descr => descr.IsExperimentTriggerModeSupported(triggerMode)
            );

            if (triggerDescription == null)
            {
                log.Error("GetValidatedTriggerDescription(): no description validated successfully for trigger mode '" + triggerMode.ToString() + "'.");
            }

            return triggerDescription;
        }

        #endregion ILowLevelProtocolValidator

        /// <summary>
        /// Returns a user friendly name for itself.
        /// </summary>
        /// <returns>A user friendly component name</returns>
        public override string ToString()
        {
            return this.Camera.ToString(); ;
        }

        /// <summary>
        /// Holds the parameters and experiment state of the most recent interaction marker, read by
        /// AddCommand when it adds later acquire-image commands.
        /// </summary>
        private Tuple<ParameterCollection, ExperimentStateData> markerParameters = null; // Workaround.

        /// <summary>
        /// Filled by Validate with the description that matched, and read by
        /// GetValidatedTriggerDescription.
        /// </summary>
        private List<CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware> successfullyValidatedTriggerDescriptionsList
                    = new List<CameraLowLevelProtocolDescription.TriggerDescriptionWithHardware>();

    } // CameraLowLevelProtocolValidator

} // Zenlelio.Micro.LM.AcquisitionEngine
