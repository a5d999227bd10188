/*
 * Combines one experiment proposal per light path into a single ready setup, all inside the
 * constructor. MergeExperimentProposals first merges the general and experiment before/after
 * parameters, averages the signal and speed ratings and indexes track proposals by contrast-object
 * lists. The constructor then turns the merged parameters into named experiment hardware settings.
 * Walking the contrast objects, it builds one TrackSetup per distinct track proposal, with its own
 * before/after hardware settings and one ChannelSetup per channel proposal, recorded in maps in
 * both directions. Properties expose the results, and Dispose releases the hardware settings this
 * object created.
 */
namespace Zenlelio.Micro.SmartSetup
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Micro.Acquisition;
	using Micro.Devices;
	using Micro.Document;
	using LM;

	/// <summary>
	/// Represents a proposal to create an experiment.
	/// </summary>
	public class SmartProposal : IDisposable
	{
		public const double DefaultExposureTime = 20.0;
		static Func<string, bool> os;

		SmartProposalType type;
		List<ExperimentProposal> experimentProposals;
		ContrastObjectCollection contrastObjects;
		GeneralProposal generalProposal;

		/// <summary>
		/// The outer key is an experiment proposal's contrast-object list and the inner key is the
		/// list a track proposal targets; both levels match keys with
		/// ContrastObjectListComparer.Instance instead of by List reference.
		/// </summary>
		Dictionary<List<ChannelContrastObject>, Dictionary<List<ChannelContrastObject>, TrackProposal>> trackProposals =
			new Dictionary<List<ChannelContrastObject>,Dictionary<List<ChannelContrastObject>, TrackProposal>>(ContrastObjectListComparer.Instance);
		
		/// <summary>
		/// Filled as sums in MergeExperimentProposals, then divided into averages.
		/// </summary>
		double signalRating;
		double speedRating;

		/// <summary>
		/// Parameter groups filled by MergeExperimentProposals and turned into the experiment
		/// hardware settings by the constructor.
		/// </summary>
		ParameterCollectionGroup beforeExperimentParameters = new ParameterCollectionGroup();
		ParameterCollectionGroup afterExperimentParameters = new ParameterCollectionGroup();
		HardwareSetting beforeExperimentSetting;
		HardwareSetting afterExperimentSetting;

		/// <summary>
		/// The constructor enters each setup it creates in its list and in the forward and reverse
		/// maps together, so the maps hold the same proposal and setup pairs.
		/// </summary>
		List<TrackSetup> trackSetups = new List<TrackSetup>();
		List<ChannelSetup> channelSetups = new List<ChannelSetup>();
		Dictionary<TrackProposal, TrackSetup> trackProposalSetups = new Dictionary<TrackProposal,TrackSetup>();
		Dictionary<ChannelProposal, ChannelSetup> channelProposalSetups = new Dictionary<ChannelProposal,ChannelSetup>();
		Dictionary<TrackSetup, TrackProposal> trackSetupProposals = new Dictionary<TrackSetup,TrackProposal>();
		Dictionary<ChannelSetup, ChannelProposal> channelSetupProposals = new Dictionary<ChannelSetup,ChannelProposal>();
		/// <summary>
		/// Per-track hardware settings keyed by the TrackSetup that names them; this object creates
		/// them and disposes them in Dispose.
		/// </summary>
		Dictionary<TrackSetup, HardwareSetting> beforeTrackSettings = new Dictionary<TrackSetup, HardwareSetting>();
		Dictionary<TrackSetup, HardwareSetting> afterTrackSettings = new Dictionary<TrackSetup, HardwareSetting>();

		AcquisitionModeSetup acquisitionModeSetup = new AcquisitionModeSetup();

		/// <summary>
		/// Creates a new object.
		/// </summary>
		/// <param name="experimentProposals">The list of experiment proposals</param>
		/// <param name="contrastObjects">The the contrast objects used for this smart experument setup.</param>
		/// <param name="generalProposal">The general proposal to use.</param>
		public SmartProposal(List<ExperimentProposal> experimentProposals, ContrastObjectCollection contrastObjects,
			GeneralProposal generalProposal)
		{
			this.experimentProposals = experimentProposals;
			this.contrastObjects = contrastObjects;
			this.generalProposal = generalProposal;

			// Must run before everything below: it fills the parameter groups, the ratings and the
			// trackProposals map that the track loop reads.
			MergeExperimentProposals();

			// Create device settings based on the collected parameters
			// Shorten names to prevent having very long names in the corresponding combo boxes
			beforeExperimentSetting = new HardwareSetting(beforeExperimentParameters);
			afterExperimentSetting = new HardwareSetting(afterExperimentParameters);
			// The shortened settings replace the references, so only they are named and later
			// disposed.
			beforeExperimentSetting = beforeExperimentSetting.GetAsShortenedHardwareSetting();
			afterExperimentSetting = afterExperimentSetting.GetAsShortenedHardwareSetting();

			// Localized strings
			string locBeforeExperimentPrefix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Prefix_BeforeExperiment", "Before Exp");
			// Each lookup gives a group, a key and the fallback text; the results become the
			// prefixes and suffixes of the setting names.
			string locAfterExperimentPrefix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Prefix_AfterExperiment", "After Exp");
			string locBeforeExperimentSuffix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Suffix_BeforeExperiment", "Smart");
			string locAfterExperimentSuffix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Suffix_AfterExperiment", "Smart");
			string locBeforeTrackPrefix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Prefix_BeforeTrack", "Before");
			string locAfterTrackPrefix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Prefix_AfterTrack", "After");
			string locBeforeTrackSuffix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Suffix_BeforeTrack", "Smart");
			string locAfterTrackSuffix = Localizer.Instance.GetGroupedString("SmartSetup",
				"HardwareSettings_Suffix_AfterTrack", "Smart");

			// Create hardware settings with unique names
			// Example: Before Exp [DAPI_FITC_TRITC1] Smart
			string ctxShortName = ContrastObjectCollection.CombineShortNames(contrastObjects.Items);
			string beforeExperimentName = string.Format("{0} [{1}] {2}", locBeforeExperimentPrefix, ctxShortName, locBeforeExperimentSuffix);
			string afterExperimentName = string.Format("{0} [{1}] {2}", locAfterExperimentPrefix, ctxShortName, locAfterExperimentSuffix);
			
			// Build hardware settings for experiment parameters
			beforeExperimentSetting.Name = beforeExperimentName;
			afterExperimentSetting.Name = afterExperimentName;

			// Build track and channel setups
			trackSetups = new List<TrackSetup>();
			channelSetups = new List<ChannelSetup>();

			// Ensures that a track proposal reached through several contrast objects yields only
			// one TrackSetup. Example: a track targeting DAPI and TRITC is built when the loop
			// reaches DAPI and skipped when it reaches TRITC.
			List<TrackProposal> addedTrackProposals = new List<TrackProposal>();
			// Looping over contrast objects first means the tracks end up ordered by the first
			// contrast object each one serves.
			foreach (var ptChannelContrastObject in this.contrastObjects.Items)
			{
				foreach (var kvp in TrackProposals)
				{
					List<ChannelContrastObject> ctxObjects = kvp.Key;
					Dictionary<List<ChannelContrastObject>, TrackProposal> trackProposals = kvp.Value;

					// Is the contrast object list valid
					if (ctxObjects.Contains(ptChannelContrastObject))
					{
						// A track proposal qualifies only if both its experiment's list and its
						// own target list contain the current contrast object.
						foreach (var kvp2 in trackProposals)
						{
							List<ChannelContrastObject> tempObjects = kvp2.Key;
							TrackProposal trackProposal = kvp2.Value;

							// Is the contrast object list valid
							if (tempObjects.Contains(ptChannelContrastObject))
							{
								if (addedTrackProposals.Contains(trackProposal) == false)
								{
									addedTrackProposals.Add(trackProposal);

									// Activate those parameter collections that are used within the track.
									// Setting the devices will fail if they are deactivated.
									foreach (var parameters in trackProposal.BeforeParameters)
										parameters.IsActivated = true;
									foreach (var parameters in trackProposal.AfterParameters)
										parameters.IsActivated = true;
									foreach (var parameters in trackProposal.ContextBeforeParameters)
										parameters.IsActivated = true;
									foreach (var parameters in trackProposal.ContextAfterParameters)
										parameters.IsActivated = true;

									// Create corresponding hardware settings for this track
									HardwareSetting beforeTrackSetting = new HardwareSetting();
									// Each track setting merges the track's own parameters and
									// then its context parameters into a fresh setting, which is
									// then replaced by its shortened form.
									beforeTrackSetting.ParameterCollections.Merge(trackProposal.BeforeParameters);
									beforeTrackSetting.ParameterCollections.Merge(trackProposal.ContextBeforeParameters);
									beforeTrackSetting = beforeTrackSetting.GetAsShortenedHardwareSetting();

									HardwareSetting afterTrackSetting = new HardwareSetting();
									afterTrackSetting.ParameterCollections.Merge(trackProposal.AfterParameters);
									afterTrackSetting.ParameterCollections.Merge(trackProposal.ContextAfterParameters);
									afterTrackSetting = afterTrackSetting.GetAsShortenedHardwareSetting();

									// Build hardware settings for track parameters
									// Example: Before [DAPI_TRITC1] Smart
									string trackName = ContrastObjectCollection.CombineShortNames(tempObjects);
									// The before and after names differ only in prefix and suffix
									// and share the track's combined short name.
									string beforeTrackName = string.Format("{0} [{1}] {2}", locBeforeTrackPrefix, trackName, locBeforeTrackSuffix);
									string afterTrackName = string.Format("{0} [{1}] {2}", locAfterTrackPrefix, trackName, locAfterTrackSuffix);
									beforeTrackSetting.Name = beforeTrackName;
									afterTrackSetting.Name = afterTrackName;

									// Setup track
									TrackSetup trackSetup = new TrackSetup();
									// The TrackSetup refers to its hardware settings only by name;
									// the setting objects themselves live in the two per-track
									// maps keyed by this setup.
									trackSetup.BeforeHardwareSettingName = beforeTrackName;
									trackSetup.AfterHardwareSettingName = afterTrackName;
									beforeTrackSettings[trackSetup] = beforeTrackSetting;
									afterTrackSettings[trackSetup] = afterTrackSetting;

									// Get direct component if specified within tags
									var directDeviceTags = from t in trackProposal.Tags
														   where t.StartsWith("Direct.")
														   select t;
									// A device is chosen only when exactly one tag starts with
									// "Direct."; the rest of the tag becomes the component id, so
									// "Direct.X" selects component "X". With no such tag or with
									// several, SelectedDirectDevice is not set here.
									if (directDeviceTags.Count() == 1)
									{
										var directDeviceTag = directDeviceTags.First();
										var directDeviceName = directDeviceTag.Substring("Direct.".Length);
										var directDeviceId = new ComponentId(directDeviceName);
										trackSetup.SelectedDirectDevice = directDeviceId;
									}

									// Enable z-stack by default
									trackSetup.SelectedZStackMode = Micro.Acquisition.ZStackMode.Yes;

									// Create channels
									foreach (var channelProposal in trackProposal.ChannelProposals)
									{
										// The crosstalk rating is looked up with the
										// contrast-object list that matches the track's
										// illumination type; its TargetContrast supplies the
										// channel's name, contrast object and pseudo color.
										CrosstalkRating crosstalkRating = null;
										switch (trackProposal.IlluminationType)
										{
											case IlluminationType.Transmitted:
												crosstalkRating = channelProposal.SampledCrosstalkRatings[contrastObjects.TransmittedLightItems];
												break;
											case IlluminationType.Reflected:
												crosstalkRating = channelProposal.SampledCrosstalkRatings[contrastObjects.ReflectedLightItems];
												break;
											case IlluminationType.Fluorescence:
												crosstalkRating = channelProposal.SampledCrosstalkRatings[contrastObjects.FluorescenceItems];
												break;
											default:
												break;
										}

										var ctxObject = crosstalkRating.TargetContrast;
										var channelSetup = new ChannelSetup();
										channelSetup.Name = ctxObject.Name;
										channelSetup.SelectedChannelContrastObject = ctxObject;
										channelSetup.PseudoColor = ctxObject.Color;
										channelSetup.IsActivated = true;
										trackSetup.Channels.Add(channelSetup);

										// Each channel goes into its track, the flat channel list
										// and both channel maps.
										channelSetups.Add(channelSetup);
										channelProposalSetups[channelProposal] = channelSetup;
										channelSetupProposals[channelSetup] = channelProposal;
									}

									// The track is stored only after all its channels have been
									// added, together with its entries in both track maps.
									trackSetups.Add(trackSetup);
									trackProposalSetups[trackProposal] = trackSetup;
									trackSetupProposals[trackSetup] = trackProposal;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the smart proposal type
		/// </summary>
		public SmartProposalType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Gets the experiment proposals used for this smart proposal.
		/// </summary>
		public List<ExperimentProposal> ExperimentProposals
		{
			get { return experimentProposals; }
		}

		/// <summary>
		/// Gets the contrast objects used for this smart proposal.
		/// </summary>
		public ContrastObjectCollection ContrastObjects
		{
			get { return contrastObjects; }
		}

		/// <summary>
		/// Gets the track proposals used for this smart proposal.
		/// </summary>
		public Dictionary<List<ChannelContrastObject>, Dictionary<List<ChannelContrastObject>, TrackProposal>> TrackProposals
		{
			get { return trackProposals; }
		}

		/// <summary>
		/// Gets the signal rating of this proposal
		/// </summary>
		public double SignalRating
		{
			get { return signalRating; }
		}

		/// <summary>
		/// Gets the speed rating of this proposal
		/// </summary>
		public double SpeedRating
		{
			get { return speedRating; }
		}

		/// <summary>
		/// Gets the parameters collected in the pre-experiment phase.
		/// </summary>
		public HardwareSetting BeforeExperimentSetting
		{
			get { return beforeExperimentSetting; }
		}

		/// <summary>
		/// Gets the parameters collected in the post-experiment phase.
		/// </summary>
		public HardwareSetting AfterExperimentSetting
		{
			get { return afterExperimentSetting; }
		}

		/// <summary>
		/// Gets the track setups used for this proposal.
		/// </summary>
		public List<TrackSetup> TrackSetups
		{
			get { return trackSetups; }
		}

		/// <summary>
		/// Gets the channel setups used for this proposal.
		/// </summary>
		public List<ChannelSetup> ChannelSetups
		{
			get { return channelSetups; }
		}

		/// <summary>
		/// Gets the track setups used for this proposal.
		/// </summary>
		public Dictionary<TrackProposal, TrackSetup> TrackProposalSetups
		{
			get { return trackProposalSetups; }
		}

		/// <summary>
		/// Gets the channel setups used for this proposal.
		/// </summary>
		public Dictionary<ChannelProposal, ChannelSetup> ChannelProposalSetups
		{
			get { return channelProposalSetups; }
		}

		/// <summary>
		/// Gets the track setups used for this proposal.
		/// </summary>
		public Dictionary<TrackSetup, TrackProposal> TrackSetupProposals
		{
			get { return trackSetupProposals; }
		}

		/// <summary>
		/// Gets the channel setups used for this proposal.
		/// </summary>
		public Dictionary<ChannelSetup, ChannelProposal> ChannelSetupProposals
		{
			get { return channelSetupProposals; }
		}

		/// <summary>
		/// Gets the image acquisition hardware settings used before a track will be recorded.
		/// </summary>
		public Dictionary<TrackSetup, HardwareSetting> BeforeTrackSettings
		{
			get { return beforeTrackSettings; }
		}

		/// <summary>
		/// Gets the image acquisition hardware settings used after a track has been recorded.
		/// </summary>
		public Dictionary<TrackSetup, HardwareSetting> AfterTrackSettings
		{
			get { return afterTrackSettings; }
		}

		/// <summary>
		/// Gets the acquisition mode setup for this proposal.
		/// </summary>
		public AcquisitionModeSetup AcquisitionModeSetup
		{
			get { return acquisitionModeSetup; }
		}

		/// <summary>
		/// Dispose pattern
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose pattern
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Only the disposing path releases anything: both experiment settings and every
			// per-track setting created by the constructor.
			if (disposing)
			{
				// These are not added to a document. We have to dispose them ourselfs.
				beforeExperimentSetting.Dispose();
				afterExperimentSetting.Dispose();
				foreach (HardwareSetting hws in beforeTrackSettings.Values)
					hws.Dispose();
				foreach (HardwareSetting hws in afterTrackSettings.Values)
					hws.Dispose();
			}
		}

		/// <summary>
		/// General parameters are merged before any experiment proposal's, then each proposal's
		/// before and after parameters in list order.
		/// </summary>
		void MergeExperimentProposals()
		{
			beforeExperimentParameters.Merge(generalProposal.BeforeParameters);
			afterExperimentParameters.Merge(generalProposal.AfterParameters);

			foreach (var experimentProposal in experimentProposals)
			{
				// Get contrast objects
				List<ChannelContrastObject> ctxObjects = experimentProposal.ContrastObjects;

				// Create entry for track proposals
				trackProposals[ctxObjects] = new Dictionary<List<ChannelContrastObject>, TrackProposal>(ContrastObjectListComparer.Instance);

				// Get track proposals
				foreach (var trackProposal in experimentProposal.TrackProposals)
				{
					// The rating sampled for the experiment's contrast objects names the subset
					// this track targets, and that subset becomes the inner key; a second track
					// with an equal target list replaces the first.
					MultichannelRating rating = trackProposal.SampledMultichannelRatings[ctxObjects];
					List<ChannelContrastObject> trackCtxObjects = rating.TargetContrasts;

					trackProposals[ctxObjects][trackCtxObjects] = trackProposal;
				}

				// Add ratings
				signalRating += experimentProposal.SignalRating;
				speedRating += experimentProposal.SpeedRating;

				// Merge experiment parameters
				beforeExperimentParameters.Merge(experimentProposal.BeforeParameters);
				afterExperimentParameters.Merge(experimentProposal.AfterParameters);
			}

			// Calculate averages
			signalRating /= experimentProposals.Count;
			// Both sums are divided by the number of experiment proposals; for example, signal
			// ratings of 0.8 and 0.6 average to 0.7.
			speedRating /= experimentProposals.Count;

			// Activate all collections
			foreach (var parameters in beforeExperimentParameters)
				parameters.IsActivated = true;
			// All merged collections are activated, matching what the constructor does for each
			// track's collections.
			foreach (var parameters in afterExperimentParameters)
				parameters.IsActivated = true;
		}
	}
}
