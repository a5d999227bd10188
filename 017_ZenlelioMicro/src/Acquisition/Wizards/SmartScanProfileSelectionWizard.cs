/*
 * Lets the user walk a tree of decisions loaded from an XML file, one wizard step per decision,
 * and resolves the deepest enabled step's selected option to a predefined scan profile file.
 * InitializeCore checks the folders, loads the tree and builds the steps. Every selection change
 * goes through OnSelectedOptionChanged, which re-enables the steps on the chosen path and
 * recomputes the selected profile and the breadcrumb text. On finish, fluorescence profiles have
 * each experiment rebuilt from a Smart Setup proposal, while other profiles get missing
 * HardwareBefore parameters from TL templates. The profile is then saved under the name that
 * ValidateCore stored in targetProfileFileName and made the default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SmartSetup;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards {
    [Wizard("SmartScanProfileSelection")]
    sealed public class SmartScanProfileSelectionWizard : WizardBase {
        #region Constants

        /// <summary>
        /// Section and entry for the launch-after-finish flag. InitializeCore reads it with a
        /// default of true, and the end of a successful FinishWizardCore writes it back, so the
        /// user's choice carries over to the next run.
        /// </summary>
        private const string SectionNameSmartScanProfileSelectionWizard = "SmartScanProfileSelectionWizard";
        private const string EntryNameLaunchEasyProfileWizardAfterFinished = "LaunchEasyProfileWizardAfterFinished";

        #endregion Constants

        #region Static Members

        private static readonly Diagnostics.ILog2 Log = Diagnostics.Log4NetWrapper.GetLogger(typeof(SmartScanProfileSelectionWizard));

        /// <summary>
        /// Root of the shipped profile set. It must contain the decision tree file and the Profiles
        /// and Pictograms subfolders, which InitializePredefinedScanProfilesFolder checks before
        /// anything is loaded.
        /// </summary>
        private static readonly string PredefinedScanProfilesFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), "Predefined Scan Profiles");
        /// <summary>
        /// Destination of saved profiles. ValidateCore refuses to continue when it does not exist,
        /// and ValidateProfileName checks for name clashes in it.
        /// </summary>
        private static readonly string UserScanProfilesFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments),
            ScanProfileCollection.SubFolder);
        /// <summary>
        /// Folder of the .czspt experiment templates that LoadExperimentFromTemplateName resolves
        /// by file name.
        /// </summary>
        private static readonly string ScanExperimentTemplatesFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates),
            ScanProfileCollection.TemplateSubFolder);

        private static readonly string ProfilesSubFolder = Path.Combine(PredefinedScanProfilesFolder, "Profiles");
        private static readonly string PictogramsSubFolder = Path.Combine(PredefinedScanProfilesFolder, "Pictograms");

        /// <summary>
        /// Relative to PredefinedScanProfilesFolder, not to the Profiles subfolder.
        /// </summary>
        private static readonly string DecisionTreeFile = "ProfileSelectionDecisionTree.xml";

        /// <summary>
        /// The RL focus map template only supplies fallback camera parameters in the fluorescence
        /// path. The three TL templates supply HardwareBefore parameters in the brightfield path,
        /// one for each of FocusMap, FocusMapFine and Scan.
        /// </summary>
        private static readonly string TemplateNameRLFocusMap = "PolluxRLFocusMapTemplate.czspt";
        private static readonly string TemplateNameTLFocusMap = "PolluxTLFocusMapTemplate.czspt";
        private static readonly string TemplateNameTLFocusMapFine = "PolluxTLFocusMapFineTemplate.czspt";
        private static readonly string TemplateNameTLScan = "PolluxTLTemplate.czspt";

        /// <summary>
        /// ValidateDecision resolves pictogram file names against this folder.
        /// </summary>
        internal static string PictogramsFolder {
            get { return PictogramsSubFolder; }
        }

        /// <summary>
        /// Returns null when the name is acceptable, otherwise a user-facing message. The checks
        /// run in order and the first failure wins. An empty string fails before any file system
        /// access. A name containing ':' fails the character check. A name whose file already
        /// exists in UserScanProfilesFolder fails last.
        /// </summary>
        internal static string ValidateProfileName(string profileName) {
            if (String.IsNullOrEmpty(profileName)) {
                return Localizer.Instance.GetString("SmartScanProfileSelectionWizard_ValidateProfileNameNoCharacter", "The profile name has to be a least one character long.");
            }

            if (profileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) > -1) {
                // The appended character list is fixed display text. The test itself uses
                // GetInvalidFileNameChars, which also rejects control characters.
                return Localizer.Instance.GetString("SmartScanProfileSelectionWizard_ValidateProfileNameInvalidCharacters", "A file name cannot contain any of the following characters:") + " \\ / : * ? \" < > |";
            }

            // Ensure there is not an already existing file with the given name in the target folder.
            string targetFilePath = Path.Combine(UserScanProfilesFolder, profileName);
            // ValidateCore passes the user's name with ScanProfile.Extension appended, so this is
            // the same path that FinishWizardCore later writes to. An existing file therefore
            // blocks an overwrite.
            if (File.Exists(targetFilePath)) {
                return Localizer.Instance.GetStringFormat("SmartScanProfileSelectionWizard_FileNameExistsMessage",
                    "A scan profile with the specified file name '{0}' already exists. Please specify a different profile name.",
                    profileName);
            }

            return null;
        }

        /// <summary>
        /// Follows the selected option of each decision downward and collects every sub-decision
        /// reached, excluding the start decision. Example: A selects an option leading to B, B
        /// selects one leading to C, and C's selected option has no sub-decision; the result is [B,
        /// C]. UpdateDecisionWizardStepsEnabledState enables exactly the steps whose decision is in
        /// this list.
        /// </summary>
        private static IList<FileSelectionDecision> GetAllNeededSubDecisions(FileSelectionDecision decision) {
            var neededSubDecisions = new List<FileSelectionDecision>();
            FindNeededSubDecisions(decision, neededSubDecisions);
            return neededSubDecisions;
        }

        /// <summary>
        /// Returns the selected path from decisionToStart down to decisionToStop, with both ends
        /// included. If decisionToStop is not on that path, the walk runs to the end of the
        /// selected chain. Example: for A→B→C, stopping at B gives [A, B], and a start equal to the
        /// stop gives [A].
        /// </summary>
        private static IList<FileSelectionDecision> GetNeededDecisionsBetween(FileSelectionDecision decisionToStart, FileSelectionDecision decisionToStop) {
            var neededDecisions = new List<FileSelectionDecision>();
            FindNeededDecisionsBetween(decisionToStart, decisionToStop, neededDecisions);
            return neededDecisions;
        }

        /// <summary>
        /// Recursion ends at a decision with no selected option, or at a selected option with no
        /// sub-decision, so the depth equals the length of the chosen path.
        /// </summary>
        private static void FindNeededSubDecisions(FileSelectionDecision decision, IList<FileSelectionDecision> neededSubDecisions) {
            var option = decision.SelectedOption;
            if (option != null) {
                var subDecision = option.SubDecision;
                if (subDecision != null) {
                    neededSubDecisions.Add(subDecision);
                    FindNeededSubDecisions(subDecision, neededSubDecisions);
                }
            }
        }

        /// <summary>
        /// The start is added before the comparison, so it is always in the list, even when it has
        /// no selected option. The comparison is by reference.
        /// </summary>
        private static void FindNeededDecisionsBetween(FileSelectionDecision decisionToStart, FileSelectionDecision decisionToStop, IList<FileSelectionDecision> neededDecisions) {
            neededDecisions.Add(decisionToStart);
            if (decisionToStart != decisionToStop) {
                var option = decisionToStart.SelectedOption;
                if (option != null) {
                    var subDecision = option.SubDecision;
                    if (subDecision != null) {
                        FindNeededDecisionsBetween(subDecision, decisionToStop, neededDecisions);
                    }
                }
            }
        }

        /// <summary>
        /// The ellipsis is added only when the text is longer than maxLength, so the result can be
        /// up to three characters longer than maxLength. With maxLength 25, a 30-character text is
        /// cut by LimitLength and gets "..." appended. A text of exactly 25 characters comes back
        /// unchanged.
        /// </summary>
        private static string ClipLongString(string text, int maxLength) {
            var shortenText = text;
            if (shortenText.Length > maxLength) {
                shortenText = shortenText.LimitLength(maxLength);
                shortenText = shortenText + "...";
            }

            return shortenText;
        }

        private static string GenerateValidationMessage(string baseMessage, FileSelectionDecision decision, FileSelectionOption option) {
            // Puts the decision and the option on indented lines below the base message, using
            // their ToString output. Invariant culture keeps the layout independent of the UI
            // language.
            return string.Format(CultureInfo.InvariantCulture, "{0}\n    {1}\n    {2}", baseMessage, decision, option);
        }

        /// <summary>
        /// Looks up the device registered at a fixed location and throws InvalidOperationException
        /// when nothing is there or the device is not a Camera.
        /// AdaptFluorescenseProfileBySmartSetup calls this first, so a missing camera stops the
        /// whole fluorescence adaptation before any experiment is changed.
        /// </summary>
        private static ComponentId GetFluorescenceCameraComponentId() {
            var camera = Microscope.Instance.GetDeviceByLocation("MTBCamera_MTBCameraPortChanger_Left") as Camera;
            if (camera == null) {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Could not retrieve the fluorescence camera on location '{0}'", "MTBCamera_MTBCameraPortChanger_Left"));
            }

            return camera.ComponentId;
        }

        /// <summary>
        /// Linear search that returns the pseudo color recorded for the first info whose contrast
        /// object equals the given one. If none matches, the contrast object's own Color is
        /// returned. The infos are taken before the tracks are replaced, so this carries the
        /// profile's colors over onto the proposal's channels.
        /// </summary>
        private static Color GetPseudoColor(ChannelContrastObject contrastObject, IList<ContrastObjectInfo> contrastObjectInfos) {
            foreach (var info in contrastObjectInfos) {
                if (info.ContrastObject.Equals(contrastObject)) {
                    return info.PseudoColor;
                }
            }

            return contrastObject.Color;
        }

        /// <summary>
        /// Snapshot of every channel in the first block's multi-track setup, taken before Smart
        /// Setup rewrites the tracks. Only an activated multi-track setup contributes. Otherwise
        /// the list is empty and AdaptExperimentBySmartSetup leaves the experiment unchanged.
        /// </summary>
        private static IList<ContrastObjectInfo> GetContrastObjectInfos(HardwareExperiment experiment) {
            var contrastObjectInfos = new List<ContrastObjectInfo>();
            // Only ExperimentBlocks[0] is examined. A first block that is not an AcquisitionBlock
            // gives an empty result.
            var experimentBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (experimentBlock != null) {
                var multiTrackSetup = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null && multiTrackSetup.IsActivated) {
                    foreach (var trackSetup in multiTrackSetup.Tracks) {
                        foreach (var channelSetup in trackSetup.Channels) {
                            var contrastObjectInfo = new ContrastObjectInfo();
                            contrastObjectInfo.ContrastObject = channelSetup.SelectedChannelContrastObject;
                            contrastObjectInfo.PseudoColor = channelSetup.PseudoColor;
                            var exposureTimeParameter = channelSetup.DataGrabberSetup.DeviceParameters.Find("ExposureTime");
                            if (exposureTimeParameter != null) {
                                // NaN is passed as the default, so it marks a missing or
                                // unparsable value. ExposureTime then stays null, while a real
                                // value such as 0 is kept.
                                var exposureTimeValue = exposureTimeParameter.ToDoubleValue(Double.NaN);
                                if (!Double.IsNaN(exposureTimeValue)) {
                                    contrastObjectInfo.ExposureTime = exposureTimeValue;
                                }
                            }

                            contrastObjectInfos.Add(contrastObjectInfo);
                        }
                    }
                }
            }

            return contrastObjectInfos;
        }

        /// <summary>
        /// Pairs each track with the first pool entry whose name equals the track's
        /// BeforeHardwareSettingName. Tracks without a matching entry are left out. The pairs go to
        /// the acquisition mode's BeforeTrackSettingsToRestore before the tracks are replaced.
        /// </summary>
        private static IList<Tuple<TrackSetup, HardwareSetting>> GetBeforeTrackSettings(HardwareExperiment experiment) {
            var beforeTrackSettings = new List<Tuple<TrackSetup, HardwareSetting>>();
            var experimentBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (experimentBlock != null) {
                var multiTrackSetup = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null && multiTrackSetup.IsActivated) {
                    foreach (var trackSetup in multiTrackSetup.Tracks) {
                        foreach (var hardwareSetting in experiment.HardwareSettingsPool) {
                            if (hardwareSetting.Name == trackSetup.BeforeHardwareSettingName) {
                                beforeTrackSettings.Add(new Tuple<TrackSetup, HardwareSetting>(trackSetup, hardwareSetting));
                                break;
                            }
                        }
                    }
                }
            }

            return beforeTrackSettings;
        }

        /// <summary>
        /// Replaces the experiment's boundary settings and tracks with those of the proposal.
        /// Before each proposal setting is added, any pool entry with the same name is removed, so
        /// each name appears in the pool once. Returns silently when the first block or its
        /// multi-track setup is missing. contrastObjectInfos must be read before this call, because
        /// the tracks it came from are cleared here.
        /// </summary>
        private static void ApplySmartProposalToExperiment(HardwareExperiment experiment, SmartProposal smartProposal, SmartAcquisitionMode acquisitionMode, IList<ContrastObjectInfo> contrastObjectInfos) {
            // Retrieve the experiment block for EMC.
            var experimentBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (experimentBlock == null) {
                return;
            }

            // Retrieve the multi-track setup dimension setup.
            var multiTrackSetup = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrackSetup == null) {
                return;
            }

            // Clear existing track setups.
            multiTrackSetup.Tracks.Clear();

            // Adapt hardware settings for the Before and After experiment boundaries.
            var beforeHardwareSetting = smartProposal.BeforeExperimentSetting;
            var afterHardwareSetting = smartProposal.AfterExperimentSetting;

            // Matching entries are collected first and removed in a second loop, so the pool is
            // not changed while the foreach walks it.
            var hardwareSettingsToRemove = new List<HardwareSetting>();
            foreach (var hardwareSetting in experiment.HardwareSettingsPool) {
                if (hardwareSetting.Name == beforeHardwareSetting.Name || hardwareSetting.Name == afterHardwareSetting.Name) {
                    hardwareSettingsToRemove.Add(hardwareSetting);
                }
            }

            foreach (var hardwareSetting in hardwareSettingsToRemove) {
                experiment.HardwareSettingsPool.Remove(hardwareSetting);
            }

            // Pointing the experiment's before and after names at the entries just added is what
            // lets AdaptTriggerHardwareSettings and AdaptObjectiveHardwareSettings find the new
            // before setting by name afterwards.
            experiment.HardwareSettingsPool.Add(beforeHardwareSetting);
            experiment.HardwareSettingsPool.Add(afterHardwareSetting);
            experiment.BeforeHardwareSettingName = beforeHardwareSetting.Name;
            experiment.AfterHardwareSettingName = afterHardwareSetting.Name;

            // Adapt hardware settings for the track setups in the smart proposal result and add the track setups to the experiment.
            var usedCameras = new List<Camera>();
            // Fetched once for all tracks. AdaptAcquisitionMode writes into it once for each
            // distinct camera.
            var acquisitionModeSetup = experimentBlock.GetHelperSetup<AcquisitionModeSetup>();
            foreach (var trackSetup in smartProposal.TrackSetups) {
                // Each proposal track is looked up in the proposal's per-track maps for its
                // proposal data and its before and after settings. AdaptTrack receives all four
                // before the settings are placed in the pool.
                var trackSetupProposal = smartProposal.TrackSetupProposals[trackSetup];
                var beforeTrackHardwareSetting = smartProposal.BeforeTrackSettings[trackSetup];
                var afterTrackHardwareSetting = smartProposal.AfterTrackSettings[trackSetup];
                acquisitionMode.AdaptTrack(trackSetupProposal, trackSetup, beforeTrackHardwareSetting, afterTrackHardwareSetting);

                var trackHardwareSettingsToRemove = new List<HardwareSetting>();
                foreach (var hardwareSetting in experiment.HardwareSettingsPool) {
                    if (hardwareSetting.Name == beforeTrackHardwareSetting.Name || hardwareSetting.Name == afterTrackHardwareSetting.Name) {
                        trackHardwareSettingsToRemove.Add(hardwareSetting);
                    }
                }

                foreach (var hardwareSetting in trackHardwareSettingsToRemove) {
                    experiment.HardwareSettingsPool.Remove(hardwareSetting);
                }

                experiment.HardwareSettingsPool.Add(beforeTrackHardwareSetting);
                experiment.HardwareSettingsPool.Add(afterTrackHardwareSetting);
                // Selection flags are cleared on the track and on every channel before the
                // channels are adapted, so no item enters the experiment already selected.
                trackSetup.IsSelected = false;
                foreach (var channelSetup in trackSetup.Channels) {
                    channelSetup.IsSelected = false;
                }

                foreach (var channelSetup in trackSetup.Channels) {
                    var channelSetupProposal = smartProposal.ChannelSetupProposals[channelSetup];

                    // Retrieve the current parameters of the detector.
                    ParameterCollection detectorParameters = null;
                    // The detector is the head of the leaf of the channel's acquisition path. Its
                    // stored parameters in the Immediate context seed AdaptChannel. An empty
                    // collection stands in when the context or the stored entry is missing, so
                    // AdaptChannel always receives a collection.
                    var detectorComponentId = channelSetupProposal.AcquisitionPath.Leaf.Head.ComponentId;
                    var immediateContext = HardwareAllocator.Instance.GetContextById("Immediate");
                    if (immediateContext != null) {
                        detectorParameters = immediateContext.GetStoredParametersForComponent(detectorComponentId);
                    }

                    if (detectorParameters == null) {
                        detectorParameters = new ParameterCollection();
                    }

                    // Adapt channel.
                    acquisitionMode.AdaptChannel(channelSetupProposal, channelSetup, detectorParameters);

                    // usedCameras lives across the whole track loop. A camera shared by channels
                    // in different tracks is therefore passed to AdaptAcquisitionMode only the
                    // first time it is seen.
                    var camera = channelSetupProposal.AcquisitionPath.Leaf.ReferenceDevice as Camera;
                    if (camera != null && !usedCameras.Contains(camera)) {
                        acquisitionMode.AdaptAcquisitionMode(acquisitionModeSetup, camera);
                        usedCameras.Add(camera);
                    }

                    // Retrieve the original pseudo color.
                    var channelContrastObject = channelSetup.SelectedChannelContrastObject;
                    var originalChannelPseudoColor = GetPseudoColor(channelContrastObject, contrastObjectInfos);
                    // Set the original pseudo color (otherwise it could be different from the one that can be selected by the user from the UI).
                    channelSetup.PseudoColor = originalChannelPseudoColor;
                }

                // Tracks are added in the proposal's order. AdaptFocusReferenceChannel later
                // applies the saved track and channel indices against this new order.
                multiTrackSetup.Tracks.Add(trackSetup);
            }
        }

        /// <summary>
        /// Merges the parameters of a pool entry named HardwareBefore into the active before
        /// setting. This happens only when such an entry exists and the experiment's before setting
        /// has a different name, as it does after ApplySmartProposalToExperiment has installed the
        /// proposal's setting. experimentType is used only for logging.
        /// </summary>
        private static void AdaptTriggerHardwareSettings(HardwareExperiment experiment, ScanExperiments experimentType) {
            Log.DebugFormat("AdaptTriggerHardwareSettings(): experimentType = {0}", experimentType);

            var hardwareBeforeSetting = experiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
            if (hardwareBeforeSetting != null && !experiment.BeforeHardwareSettingName.Equals("HardwareBefore")) {
                var hardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
                if (hardwareSetting != null) {
                    hardwareSetting.Merge(hardwareBeforeSetting, true);
                }
            }
        }

        /// <summary>
        /// Reads the objective changer Position from the experiment's current before setting. It
        /// must run before ApplySmartProposalToExperiment swaps that setting out, so the profile's
        /// original value is captured. When the setting, the changer parameters or Position is
        /// missing, a warning is logged and a per-type default is returned: "1" for FocusMap, "3"
        /// for FocusMapFine and Scan, and the initial "1" for any other type.
        /// </summary>
        private static string GetObjectivePosition(HardwareExperiment experiment, ScanExperiments experimentType) {
            string originalObjectivePosition = "1";

            // Try to retrieve the used objective position from the current experiment settings:
            // The 'HardwareBefore' hardware setting entry is intercepted by this wizard and attached to the experiment.
            var hardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
            if (hardwareSetting != null) {
                var objectiveChangerParameters = hardwareSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                if (objectiveChangerParameters != null) {
                    var positionParameter = objectiveChangerParameters.Find("Position");
                    if (positionParameter != null) {
                        return positionParameter.Value;
                    }
                }
            }

            Log.WarnFormat("GetObjectivePosition(): Could not retrieve the original objective position for experiment '{0}'. Using the default configuration.", experimentType);

            // Use the default configuration.
            switch (experimentType) {
                case ScanExperiments.FocusMap:
                    originalObjectivePosition = "1";
                    break;
                case ScanExperiments.FocusMapFine:
                case ScanExperiments.ScanTL:
                    originalObjectivePosition = "3";
                    break;
            }

            return originalObjectivePosition;
        }

        /// <summary>
        /// Adds objective changer parameters to the active before setting only when it has none;
        /// existing ones are left untouched. Position is set to the captured value, and
        /// PositionName to the name the installed changer gives for that position. Example: a
        /// captured "3" yields Position "3" and the changer's name for position 3. ToInt32Value is
        /// given 1 as its default for the lookup.
        /// </summary>
        private static void AdaptObjectiveHardwareSettings(HardwareExperiment experiment, ScanExperiments experimentType, string originalObjectivePosition) {
            Log.DebugFormat("AdaptObjectiveHardwareSettings(): experimentType = {0}, originalObjectivePosition = {1}", experimentType, originalObjectivePosition);

            // The 'HardwareBefore' hardware setting entry is intercepted by this wizard and attached to the experiment.
            var hardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName(experiment.BeforeHardwareSettingName);
            if (hardwareSetting != null) {
                var objectiveChangerParameters = hardwareSetting.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
                if (objectiveChangerParameters == null) {
                    // Add objective changer parameters from the template.
                    var changer = Microscope.Instance.GetDeviceByLocation("MTBObjectiveChanger") as Zenlelio.Micro.Devices.Mtb.ObjectiveChanger;
                    if (changer != null) {
                        objectiveChangerParameters = new ParameterCollection(ComponentIds.ObjectiveChanger) {IsEventRoutingEnabled = true};

                        var positionParameter = new Parameter("Position", originalObjectivePosition) { IsActivated = true };
                        objectiveChangerParameters.Add(positionParameter);

                        var currentPositionName = changer.GetPositionName(positionParameter.ToInt32Value(1));
                        var positionNameParameter = new Parameter("PositionName", currentPositionName) { IsActivated = true };
                        objectiveChangerParameters.Add(positionNameParameter);

                        objectiveChangerParameters.IsActivated = true;

                        hardwareSetting.ApplyParameters(objectiveChangerParameters);

                        Log.DebugFormat("AdaptObjectiveHardwareSettings(): Adapted Position and PositionName: currentPositionName = {0}", currentPositionName);
                    }
                }
            }
        }

        /// <summary>
        /// Sets PositionName to the name the installed changer reports for the stored Position. The
        /// device is found by the collection's Id. Nothing changes when that device is not a
        /// Changer, when it reports an empty name, or when the names already match.
        /// </summary>
        private static void AdaptChangerPositionNameParameter(Parameter positionParameter, Parameter positionNameParameter, ParameterCollection parameters) {
            var changer = Microscope.Instance.GetDeviceById(parameters.Id) as Zenlelio.Micro.Devices.Mtb.Changer;
            if (changer != null) {
                var currentPosition = positionParameter.ToInt32Value(1);
                var currentPositionName = changer.GetPositionName(currentPosition);
                if (!String.IsNullOrEmpty(currentPositionName)) {
                    var originalPositionName = positionNameParameter.Value;
                    if (originalPositionName != currentPositionName) {
                        positionNameParameter.Value = currentPositionName;
                        if (Log.IsDebugEnabled) {
                            Log.DebugFormat("AdaptChangerPositionNameParameter(): Adapted PositionName: Id = {0}, originalPositionName = {1}, currentPositionName = {2}", parameters.Id, originalPositionName, currentPositionName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the track and channel indices of the channel whose ChannelSetupId equals the
        /// focus strategy's reference channel id. Indices are kept instead of the id because
        /// ApplySmartProposalToExperiment replaces the channel objects. Without a block, setup or
        /// match the result is (0, 0), so the first channel of the first track becomes the focus
        /// reference. Example: a match on the second channel of the third track gives (2, 1).
        /// </summary>
        private static Tuple<int, int> GetFocusTrackChannelIndex(HardwareExperiment experiment) {
            int trackIndex = 0;
            int channelIndex = 0;
            var experimentBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (experimentBlock != null) {
                var multiTrackSetup = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null) {
                    var focusSetup = experimentBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                    if (focusSetup != null) {
                        long focusChannelId = focusSetup.FocusStrategy.ReferenceChannelId;
                        bool foundFocusChannel = false;
                        for (int i = 0; i < multiTrackSetup.Tracks.Count; i++) {
                            var trackSetup = multiTrackSetup.Tracks[i];
                            for (int j = 0; j < trackSetup.Channels.Count; j++) {
                                if (trackSetup.Channels[j].ChannelSetupId == focusChannelId) {
                                    foundFocusChannel = true;
                                    trackIndex = i;
                                    channelIndex = j;
                                    // This break leaves only the inner loop. The flag stops the
                                    // outer loop, so the first match in track order wins.
                                    break;
                                }
                            }

                            if (foundFocusChannel) {
                                break;
                            }
                        }
                    }
                }
            }

            return new Tuple<int, int>(trackIndex, channelIndex);
        }

        /// <summary>
        /// Points the focus reference at the channel now found at the saved indices. If the new
        /// track list is shorter than the saved track index, or the track has too few channels, an
        /// error is logged and the reference keeps its old id. Example: saved (1, 0) with only one
        /// track after Smart Setup logs an error.
        /// </summary>
        private static void AdaptFocusReferenceChannel(HardwareExperiment experiment, ScanExperiments experimentType, Tuple<int, int> focusTrackChannelIndex) {
            int trackIndex = focusTrackChannelIndex.Item1;
            int channelIndex = focusTrackChannelIndex.Item2;
            Log.DebugFormat("AdaptFocusReferenceChannel(): experimentType = {0}, focusTrackIndex = {1}, focusChannelIndex = {2}", experimentType, trackIndex, channelIndex);

            // Retrieve the experiment block for EMC.
            var experimentBlock = experiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (experimentBlock != null) {
                // Retrieve the multi-track setup dimension setup.
                var multiTrackSetup = experimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (multiTrackSetup != null) {
                    if (multiTrackSetup.Tracks.Count > trackIndex) {
                        var trackSetup = multiTrackSetup.Tracks[trackIndex];
                        if (trackSetup.Channels.Count > channelIndex) {
                            var channelSetup = trackSetup.Channels[channelIndex];
                            long channelSetupId = channelSetup.ChannelSetupId;

                            var focusSetup = experimentBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                            if (focusSetup != null) {
                                focusSetup.FocusStrategy.ReferenceChannelId = channelSetupId;
                            }
                        } else {
                            Log.ErrorFormat("AdaptFocusReferenceChannel(): Could not retrieve the track setup: experimentType = {0}, focusTrackIndex = {1}, focusChannelIndex = {2}", experimentType, trackIndex, channelIndex);
                        }
                    } else {
                        Log.ErrorFormat("AdaptFocusReferenceChannel(): Could not retrieve the track setup: experimentType = {0}, focusTrackIndex = {1}, focusChannelIndex = {2}", experimentType, trackIndex, channelIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the RL focus map template's detector parameters for the given camera id. The
        /// result is null, with a warning, when the template's first block or its acquisition mode
        /// setup lacks them. A missing template file throws FileNotFoundException from
        /// LoadExperimentFromTemplateName, and this method does not catch it.
        /// </summary>
        private static ParameterCollection GetCameraParametersFromRLFocusMapTemplate(ComponentId cameraId) {
            ParameterCollection cameraParameters = null;
            var templateExperiment = LoadExperimentFromTemplateName(TemplateNameRLFocusMap);
            if (templateExperiment != null) {
                var experimentBlock = templateExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                if (experimentBlock != null) {
                    var helperSetup = experimentBlock.GetHelperSetup<AcquisitionModeSetup>();
                    if (helperSetup != null) {
                        // The reflected light mode is used to adjust the focus map, so here the fallback camera parameters from the RL focus map template are returned.
                        cameraParameters = helperSetup.DetectorsParameterGroup.Find(cameraId);
                    }
                }
            }

            if (cameraParameters == null) {
                Log.WarnFormat("GetCameraParametersFromRLFocusMapTemplate(): The camera parameters for camera id '{0}' could not be found in the focus map experiment template: {1}", cameraId, TemplateNameRLFocusMap);
            }

            return cameraParameters;
        }

        /// <summary>
        /// Maps the experiment type to one of the three TL templates. Any other ScanExperiments
        /// value returns null, which AdaptBrightfieldExperiment treats as nothing to adapt.
        /// </summary>
        private static HardwareExperiment LoadTLExperimentFromTemplate(ScanExperiments experimentType) {
            HardwareExperiment beforeExperiment = null;
            switch (experimentType) {
                case ScanExperiments.FocusMap:
                    beforeExperiment = LoadExperimentFromTemplateName(TemplateNameTLFocusMap);
                    break;
                case ScanExperiments.FocusMapFine:
                    beforeExperiment = LoadExperimentFromTemplateName(TemplateNameTLFocusMapFine);
                    break;
                case ScanExperiments.ScanTL:
                    beforeExperiment = LoadExperimentFromTemplateName(TemplateNameTLScan);
                    break;
            }

            return beforeExperiment;
        }

        /// <summary>
        /// Loads a fresh experiment on every call, so callers can change the result without
        /// affecting later loads. A missing file throws instead of returning null, so callers only
        /// see null from the unmapped case in LoadTLExperimentFromTemplate.
        /// </summary>
        private static HardwareExperiment LoadExperimentFromTemplateName(string name) {
            HardwareExperiment templateExperiment = null;
            var beforeTemplatePath = Path.Combine(ScanExperimentTemplatesFolder, name);
            if (File.Exists(beforeTemplatePath)) {
                templateExperiment = new HardwareExperiment();
                templateExperiment.LoadFromXmlFile(beforeTemplatePath);
            } else {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "The template for the experiment could not be found: {0}", beforeTemplatePath));
            }

            return templateExperiment;
        }

        #endregion Static Members

        #region Constructors
        /// <summary>
        /// Hands the main control type and the localized title to the base class. The decision tree
        /// and the steps are built later in InitializeCore, not here.
        /// </summary>
        public SmartScanProfileSelectionWizard()
            : base(typeof(Controls.SmartProfileSelectionMainControl), Localizer.Instance.GetString("SmartScanProfileSelectionWizard_WizardName", "Smart Scan Profile Selection Wizard")) {
            ObjectObserver.Instance.Register(this);

            // Set the internals property once in the constructor.
            // This way the value can only be changed by restarting the wizard.
            ShowInternals = Options.Instance.GetValue("ShowInternalsInSmartScanProfileSelectionWizard", false);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Set by UpdateCurrentSelectedProfile to a cached predefined profile, or to null when none
        /// resolves. ValidateCore rejects null. FinishWizardCore adapts and saves this same cached
        /// object, so its experiments are changed in place.
        /// </summary>
        private ScanProfile selectedProfile;
        public ScanProfile SelectedProfile {
            get { return selectedProfile; }
            set {
                if (selectedProfile != value) {
                    selectedProfile = value;
                    OnPropertyChanged("SelectedProfile");
                }
            }
        }

        #region CurrentOptionPath

        /// <summary>
        /// Breadcrumb text produced by UpdateCurrentOptionPath. A change notification is raised
        /// only when the value actually differs.
        /// </summary>
        private string currentOptionPath = null;
        public string CurrentOptionPath {
            get { return currentOptionPath; }
            set {
                if (currentOptionPath != value) {
                    currentOptionPath = value;
                    OnPropertyChanged("CurrentOptionPath");
                }
            }
        }

        #endregion CurrentOptionPath

        #region IsCurrentStepLastDecisionStep

        /// <summary>
        /// Written through UpdateIsCurrentStepLastDecisionStep. It is true when no enabled decision
        /// step follows the current one.
        /// </summary>
        private bool isCurrentStepLastDecisionStep = false;
        public bool IsCurrentStepLastDecisionStep {
            get { return isCurrentStepLastDecisionStep; }
            internal set {
                if (isCurrentStepLastDecisionStep != value) {
                    isCurrentStepLastDecisionStep = value;
                    OnPropertyChanged("IsCurrentStepLastDecisionStep");
                }
            }
        }

        #endregion IsCurrentStepLastDecisionStep

        #region IsCurrentStepLastStep

        private bool isCurrentStepLastStep = false;
        public bool IsCurrentStepLastStep {
            get { return isCurrentStepLastStep; }
            set {
                if (isCurrentStepLastStep != value) {
                    isCurrentStepLastStep = value;
                    OnPropertyChanged("IsCurrentStepLastStep");
                }
            }
        }

        #endregion IsCurrentStepLastStep

        #region LaunchEasyProfileWizardAfterFinished

        /// <summary>
        /// The initializer value of true is overwritten in InitializeCore from
        /// InitializationSettings. OnWizardClosed reads this field to decide whether to start the
        /// follow-up wizard.
        /// </summary>
        private bool launchEasyProfileWizardAfterFinished = true;
        /// <summary>
        /// Gets or sets the indicator if the easy profile wizard (the slide scan wizard) should be launched after this wizard is finnished.
        /// </summary>
        public bool LaunchEasyProfileWizardAfterFinished {
            get { return launchEasyProfileWizardAfterFinished; }
            set {
                if (launchEasyProfileWizardAfterFinished != value) {
                    launchEasyProfileWizardAfterFinished = value;
                    OnPropertyChanged("LaunchEasyProfileWizardAfterFinished");
                }
            }
        }

        #endregion LaunchEasyProfileWizardAfterFinished

        #region Validate Decision Tree Command

        /// <summary>
        /// Created on first access. The command ignores its parameter and runs
        /// ValidateDecisionTree, which reports its result in a message box.
        /// </summary>
        private ICommand validateDecisionTreeCommand;
        public ICommand ValidateDecisionTreeCommand {
            get {
                if (validateDecisionTreeCommand == null) {
                    validateDecisionTreeCommand = new RelayCommand(param => ValidateDecisionTree());
                }

                return validateDecisionTreeCommand;
            }
        }

        #endregion Validate Decision Tree Command

        /// <summary>
        /// Assigned only in the constructor, so changing the option takes effect only for a newly
        /// created wizard.
        /// </summary>
        public bool ShowInternals {
            get;
            private set;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called by a decision step whenever its selection changes. The order matters: enabled
        /// states must be updated first, because UpdateCurrentSelectedProfile picks the last
        /// enabled decision step and IsLastEnabledDecisionWizardStep scans the enabled flags.
        /// </summary>
        internal void OnSelectedOptionChanged(GenericProfileDecisionStep currentDecisionStep) {
            UpdateDecisionWizardStepsEnabledState(currentDecisionStep);
            UpdateCurrentSelectedProfile();
            UpdateCurrentOptionPath(currentDecisionStep);
            UpdateIsCurrentStepLastDecisionStep(currentDecisionStep);
        }

        /// <summary>
        /// Builds the breadcrumb from the root down to the current step's decision, joining each
        /// selected option's text, clipped to 25 characters, with " ► ". Example: root option
        /// "Fluorescence" followed by "Two channels" gives "Fluorescence ► Two channels". Every
        /// decision on that path needs a selected option, because its Text is read directly. A null
        /// step yields an empty string.
        /// </summary>
        internal void UpdateCurrentOptionPath(GenericProfileDecisionStep currentDecisionStep) {
            var sb = new StringBuilder();
            if (currentDecisionStep != null) {
                var decision = currentDecisionStep.Decision;
                var neededDecisions = GetNeededDecisionsBetween(decisionTree.RootDecision, decision);
                if (neededDecisions != null && neededDecisions.Count > 0) {
                    // Every entry except the last gets a trailing separator. The last one is
                    // appended after the loop, so the text never ends with a separator.
                    for (int i = 0; i < neededDecisions.Count - 1; i++) {
                        var decisionValue = neededDecisions[i];
                        sb.Append(ClipLongString(decisionValue.SelectedOption.Text, 25));
                        sb.Append(" ► ");
                    }

                    sb.Append(ClipLongString(neededDecisions[neededDecisions.Count - 1].SelectedOption.Text, 25));
                }
            }

            CurrentOptionPath = sb.ToString();
        }

        internal void UpdateIsCurrentStepLastDecisionStep(GenericProfileDecisionStep currentDecisionStep) {
            IsCurrentStepLastDecisionStep = IsLastEnabledDecisionWizardStep(currentDecisionStep);
        }

        #endregion Methods

        #region Overrides

        /// <summary>
        /// The order is: restore the launch flag, check the folders, load the tree, build the
        /// steps. The steps are built from the tree, so the tree must load first. Any exception is
        /// logged and returned as an error result that carries its message, instead of propagating.
        /// </summary>
        protected override InitializeWizardResult InitializeCore() {
            var result = new InitializeWizardResult();
            try {
                this.LaunchEasyProfileWizardAfterFinished = InitializationSettings.Instance.GetValue(SectionNameSmartScanProfileSelectionWizard, EntryNameLaunchEasyProfileWizardAfterFinished, true);
                InitializePredefinedScanProfilesFolder();
                InitializeDecisionTree();
                InitializeWizardSteps();
            } catch (Exception e) {
                Log.ErrorFormat("InitializeCore(): Exception: {0}", e);
                result = new InitializeWizardResult(WizardCallerHint.Error, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Adapts the selected profile according to its kind, then sets its description,
        /// re-initializes and saves it, makes it the default and stores the launch flag. A declined
        /// adaptation failure, or any failure while saving or setting the default, returns
        /// FinishWizardResult(true) and skips the later steps. The save path comes from
        /// targetProfileFileName, which only a successful ValidateCore sets.
        /// </summary>
        protected override FinishWizardResult FinishWizardCore() {
            // IsFluorescense chooses the branch. Each kind of adaptation can be switched off by an
            // option that defaults to true.
            if (SelectedProfile.IsFluorescense) {
                if (Options.Instance.GetValue("AdaptProfileWithSmartSetupInSmartScanProfileSelectionWizard", true)) {
                    try {
                        // The main window is disabled and the wait cursor shown while Smart Setup
                        // runs. The finally block restores both on every exit, including the early
                        // return from the catch.
                        System.Windows.Application.Current.MainWindow.IsEnabled = false;
                        Mouse.OverrideCursor = Cursors.Wait;
                        AdaptFluorescenseProfileBySmartSetup(this.SelectedProfile);
                    } catch (Exception exception) {
                        // Reset the mouse cursor, since it's very likely that it's still shown as 'Wait'.
                        Mouse.OverrideCursor = null;
                        // The window is re-enabled before the message box as well, so the user can
                        // answer it. The finally block repeats the reset afterwards.
                        System.Windows.Application.Current.MainWindow.IsEnabled = true;

                        Log.ErrorFormat("FinishWizardCore(): Could not adapt the selected profile by Smart Setup; SelectedProfile = {0}. Exception: {1}", this.SelectedProfile.Name, exception);

                        var caption = Localizer.Instance.GetString("SmartScanProfileSelectionWizard_SmartSetupErrorMessageTitle", "Smart Setup Adaption Failed");
                        var message = new StringBuilder();
                        message.Append(Localizer.Instance.GetString("SmartScanProfileSelectionWizard_SmartSetupErrorMessageText1", "The selected profile could not be adapted by Smart Setup."));
                        message.AppendLine();
                        message.Append(Localizer.Instance.GetString("SmartScanProfileSelectionWizard_SmartSetupErrorMessageText2", "Details:"));
                        message.Append(" ");
                        message.Append(exception.Message);
                        message.AppendLine();
                        message.AppendLine();
                        message.Append(Localizer.Instance.GetString("SmartScanProfileSelectionWizard_SmartSetupErrorMessageText3", "Do you want to finish the wizard anyway and use the profile as it is?"));
                        var messageBoxResult = ExtendedMessageBox.Show(message.ToString(), caption, MessageBoxButton.YesNo);
                        // Answering Yes continues to the save with the profile as it stands.
                        // Experiments adapted before the failure keep their changes.
                        if (messageBoxResult != MessageBoxResult.Yes) {
                            // Truncate the wizard.
                            return new FinishWizardResult(true);
                        }
                    } finally {
                        System.Windows.Application.Current.MainWindow.IsEnabled = true;
                        Mouse.OverrideCursor = null;
                    }
                } else {
                    Log.Debug("FinishWizardCore(): The selected profile is not adapted by Smart Setup due to the 'AdaptProfileWithSmartSetupInSmartScanProfileSelectionWizard' internal option.");
                }
            } else {
                // The brightfield branch runs without disabling the window or changing the cursor.
                if (Options.Instance.GetValue("AdaptBrightfieldProfileInSmartScanProfileSelectionWizard", true)) {
                    try {
                        AdaptBrightfieldProfile(this.SelectedProfile);
                    } catch (Exception exception) {
                        Log.ErrorFormat("FinishWizardCore(): Could not adapt the selected brightfield profile; SelectedProfile = {0}. Exception: {1}", this.SelectedProfile.Name, exception);

                        var caption = "Profile Adaption Failed";
                        var message = new StringBuilder();
                        message.Append("The selected profile could not be adapted.");
                        message.AppendLine();
                        message.Append("Details: ");
                        message.Append(exception.Message);
                        message.AppendLine();
                        message.AppendLine();
                        message.Append("Do you want to finish the wizard anyway and use the profile as it is?");
                        var messageBoxResult = ExtendedMessageBox.Show(message.ToString(), caption, MessageBoxButton.YesNo);
                        if (messageBoxResult != MessageBoxResult.Yes) {
                            // Truncate the wizard.
                            return new FinishWizardResult(true);
                        }
                    }
                } else {
                    Log.Debug("FinishWizardCore(): The selected brightfield profile is not adapted due to the 'AdaptBrightfieldProfileInSmartScanProfileSelectionWizard' internal option.");
                }
            }

            // targetProfileFileName already carries the extension when the user typed a name, so
            // this is the full path of the saved copy.
            var targetProfilePath = Path.Combine(UserScanProfilesFolder, targetProfileFileName);
            try {
                // Use the specified profile description.
                string profileDescription = null;
                // A non-empty description from the general settings step is trimmed and used.
                // Otherwise the predefined profile's own description is kept.
                if (!String.IsNullOrEmpty(generalSettingsWizardStep.SelectedProfileDescription)) {
                    profileDescription = generalSettingsWizardStep.SelectedProfileDescription.Trim();
                } else {
                    profileDescription = this.SelectedProfile.ScanProfileCommonData.ProfileDescription;
                }

                this.SelectedProfile.ScanProfileCommonData.ProfileDescription = profileDescription;

                // Complete (re-)initialization of profile content.
                // It's important to do this after the profile is named correctly.
                this.SelectedProfile.AdaptFromDeviceCalibrationData();

                // Writes to targetProfilePath in the user folder. The catch below covers both the
                // calibration adaptation and the save.
                this.SelectedProfile.SaveAs(targetProfilePath);
            } catch (Exception exception) {
                Log.ErrorFormat("FinishWizardCore(): Could not adapt/save the selected profile to '{0}'. Exception: {1}", targetProfilePath, exception);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "Adapt/Save Profile Failed", string.Format(CultureInfo.InvariantCulture, "Could not adapt/save the selected profile to '{0}'. \nDetails: {1}", targetProfilePath, exception.Message)));

                // Truncate the wizard.
                return new FinishWizardResult(true);
            }

            try {
                // Only when CustomData is the scan view model is the saved file reopened through
                // its profile collection and made the default. With any other CustomData this step
                // is skipped and the wizard still finishes.
                var pxlScanViewModel = this.CustomData as PolluxScanViewModel;
                if (pxlScanViewModel != null) {
                    var theProfile = PolluxScanViewModel.Profiles.Open(targetProfilePath);
                    // A null result from Open leaves the previous default in place and does not
                    // stop the finish.
                    if (theProfile != null) {
                        pxlScanViewModel.DefaultProfile = theProfile;
                    }
                }
            } catch(Exception exception) {
                Log.ErrorFormat("FinishWizardCore(): Could not assign the selected profile as the new default profile; targetProfileFilePath = {0}. Exception: {1}", targetProfilePath, exception);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "Adapt/Save Profile Failed", string.Format(CultureInfo.InvariantCulture, "Could not assign the selected profile '{0}' as the new default profile. \nDetails: {1}", this.SelectedProfile.Name, exception.Message)));

                // Truncate the wizard.
                return new FinishWizardResult(true);
            }

            // Stored only after a successful save and default assignment. Every early return
            // leaves the persisted value unchanged.
            InitializationSettings.Instance.SetValue(SectionNameSmartScanProfileSelectionWizard, EntryNameLaunchEasyProfileWizardAfterFinished, launchEasyProfileWizardAfterFinished);

            return base.FinishWizardCore();
        }

        /// <summary>
        /// The follow-up wizard starts only when the close was not a cancel, the flag is set and
        /// CustomData is the scan view model.
        /// </summary>
        protected override void OnWizardClosed(WizardCloseOptions closeOptions) {
            base.OnWizardClosed(closeOptions);

            if (!closeOptions.WasCanceled && this.launchEasyProfileWizardAfterFinished) {
                var pxlScanViewModel = this.CustomData as PolluxScanViewModel;
                if (pxlScanViewModel != null) {
                    pxlScanViewModel.StartEasyWizard();
                }
            }
        }

        /// <summary>
        /// Checks in order that a profile is resolved, that the user folder exists, and that the
        /// chosen file name is valid and unused. Only after all three pass is targetProfileFileName
        /// stored. Example: a typed name of " My Scan " becomes "My Scan" plus
        /// ScanProfile.Extension.
        /// </summary>
        protected override Zenlelio.Micro.Utilities.ValidationResult ValidateCore() {
            if (this.SelectedProfile == null) {
                return new Zenlelio.Micro.Utilities.ValidationResult(false, "There was no scan profile selected. Please check your configuration of the predefined scan profiles.");
            }

            if (!Directory.Exists(UserScanProfilesFolder)) {
                return new Zenlelio.Micro.Utilities.ValidationResult(false, string.Format(CultureInfo.InvariantCulture, "The folder to copy the selected scan profile could not be found: {0}", UserScanProfilesFolder));
            }

            string candidateProfileFileName = null;
            if (!String.IsNullOrEmpty(generalSettingsWizardStep.SelectedProfileName)) {
                candidateProfileFileName = generalSettingsWizardStep.SelectedProfileName.Trim() + ScanProfile.Extension;
            } else {
                // Without a typed name, the predefined profile's Name is used as the file name as
                // is, and no extension is appended.
                candidateProfileFileName = this.SelectedProfile.Name;
            }

            var validationMessage = ValidateProfileName(candidateProfileFileName);
            if (!String.IsNullOrEmpty(validationMessage)) {
                return new Zenlelio.Micro.Utilities.ValidationResult(false, validationMessage);
            }

            targetProfileFileName = candidateProfileFileName;

            return base.ValidateCore();
        }

        #endregion Overrides

        #region Private Members

        /// <summary>
        /// Written only by a successful ValidateCore and read by FinishWizardCore.
        /// </summary>
        private string targetProfileFileName;

        /// <summary>
        /// Loaded in InitializeDecisionTree, which guarantees a non-null RootDecision for the step
        /// and breadcrumb code.
        /// </summary>
        private FileSelectionDecisionTree decisionTree;

        /// <summary>
        /// Always the last step. ValidateCore and FinishWizardCore read the name and description
        /// typed into it.
        /// </summary>
        private GeneralProfileSettingsStep generalSettingsWizardStep;

        /// <summary>
        /// Checks the root folder and then both subfolders, throwing DirectoryNotFoundException at
        /// the first one that is missing. InitializeCore turns that exception into an error result.
        /// </summary>
        private void InitializePredefinedScanProfilesFolder() {
            if (!Directory.Exists(PredefinedScanProfilesFolder)) {
                throw new DirectoryNotFoundException(string.Format(CultureInfo.InvariantCulture, "The root folder with the predefined scan profiles and its configuration could not be found: {0}", PredefinedScanProfilesFolder));
            }

            if (!Directory.Exists(ProfilesSubFolder)) {
                throw new DirectoryNotFoundException(string.Format(CultureInfo.InvariantCulture, "The folder with the predefined scan profiles could not be found: {0}", ProfilesSubFolder));
            }

            if (!Directory.Exists(PictogramsSubFolder)) {
                throw new DirectoryNotFoundException(string.Format(CultureInfo.InvariantCulture, "The folder with the pictograms could not be found: {0}", PictogramsSubFolder));
            }
        }

        /// <summary>
        /// Throws when the file is missing or the loaded tree has no root. With debug logging on,
        /// the file is parsed a second time with XDocument only to log its full text.
        /// </summary>
        private void InitializeDecisionTree() {
            var profileSelectionDecisionTreePath = Path.Combine(PredefinedScanProfilesFolder, DecisionTreeFile);
            if (!File.Exists(profileSelectionDecisionTreePath)) {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "The file containing the profile selection decision tree could not be found: {0}", profileSelectionDecisionTreePath));
            }

            decisionTree = new FileSelectionDecisionTree();
            decisionTree.LoadFromXmlFile(profileSelectionDecisionTreePath);

            if (Log.IsDebugEnabled) {
                var xDoc = XDocument.Load(profileSelectionDecisionTreePath);
                Log.DebugFormat("InitializeDecisionTree(): Loaded decision tree file: {0}\n{1}", profileSelectionDecisionTreePath, xDoc.ToString());
            }

            if (decisionTree.RootDecision == null) {
                throw new FileFormatException(string.Format(CultureInfo.InvariantCulture, "The root decision in the file containing the profile selection decision tree could not be found: {0}", profileSelectionDecisionTreePath));
            }
        }

        /// <summary>
        /// The step order is: the root decision, then every sub-decision in depth-first pre-order,
        /// then the general settings step. All non-root decision steps start disabled. The path
        /// below the root's current selection is then enabled and the initial profile resolved.
        /// Example: a root with options leading to B and C, where B has an option leading to D,
        /// gives the steps root, B, D, C, general.
        /// </summary>
        private void InitializeWizardSteps() {
            // Create the first wizard step for the general profile settings.
            generalSettingsWizardStep = new GeneralProfileSettingsStep(this, typeof(Controls.GeneralProfileSettingsStepControl), Localizer.Instance.GetString("SmartScanProfileSelectionWizard_GeneralProfileSettingsWizardStepTitle", "Profile Name and Description"));

            // Create the displayed part of the decision tree, which should always be visible.
            var initialDecisionStep = new GenericProfileDecisionStep(this, typeof(Controls.GenericProfileDecisionStepControl), decisionTree.RootDecision.Title);
            initialDecisionStep.Decision = decisionTree.RootDecision;
            AddStep(initialDecisionStep);

            // Recursively add all other decision tree parts as individual wizard steps.
            FillWizardStepsFromDecisionSubTree(decisionTree.RootDecision);

            if (Log.IsDebugEnabled) {
                // Steps.Count is read before the general settings step is added.
                Log.DebugFormat("InitializeWizardSteps(): Added {0} generic decision wizard steps.", this.Steps.Count);
            }

            AddStep(generalSettingsWizardStep);

            UpdateDecisionWizardStepsEnabledState(initialDecisionStep);
            UpdateCurrentSelectedProfile();
        }

        /// <summary>
        /// Returns the cached profile for this result file name, opening and caching it on first
        /// use. A failed open is logged and returns null without caching anything, so the next call
        /// tries to open the file again.
        /// </summary>
        private ScanProfile EnsurePredefinedScanProfile(string profileName) {
            ScanProfile profile = null;
            try {
                if (!predefinedScanProfiles.TryGetValue(profileName, out profile)) {
                    profile = OpenPredefinedScanProfile(profileName);
                    predefinedScanProfiles.Add(profileName, profile);
                }
            } catch (Exception exception) {
                Log.ErrorFormat("EnsurePredefinedScanProfile(): The predefined scan profile '{0}' could not be opened. Exception: {1}", profileName, exception);
            }

            return profile;
        }

        private ScanProfile OpenPredefinedScanProfile(string profileName) {
            var filePath = Path.Combine(ProfilesSubFolder, profileName);
            // ChangeExtension forces ScanProfile.Extension, so a tree entry with or without an
            // extension resolves to the same file in ProfilesSubFolder.
            filePath = Path.ChangeExtension(filePath, ScanProfile.Extension);
            if (!File.Exists(filePath)) {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "The predefined profile could not be found: {0}", filePath));
            }

            var profile = new ScanProfile();
            profile.Open(filePath);
            return profile;
        }

        /// <summary>
        /// Adds one disabled step for each option that leads to a sub-decision and recurses right
        /// after adding it. This yields depth-first pre-order, so a decision's sub-steps directly
        /// follow it.
        /// </summary>
        private void FillWizardStepsFromDecisionSubTree(FileSelectionDecision decision) {
            foreach (var option in decision.Options) {
                var subDecision = option.SubDecision;
                if (subDecision != null) {
                    var decisionStep = new GenericProfileDecisionStep(this, typeof(Controls.GenericProfileDecisionStepControl), subDecision.Title);
                    decisionStep.Decision = subDecision;
                    decisionStep.IsEnabled = false;
                    AddStep(decisionStep);
                    FillWizardStepsFromDecisionSubTree(subDecision);
                }
            }
        }

        /// <summary>
        /// Walks the steps from the end to the last enabled decision step. Because the enabled
        /// steps are exactly the chosen path, this is the deepest decision reached, and its
        /// selected option's ResultFile names the profile. A missing selection, an empty result
        /// file or a failed open all end with SelectedProfile set to null and an error logged.
        /// </summary>
        private void UpdateCurrentSelectedProfile() {
            ScanProfile currentSelectedProfile = null;
            FileSelectionDecision currentUsedDecision = null;
            for (int i = this.Steps.Count - 1; i >= 0; i--) {
                var currentStep = this.Steps[i] as GenericProfileDecisionStep;
                if (currentStep != null && currentStep.IsEnabled) {
                    currentUsedDecision = currentStep.Decision;
                    break;
                }
            }

            if (currentUsedDecision != null) {
                var currentUsedOption = currentUsedDecision.SelectedOption;
                if (currentUsedOption != null) {
                    var resultFileName = currentUsedOption.ResultFile;
                    if (!String.IsNullOrEmpty(resultFileName)) {
                        currentSelectedProfile = EnsurePredefinedScanProfile(resultFileName);
                    } else {
                        Log.ErrorFormat("UpdateCurrentSelectedProfile(): The result file of the last selected option is empty; selectedOption = {0}.", currentUsedOption);
                    }
                }
            }

            if (currentSelectedProfile == null) {
                Log.Error("UpdateCurrentSelectedProfile(): The current selected scan profile could not be determined.");
            }

            SelectedProfile = currentSelectedProfile;
        }

        /// <summary>
        /// Enables every later decision step whose decision lies on the selected chain below the
        /// current one, and disables all other later ones. Steps before the current one are left as
        /// they are. Example: with steps root, B, D, C, where the root selects B and B selects D, B
        /// and D are enabled and C is disabled.
        /// </summary>
        private void UpdateDecisionWizardStepsEnabledState(GenericProfileDecisionStep currentDecisionStep) {
            if (currentDecisionStep != null) {
                var neededDecisions = GetAllNeededSubDecisions(currentDecisionStep.Decision);

                // A step that is not in Steps gives -1 and changes nothing.
                int currentDecisionStepIndex = this.Steps.IndexOf(currentDecisionStep);
                if (currentDecisionStepIndex >= 0) {
                    for (int i = currentDecisionStepIndex + 1; i < this.Steps.Count; i++) {
                        var decisionStep = this.Steps[i] as GenericProfileDecisionStep;
                        if (decisionStep != null) {
                            decisionStep.IsEnabled = neededDecisions.Contains(decisionStep.Decision);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no enabled decision step follows the current one. It also returns true
        /// when the step is not in Steps.
        /// </summary>
        private bool IsLastEnabledDecisionWizardStep(GenericProfileDecisionStep currentDecisionStep) {
            int currentDecisionStepIndex = this.Steps.IndexOf(currentDecisionStep);
            if (currentDecisionStepIndex >= 0) {
                for (int i = currentDecisionStepIndex + 1; i < this.Steps.Count; i++) {
                    var decisionStep = this.Steps[i] as GenericProfileDecisionStep;
                    if (decisionStep != null && decisionStep.IsEnabled) {
                        return false;
                    }
                }
            }

            return true;
        }

        
        /// <summary>
        /// Walks the whole tree and collects missing pictograms, missing result files and profiles
        /// that fail to open. It logs the outcome and shows it in a message box. The lists of
        /// needed profiles and pictograms are sorted and logged only when there are no errors.
        /// Nothing happens when no tree has been loaded.
        /// </summary>
        private void ValidateDecisionTree() {
            if (decisionTree != null) {
                var validateMessage = new StringBuilder();
                var neededProfiles = new List<string>();
                var neededPictograms = new List<string>();

                ValidateDecision(decisionTree.RootDecision, validateMessage, neededProfiles, neededPictograms);

                string message = null;
                if (validateMessage.Length > 0) {
                    message = string.Format(CultureInfo.InvariantCulture, "The decision tree is not valid. Found the following error(s):\n{0}", validateMessage.ToString());
                    Log.InfoFormat("ValidateDecisionTree(): {0}", message);
                } else {
                    neededProfiles.Sort();
                    neededPictograms.Sort();
                    message = string.Format(CultureInfo.InvariantCulture, "The decision tree is valid. Needed profiles = {0}, Needed pictograms = {1}",
                        neededProfiles.Count,
                        neededPictograms.Count);
                    Log.InfoFormat("ValidateDecisionTree(): {0}", message);
                    Log.InfoFormat("ValidateDecisionTree(): Needed profiles:\n{0}", String.Join("\n", neededProfiles));
                    Log.InfoFormat("ValidateDecisionTree(): Needed pictograms:\n{0}", String.Join("\n", neededPictograms));
                }

                ExtendedMessageBox.Show(message, "Decision Tree Validation Result");
            }
        }

        /// <summary>
        /// Checks each option's pictogram file. For leaf options it also checks that a result file
        /// is named and can be opened; for other options it recurses. Names are listed only once,
        /// but every missing file and every opening is handled for each option where it occurs.
        /// </summary>
        private void ValidateDecision(FileSelectionDecision decision, StringBuilder validateMessage, List<string> neededProfiles, List<string> neededPictograms) {
            foreach (var option in decision.Options) {
                var pictogram = option.Pictogram;
                if (!string.IsNullOrEmpty(pictogram)) {
                    if (!neededPictograms.Contains(pictogram)) {
                        neededPictograms.Add(pictogram);
                    }

                    var picturePath = Path.Combine(PictogramsFolder, pictogram);
                    if (!File.Exists(picturePath)) {
                        validateMessage.AppendLine();
                        validateMessage.AppendLine(GenerateValidationMessage(string.Format(CultureInfo.InvariantCulture, "The pictogram file could not be found: {0}", picturePath), decision, option));
                    }
                }
                
                var subDecision = option.SubDecision;
                // An option whose sub-decision has no options counts as a leaf here, so it must
                // name a result file.
                if (subDecision == null || subDecision.Options.Count == 0) {
                    var resultFile = option.ResultFile;
                    if (string.IsNullOrEmpty(resultFile)) {
                        validateMessage.AppendLine();
                        validateMessage.AppendLine(GenerateValidationMessage("The result file is not specified.", decision, option));
                    } else {
                        if (!neededProfiles.Contains(resultFile)) {
                            neededProfiles.Add(resultFile);
                        }

                        try {
                            OpenPredefinedScanProfile(resultFile);
                        } catch (Exception exception) {
                            validateMessage.AppendLine();
                            validateMessage.AppendLine(GenerateValidationMessage(exception.Message, decision, option));
                        }
                    }
                } else {
                    ValidateDecision(subDecision, validateMessage, neededProfiles, neededPictograms);
                }
            }
        }

        /// <summary>
        /// Finds the camera first. Then, only when a focus map experiment uses RAC, it loads the RL
        /// template's camera parameters once for both focus map experiments. FocusMap receives them
        /// only when UseRACCoarse is set, and FocusMapFine only when UseRACFine is set.
        /// Scan never receives them.
        /// </summary>
        private void AdaptFluorescenseProfileBySmartSetup(ScanProfile profile) {
            var cameraId = GetFluorescenceCameraComponentId();
            Log.DebugFormat("AdaptFluorescenseProfileBySmartSetup(): Found fluorescence camera: cameraId = {0}", cameraId);

            // The reflected light mode is used to adjust the focus map, so the camera parameters are retrieved here.
            ParameterCollection fallbackCameraParametersForFocusMapExperiments = null;
            if ((profile.FocusMapExperiment != null && profile.UseRACCoarse)
                || (profile.FocusMapFineExperiment != null && profile.UseRACFine)) {
                fallbackCameraParametersForFocusMapExperiments = GetCameraParametersFromRLFocusMapTemplate(cameraId);
            }

            if (profile.FocusMapExperiment != null) {
                Log.DebugFormat("AdaptFluorescenseProfileBySmartSetup(): Adapting the FocusMapExperiment for profile '{0}', UseRACCoarse = {1}", profile.Name, profile.UseRACCoarse);
                var cameraParametersFromTemplate = profile.UseRACCoarse ? fallbackCameraParametersForFocusMapExperiments : null;
                AdaptExperimentBySmartSetup(profile.FocusMapExperiment, ScanExperiments.FocusMap, cameraId, cameraParametersFromTemplate);
            }

            if (profile.FocusMapFineExperiment != null) {
                Log.DebugFormat("AdaptFluorescenseProfileBySmartSetup(): Adapting the FocusMapFineExperiment for profile '{0}', UseRACFine = {1}", profile.Name, profile.UseRACFine);
                var cameraParametersFromTemplate = profile.UseRACFine ? fallbackCameraParametersForFocusMapExperiments : null;
                AdaptExperimentBySmartSetup(profile.FocusMapFineExperiment, ScanExperiments.FocusMapFine, cameraId, cameraParametersFromTemplate);
            }

            if (profile.ScanExperiment != null) {
                Log.DebugFormat("AdaptFluorescenseProfileBySmartSetup(): Adapting the ScanExperiment for profile '{0}'.", profile.Name);
                AdaptExperimentBySmartSetup(profile.ScanExperiment, ScanExperiments.ScanTL, cameraId, null);
            }
        }

        /// <summary>
        /// Adapts each of the profile's three experiments against its TL template. Experiments that
        /// are null are skipped.
        /// </summary>
        private void AdaptBrightfieldProfile(ScanProfile profile) {
            Log.Debug("AdaptBrightfieldProfile()");

            if (profile.FocusMapExperiment != null) {
                Log.DebugFormat("AdaptBrightfieldProfile(): Adapting the FocusMapExperiment for profile '{0}'", profile.Name);
                AdaptBrightfieldExperiment(profile.FocusMapExperiment, ScanExperiments.FocusMap);
            }

            if (profile.FocusMapFineExperiment != null) {
                Log.DebugFormat("AdaptBrightfieldProfile(): Adapting the FocusMapFineExperiment for profile '{0}'", profile.Name);
                AdaptBrightfieldExperiment(profile.FocusMapFineExperiment, ScanExperiments.FocusMapFine);
            }

            if (profile.ScanExperiment != null) {
                Log.DebugFormat("AdaptBrightfieldProfile(): Adapting the ScanExperiment for profile '{0}'.", profile.Name);
                AdaptBrightfieldExperiment(profile.ScanExperiment, ScanExperiments.ScanTL);
            }
        }

        /// <summary>
        /// First captures the objective position, the focus channel indices and the channel
        /// snapshot from the unchanged experiment. Then runs Smart Setup on the snapshot's contrast
        /// objects for the camera and takes the best-signal proposal, else best-speed, else
        /// best-compromise. The acquisition mode gets fallback camera parameters, per-channel
        /// exposure times and the original before-track settings. Finally the tracks are replaced,
        /// HardwareBefore merged, and the objective parameters and focus reference restored. The
        /// captures must come before ApplySmartProposalToExperiment, which clears their source
        /// tracks.
        /// </summary>
        private void AdaptExperimentBySmartSetup(HardwareExperiment experiment, ScanExperiments experimentType, ComponentId cameraId, ParameterCollection cameraParametersFromTemplate) {
            if (Log.IsDebugEnabled) {
                Log.DebugFormat("AdaptExperimentBySmartSetup(): experimentType = {0}, cameraId = {1}, cameraParametersFromTemplate = '{2}'", experimentType,  cameraId, cameraParametersFromTemplate);
            }

            // Retrieve the original objective position.
            string originalObjectivePosition = GetObjectivePosition(experiment, experimentType);

            // Retrieve the track and channel index of the channel setup which was configured as focus channel.
            Tuple<int, int> focusTrackChannelIndex = GetFocusTrackChannelIndex(experiment);

            // Retrieve the contrast object information from the hardware experiment.
            var contrastObjectInfos = GetContrastObjectInfos(experiment);
            if (Log.IsDebugEnabled) {
                Log.DebugFormat("AdaptExperimentBySmartSetup(): Retrieved contrastObjectInfos:\n    {0}", string.Join("\n    ", contrastObjectInfos));
            }

            var contrastObjects = new ContrastObjectCollection();
            foreach (var contrastObjectInfo in contrastObjectInfos) {
                contrastObjects.Add(contrastObjectInfo.ContrastObject);
            }

            // With no channels there is nothing to adapt. The experiment is left unchanged and the
            // user sees no error.
            if (contrastObjects.IsEmpty) {
                Log.WarnFormat("AdaptExperimentBySmartSetup(): Could not retrieve contrast objects for experiment '{0}'.", experimentType);
                return;
            }

            if (Log.IsDebugEnabled) {
                Log.DebugFormat("AdaptExperimentBySmartSetup(): Retrieved {0} contrast objects for experiment '{1}': {2}", contrastObjects.Items.Count, experimentType, contrastObjects);
            }

            // Ensure that the Smart Setup engine is initialized.
            // The creation of the Smart Setup engine is expensive, so we do this only if needed and when there
            // is no reusable engine object available, if for successive profiles.
            EnsureSmartSetupEngineInitialized();

            var smartProposalCollection = smartSetupEngine.DoSmartSetup(contrastObjects, cameraId.Id);
            SmartProposal smartProposal = null;
            if (smartProposalCollection.HasBestSignalProposal) {
                smartProposal = smartProposalCollection.BestSignalProposal;
                Log.Debug("AdaptExperimentBySmartSetup(): Retrieved BestSignalProposal.");
            } else if (smartProposalCollection.HasBestSpeedProposal) {
                smartProposal = smartProposalCollection.BestSpeedProposal;
                Log.Debug("AdaptExperimentBySmartSetup(): Retrieved BestSpeedProposal.");
            } else if (smartProposalCollection.HasBestCompromiseProposal) {
                smartProposal = smartProposalCollection.BestCompromiseProposal;
                Log.Debug("AdaptExperimentBySmartSetup(): Retrieved BestCompromiseProposal.");
            }

            // SmartException propagates to FinishWizardCore, which offers to finish with the
            // profile as it is. Experiments adapted before this one keep their changes.
            if (smartProposal == null) {
                throw new SmartException(string.Format(CultureInfo.InvariantCulture, "Could not retrieve any Smart Setup proposals for '{0}'.", experimentType));
            }

            // A new acquisition mode is created for each experiment, so mapping parameters and
            // settings to restore do not carry over from one experiment to the next.
            var acquisitionMode = new SlideScanAcquisitionMode();
            if (cameraParametersFromTemplate != null) {
                Log.Debug("AdaptExperimentBySmartSetup(): Setting the FallbackCameraParameters from the focus map template.");
                acquisitionMode.FallbackCameraParameters = cameraParametersFromTemplate;
            }

            // One mapping for each original channel, in snapshot order. ExposureTime is null where
            // no exposure time was read.
            foreach (var contrastObjectInfo in contrastObjectInfos) {
                var mappingParameter = new SlideScanAcquisitionMode.ChannelContrastMappingParameter();
                mappingParameter.ContrastObject = contrastObjectInfo.ContrastObject;
                mappingParameter.ExposureTime = contrastObjectInfo.ExposureTime;
                acquisitionMode.ChannelContrastMappingParameters.Add(mappingParameter);
            }

            IList<Tuple<TrackSetup, HardwareSetting>> beforeTrackSettings = GetBeforeTrackSettings(experiment);
            Log.DebugFormat("AdaptExperimentBySmartSetup(): Retrieved beforeTrackSettings, Count = {0}", beforeTrackSettings.Count);
            foreach (Tuple<TrackSetup, HardwareSetting> beforeTrackSetting in beforeTrackSettings) {
                Log.DebugFormat("AdaptExperimentBySmartSetup(): Saving 'before track' setting to be restored: ({0}, {1})", beforeTrackSetting.Item1.Name, beforeTrackSetting.Item2.Name);
                acquisitionMode.BeforeTrackSettingsToRestore.Add(beforeTrackSetting);
            }

            ApplySmartProposalToExperiment(experiment, smartProposal, acquisitionMode, contrastObjectInfos);
            AdaptTriggerHardwareSettings(experiment, experimentType);

            // Adapt parameters in the 'HardwareBefore' hardware setting entry, since this wizard intercepts it and attaches the setting to the experiment.
            AdaptObjectiveHardwareSettings(experiment, experimentType, originalObjectivePosition);

            AdaptFocusReferenceChannel(experiment, experimentType, focusTrackChannelIndex);
        }

        /// <summary>
        /// Merges the matching TL template's HardwareBefore into the experiment's own
        /// HardwareBefore. Only collections whose Id is absent are cloned in; existing ones are
        /// kept as they are. ShortenThisInstance is then called, and every remaining collection
        /// that has both Position and PositionName gets its name refreshed from the installed
        /// changer. Nothing happens when either experiment lacks a HardwareBefore entry.
        /// </summary>
        private void AdaptBrightfieldExperiment(HardwareExperiment experiment, ScanExperiments experimentType) {
            Log.DebugFormat("AdaptBrightfieldExperiment(): experimentType = {0}", experimentType);
            HardwareExperiment templateExperiment = LoadTLExperimentFromTemplate(experimentType);
            if (templateExperiment == null) {
                Log.WarnFormat("AdaptBrightfieldExperiment(): Could not retrieve the experiment from template; experimentType = {0}", experimentType);
                return;
            }

            var templateBeforeHardwareSetting = templateExperiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");

            var originalBeforeHardwareSetting = experiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
            if (templateBeforeHardwareSetting != null && originalBeforeHardwareSetting != null) {
                foreach (var templateParameters in templateBeforeHardwareSetting.ParameterCollections) {
                    var originalParameters = originalBeforeHardwareSetting.Find(templateParameters.Id);
                    if (originalParameters == null) {
                        // A clone is added, so the profile does not share collection objects with
                        // the template experiment.
                        originalBeforeHardwareSetting.Add(templateParameters.Clone());
                        Log.DebugFormat("AdaptBrightfieldExperiment(): Added missing parameters from template: templateParameters.Id = {0}", templateParameters.Id);
                    }
                }

                int beforeParameterCollectionsCount = originalBeforeHardwareSetting.ParameterCollections.Count;
                originalBeforeHardwareSetting.ShortenThisInstance();
                if (Log.IsDebugEnabled) {
                    Log.DebugFormat("AdaptBrightfieldExperiment(): beforeHardwareSettingFromExperiment: Count before shortening = {0}, Count after shortening = {1}", beforeParameterCollectionsCount, originalBeforeHardwareSetting.ParameterCollections.Count);
                }

                foreach (var originalParameters in originalBeforeHardwareSetting.ParameterCollections) {
                    var positionParameter = originalParameters.Find("Position");
                    if (positionParameter != null) {
                        var positionNameParameter = originalParameters.Find("PositionName");
                        if (positionNameParameter != null) {
                            AdaptChangerPositionNameParameter(positionParameter, positionNameParameter, originalParameters);
                        }
                    }
                }
            }
        }

        

        #region Smart Setup Related

        /// <summary>
        /// Created on the first Smart Setup use and then reused for later experiments and profiles
        /// while this wizard instance exists.
        /// </summary>
        private SmartSetupEngine smartSetupEngine;

        /// <summary>
        /// Cache of opened predefined profiles, keyed by the result file name as written in the
        /// tree. The same object is handed out as SelectedProfile and later adapted and saved, so
        /// selecting it again after an adaptation returns the adapted object.
        /// </summary>
        private Dictionary<string, ScanProfile> predefinedScanProfiles = new Dictionary<string, ScanProfile>();

        /// <summary>
        /// Helper class to store relevant contrast object data in the wizard.
        /// </summary>
        private class ContrastObjectInfo {
            /// <summary>
            /// Equality on this contrast object is the key for the pseudo-color lookup in
            /// GetPseudoColor.
            /// </summary>
            public ChannelContrastObject ContrastObject { get; set; }
            public Color PseudoColor { get; set; }
            public double? ExposureTime { get; set; }

            /// <summary>
            /// Used in the debug log lines of AdaptExperimentBySmartSetup.
            /// </summary>
            public override string ToString() {
                return string.Format(CultureInfo.InvariantCulture, "ContrastObject = {0}, PseudoColor = {1}, ExposureTime = {2}", this.ContrastObject, this.PseudoColor, this.ExposureTime);
            }
        }

        /// <summary>
        /// Construction and Initialize happen together on the first call only. Later calls return
        /// at once with the existing engine.
        /// </summary>
        private void EnsureSmartSetupEngineInitialized() {
            if (smartSetupEngine == null) {
                smartSetupEngine = new SmartSetupEngine(DeviceManager.Instance, Zenlelio.Micro.LM.DyeManager.Instance);
                smartSetupEngine.Initialize();
            }
        }

        #endregion Smart Setup Related

        #endregion Private Members
    }
}
