/*
 * Drives one pass over the multi-track setup. For each activated track with an activated channel
 * it runs focus steps, the before-track and after-track hardware actions and the track interaction
 * markers, and it runs the pixel source plug-in built for that track through PerformChild.
 * InitializeCore counts activated tracks and channels into the experiment state and builds one
 * pixel source per activated track, in track order. UpdateCore rebuilds that list when the
 * activated channels change, and otherwise hands each source its updated track. Inside a z-stack
 * loop, a track not set to stack every slice is acquired at one chosen slice only. Every step is
 * gathered into a serial protocol list, bracketed by multi-track and per-track markers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing;
using System.Linq;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	/// <summary>
	/// IsActivated always returns true, so this loop always takes part, and AllowLoopPausing
	/// returns false, so it never pauses.
	/// </summary>
	[LoopEntity("MultiTrackSetup")]
	public class MultiTrackLoopEntity : LoopEntity
	{
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MultiTrackLoopEntity));
        private LiMiExperimentController controller = null;

        /// <summary>
        /// One pixel source per activated track, in the order of the activated tracks. Perform and
        /// UpdateCore index it by that position.
        /// </summary>
        private List<PixelSourceEntity> pixelSourceEntity = new List<PixelSourceEntity>();
		/// <summary>
		/// ChannelsCurrent as it stood when InitializeCore ran. Perform resets the counter to this
		/// value on every pass, so the pixel sources number channels from the same base each time.
		/// </summary>
		private int channelIndexOffset = 0;
        /// <summary>
        /// The nearest ZStackLoopEntity parent, or null when this loop is not inside a z-stack.
        /// </summary>
        private ZStackLoopEntity zStackLoop = null;
        /// <summary>
        /// For each activated track, the ChannelSetupIds of its activated channels in order.
        /// HasChannelIdChanged compares the current setup against it.
        /// </summary>
        private List<List<long>> trackChannelIds = new List<List<long>>();
        private FocusHelper focusHelper = null;
        private ScalingHelper scalingHelper = null;

		public MultiTrackLoopEntity()
		{
        }

        protected override bool IsActivated
        {
            get { return true; }
        }

        protected AcquisitionBlockData AcquisitionBlock
        {
            get { return ExperimentBlock as AcquisitionBlockData; }
        }

        public static double GetEstimatedTime()
        {
            return 0;
        }

        /// <summary>
        /// Throws when there is no acquisition block or no FocusHelper. Tracks are counted only
        /// when activated, and channels only when both the channel and its track are activated.
        /// With no multi-track data the counts stay 0 and no pixel source is built.
        /// </summary>
        protected override bool InitializeCore()
		{
            log.Debug("InitializeCore()");

            controller = Context.Controller as LiMiExperimentController;
            focusHelper = Context.Get<FocusHelper>();
            scalingHelper = Context.Get<ScalingHelper>();

            if (AcquisitionBlock == null)
            {
                throw new ArgumentNullException("No acquisition block available!");
            }
            if (focusHelper == null)
            {
                throw new ArgumentNullException("MultiTrackLoopEntity needs FocusHelper for correct operation!");
            }

#region State

            Context.ExperimentState.ChannelsCount = 0;
            Context.ExperimentState.TracksCount = 0;
            Context.ExperimentState.TracksCurrent = 0;

            MultiTrackData multiTrackData = AcquisitionBlock.MultiTrackData();
            if (multiTrackData != null)
            {
                foreach (TrackData track in multiTrackData.Tracks.Where(track => track.IsActivated))
                {
                    foreach (ChannelData channel in track.Channels.Where(channel => channel.IsActivated))
                    {
                        Context.ExperimentState.ChannelsCount++;
                    }
                    Context.ExperimentState.TracksCount++;
                }
            }
            channelIndexOffset = Context.ExperimentState.ChannelsCurrent;

#endregion

            // Can throw NotImplementedException for a track that has no usable pixel source
            // plug-in.
            InitializePixelSourceEntities(multiTrackData);

            zStackLoop = GetParentOfType<ZStackLoopEntity>();

            return true;
        }

        /// <summary>
        /// Releases only the pixel sources that are in the list at this moment.
        /// </summary>
        protected override bool UninitializeCore()
        {
            foreach (var acquisitionEntityBase in pixelSourceEntity)
            {
                acquisitionEntityBase.Uninitialize();
            }

            return true;
        }

        /// <summary>
        /// A structure change rebuilds the pixel sources and the data-grabber scaling information
        /// and then returns, so the new sources are not also given Update. Otherwise each source
        /// keeps its position and receives the track object at the same activated-track position.
        /// </summary>
        protected override void UpdateCore(ExperimentBlockBase oldBlock, ExperimentBlockBase newBlock)
        {
            if (AcquisitionBlock == null)
            {
                log.ErrorFormat("UpdateCore(): acquisition block is NULL!");
                return;
            }

            MultiTrackData multiTrackData = AcquisitionBlock.MultiTrackData();
            if (multiTrackData == null)
            {
                log.ErrorFormat("UpdateCore(): multi track data is NULL!");
                return;
            }

            bool structureChange = HasChannelIdChanged(multiTrackData);
            if (structureChange)
            {
                UninitializeCore();
                InitializePixelSourceEntities(multiTrackData);


                // clear all current data grabber scaling informations and build the new ones
                scalingHelper.AllDataGrabberScalingInformations.Clear();
                scalingHelper.InitializeDataGrabberScalingInformations();

                return;
            }

            int trackIndex = 0;
            foreach (TrackData track in multiTrackData.Tracks.Where(track => track.IsActivated))
            {
                pixelSourceEntity[trackIndex].Track = track;
                pixelSourceEntity[trackIndex].Update(oldBlock, newBlock);
                trackIndex++;
            }
        }

        /// <summary>
        /// The base preparation runs first, then each pixel source adds its part to the graph in
        /// track order.
        /// </summary>
        protected override void PrepareProcessingGraphCore(IProcessingGraph graph)
        {
            base.PrepareProcessingGraphCore(graph);
 
            foreach (AcquisitionEntity entity in pixelSourceEntity)
            {
                entity.PrepareProcessingGraph(graph);
            }
        }

        /// <summary>
        /// Returns false for an empty channel list.
        /// </summary>
        internal static bool IsAnyChannelActivated(TrackData track)
        {
            foreach (ChannelData channel in track.Channels)
            {
                if (channel.IsActivated)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns failure only when a pixel source reports failure. That stops the remaining
        /// tracks, after the failing track's after-track action and EndTrack marker have been
        /// recorded. Without multi-track data the child is performed directly, and success is
        /// returned whatever the child reports.
        /// </summary>
        public override AcquisitionEntityResult Perform()
        {
            bool stateChange = false;
            bool approachForceChange = false;

			HighLevelProtocolList highLevelProtocolList = new HighLevelProtocolSerial(Context);

            bool isProtocolMode = AcquisitionBlock.IsProtocolMode();

            bool result = true;
            int trackIndex = 0;

            if (AcquisitionBlock.MultiTrackData() == null)
            {
                AcquisitionEntityResult childResult = PerformChild();
                highLevelProtocolList.Entries.Add(childResult.Result as HighLevelProtocolList);
                return new AcquisitionEntityResult(childResult.Success, highLevelProtocolList);
            }

            focusHelper.ExecuteRequestForMultiTrackLoopBeforeIteration(highLevelProtocolList, Context.Experiment.ExecutionMode);

            // TracksCurrent counts the activated tracks seen so far, including tracks later
            // skipped for having no activated channel or by the z-slice rule. This keeps
            // TracksCurrent - 1 equal to the track's index in pixelSourceEntity.
            Context.ExperimentState.ChannelsCurrent = channelIndexOffset;
            Context.ExperimentState.TracksCurrent = 0;

            highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.BeginMultiTrack));

            for (trackIndex = 0; trackIndex < AcquisitionBlock.MultiTrackData().Tracks.Count; trackIndex++)
            {
                if (AcquisitionBlock.MultiTrackData().Tracks[trackIndex].IsActivated)
                {
                    Context.ExperimentState.TracksCurrent++;

                    if (IsAnyChannelActivated(AcquisitionBlock.MultiTrackData().Tracks[trackIndex]))
                    {
                        // A state change reported by IsStateChanged ends the loop before this
                        // track is touched, so later tracks are not run either.
                        if (IsStateChanged(Context.ExperimentState, out stateChange, out approachForceChange) || trackIndex >= AcquisitionBlock.MultiTrackData().Tracks.Count)
                        {
                            break;
                        }

                        TrackData track = AcquisitionBlock.MultiTrackData().Tracks[trackIndex];

                        // if track zstackmode is anything else than YES skip zstackslices
                        if (track.SelectedZStackMode != ZStackMode.Yes)
                        {
                            if (zStackLoop != null)
                            {
                                int zStackSliceIndex = 0;
                                if (track.UseZStackCenter)
                                {
                                    // The centre slice counted from 1, taken from the block's
                                    // z-stack data: 10 slices give 5 and 11 slices give 6.
                                    zStackSliceIndex = AcquisitionBlock.ZStackData().SliceCount % 2 == 0 ? (AcquisitionBlock.ZStackData().SliceCount / 2) : (AcquisitionBlock.ZStackData().SliceCount + 1) / 2;
                                }
                                else
                                {
                                    // The track's chosen slice is clamped into 1 through
                                    // ZStackCount. A choice of 0 becomes 1, 25 with 20 slices
                                    // becomes 20, and a count of 0 still gives 1.
                                    zStackSliceIndex = Math.Max(1, Math.Min(track.ZStackSliceIndex, Context.ExperimentState.ZStackCount));
                                }

                                // On every other slice the whole track is skipped, with no
                                // markers, actions or acquisition.
                                if (zStackSliceIndex != Context.ExperimentState.ZStackCurrent)
                                {
                                    if (log.IsDebugEnabled)
                                    {
                                        log.DebugFormat("Perform(): ZStackMode != Yes and zStackSliceIndex {0} != ZStackCurrent {1} ... skip this slice", zStackSliceIndex, Context.ExperimentState.ZStackCurrent);
                                    }
                                    continue;
                                }
                            }
                        }

                        if (isProtocolMode)
                        {
                            // to go on after erom etc.
                            highLevelProtocolList.Add(ActionManager.Instance.PerformExperimentAction(null,true).Second);
                        }

                        highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.BeginTrack));

                        // Decides where track adaption runs. When the check is false it runs
                        // before the before-track action, and when true it runs after the focus
                        // request. Exactly one of the two calls runs.
                        bool checkExecuteRequest = focusHelper.CheckExecuteRequestForMultiTrackLoop(track);
                        if (!checkExecuteRequest)
                        {
                            focusHelper.ExecuteTrackAdaptionForMultiTrackLoop(highLevelProtocolList, Experiment.ExecutionMode, track);
                        }

                        highLevelProtocolList.Add(ActionManager.Instance.PerformBeforeTrackExperimentAction(track.BeforeSetting, isProtocolMode, Experiment.ExecutionMode).Second);

                        focusHelper.ExecuteRequestForMultiTrackLoop(highLevelProtocolList, Experiment.ExecutionMode, trackIndex, track);

                        if (checkExecuteRequest)
                        {
                            focusHelper.ExecuteTrackAdaptionForMultiTrackLoop(highLevelProtocolList, Experiment.ExecutionMode, track);
                        }

                        // Track markers follow the same rule as the channel markers in the pixel
                        // source. They are used only when both component and interaction behavior
                        // are set, recorded in protocol mode and executed at once otherwise.
                        List<Tuple<IHardwareComponent, string>> markers = controller.GetTrackMarkers(track);
                        if (markers != null)
                        {
                            foreach (Tuple<IHardwareComponent, string> marker in markers)
                            {
                                if (marker.Item1 != null && marker.Item1.InteractionBehavior != null)
                                {
                                    if (isProtocolMode)
                                    {
                                        highLevelProtocolList.Entries.Add(new HighLevelProtocolInteractionMarker(Context, marker.Item1, marker.Item2));
                                    }
                                    else
                                    {
                                        marker.Item1.InteractionBehavior.PerformInteractionMarker(marker.Item2);
                                    }
                                }
                            }
                        }

                        // Picks this track's source by its activated-track position before
                        // PerformChild runs.
                        ActivePixelSourceEntity = pixelSourceEntity[Context.ExperimentState.TracksCurrent - 1];

                        AcquisitionEntityResult acquisitionEntityResult = PerformChild();
                        // The child's result is cast to a protocol list, and a result of any other
                        // type adds null.
                        highLevelProtocolList.Entries.Add(acquisitionEntityResult.Result as HighLevelProtocolList);   

                        // aftermath
                        highLevelProtocolList.Add(ActionManager.Instance.PerformAfterTrackExperimentAction(track.AfterSetting, isProtocolMode, Experiment.ExecutionMode).Second);

                        if (isProtocolMode)
                        {
                            // to wind the eforms etc. back to normal state
                            highLevelProtocolList.Add(ActionManager.Instance.PerformExperimentAction(null,true).Second);
                        }

                        // EndTrack is recorded before the failure check, so a failed track is
                        // still closed in the list.
                        highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.EndTrack));

                      
                        if (!acquisitionEntityResult.Success)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            // Also runs after a break out of the loop, before EndMultiTrack is added.
            focusHelper.ExecuteRequestForMultiTrackLoopAfterIteration(highLevelProtocolList);

            highLevelProtocolList.Entries.Add(new HighLevelProtocolMarker(Context, HighLevelProtocolMarker.MarkerType.EndMultiTrack));

            return new AcquisitionEntityResult(result, highLevelProtocolList);
        }

        protected override bool AllowLoopPausing()
        {
            return false;
        }

        /// <summary>
        /// Rebuilds the pixel sources and trackChannelIds together, so both stay indexed by
        /// activated-track position. For each activated track, only the DataGrabberSetup type of
        /// its first activated channel picks the candidate plug-ins, by matching the type's full
        /// name to the plug-in key. The first candidate whose CanPerform accepts the track is
        /// chosen, and if none does, the first candidate is used anyway. The chosen source is given
        /// the track, the context and this loop as its parent, then initialized before it is added.
        /// A track with no activated channel or no matching plug-in raises NotImplementedException.
        /// </summary>
        private void InitializePixelSourceEntities(MultiTrackData multiTrackData)
        {
            pixelSourceEntity.Clear();
            trackChannelIds.Clear();

            TypesCollection plugins = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(PixelSourceEntity));

            if (multiTrackData != null)
            {
                foreach (TrackData track in multiTrackData.Tracks.Where(track => track.IsActivated))
                {
                    trackChannelIds.Add(new List<long>());

                    var foundDataGrabberSetups = new List<Type>();
                    PixelSourceEntity foundentity = null;

                    foreach (ChannelData channel in track.Channels.Where(channel => channel.IsActivated))
                    {
                        foundDataGrabberSetups.Add(channel.DataGrabberSetup.GetType());
                        trackChannelIds.Last().Add(channel.ChannelSetupId);
                    }

                    if (foundDataGrabberSetups.Count > 0)
                    {
                        var foundTypeInformationList = new List<TypeInformation>();
                        foreach (KeyValuePair<string, TypeInformation> item in plugins)
                        {
                            Attribute attribute = item.Value.Attribute;
                            if (attribute is PlugInAttribute && (attribute as PlugInAttribute).Key == foundDataGrabberSetups.First().FullName)
                            {
                                foundTypeInformationList.Add(item.Value);
                            }
                        }

                        if (foundTypeInformationList.Any())
                        {
                            Type trackType = track.SelectedDetectionMode.GetType();

                            foreach (TypeInformation typeInformation in foundTypeInformationList)
                            {
                                PixelSourceEntity entity = typeInformation.CreateInstance() as PixelSourceEntity;
                                if (entity != null && entity.CanPerform(track))
                                {
                                    foundentity = entity;
                                    break;
                                }
                            }

                            if (foundentity == null)
                            {
                                TypeInformation ti = foundTypeInformationList.FirstOrDefault();
                                if (ti != null)
                                {
                                    foundentity = ti.CreateInstance() as PixelSourceEntity;
                                }
                            }
                        }
                    }

                    if (foundentity != null)
                    {
                        foundentity.Track = track;
                        foundentity.Context = Context;
                        foundentity.Parent = this;
                        foundentity.Initialize();
                        pixelSourceEntity.Add(foundentity);
                    }
                    else
                    {
                        throw new NotImplementedException("Unknown DataGrabberSetup");
                    }
                }
            }
        }

        /// <summary>
        /// True when the number of activated tracks differs, when any activated track has a
        /// different number of activated channels, or when any ChannelSetupId at the same position
        /// differs. With [[1, 2], [3]] recorded, activating channel 4 in the second track gives a
        /// count difference, and swapping 1 and 2 gives an id difference.
        /// </summary>
        private bool HasChannelIdChanged(MultiTrackData multiTrackData)
        {
            if (trackChannelIds.Count != multiTrackData.Tracks.Count(track => track.IsActivated))
            {
                return true;
            }

            int trackIndex = 0;
            foreach (TrackData track in multiTrackData.Tracks.Where(track => track.IsActivated))
            {
                if (trackChannelIds[trackIndex].Count != track.Channels.Count(channel => channel.IsActivated))
                {
                    return true;
                }

                int channelIndex = 0;
                foreach (ChannelData channel in track.Channels.Where(channel => channel.IsActivated))
                {
                    if (trackChannelIds[trackIndex][channelIndex] != channel.ChannelSetupId)
                    {
                        return true;
                    }

                    channelIndex++;
                }

                trackIndex++;
            }
            return false;
        }
    }
}
