/*
 * Works out, for each acquisition block of an experiment, the tile dimension covered by the
 * cameras that its activated tracks and channels actually use, and whether any of those cameras is
 * out of the light path or broken. UpdateSampleHolderTileDimension walks the blocks and calls
 * CalculateTilesCameraInfos. That method collects each used camera's scaled image rectangle and
 * maximum size and hands the list to TilesHelper to compute the dimension.
 * IsCameraUsedWithinTracks decides which cameras count, and HasActivatedChannels only asks whether
 * any activated channel exists at all.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition
{
    public static class LmTilesHelper
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LmTilesHelper));

        /// <summary>
        /// This method checks every block on validity of pictures taken with multiple tracks.
        /// These amounts are then set in the sample holder tile dimensions.
        /// </summary>
        /// <param name="experiment"></param>
        /// <returns></returns>
        public static bool UpdateSampleHolderTileDimension(HardwareExperiment experiment)
        {
            // The cast yields null when the current block is not an acquisition block; then no
            // block can match, and the method returns false.
            var currentBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;

            var currentBlockChanged = false;

            // Every acquisition block is recalculated, not only the current one; other block types
            // are skipped.
            foreach (var experimentBlock in experiment.ExperimentBlocks)
            {
                var block = experimentBlock as AcquisitionBlock;
                if (block == null)
                    continue;

                var ret = CalculateTilesCameraInfos(block);
                var calculatedTileDimension = ret.Item1;
                var cameraProblem = ret.Item2;

                // A camera problem in another block still updates that block's tile dimension but
                // does not affect the return value.
                if (cameraProblem && block == currentBlock)
                    currentBlockChanged = true;

                // find regions setup
                var regionsSetup = block.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                // and set the tile dimensions
                if (regionsSetup != null)
                {
                    // The guard keeps the arguments, including the old TileDimension read through
                    // SampleHolder, from being evaluated when debug logging is off.
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat(
                            "UpdateSampleHolderTileDimension(): Block {0}. Calculated tile dimension = {1}, old value = {2}", block.BlockId,
                            calculatedTileDimension,
                            regionsSetup.SampleHolder.TileDimension);
                    }

                    // This is written even when a camera problem was found, since the problem only
                    // sets the returned flag.
                    regionsSetup.SampleHolder.TileDimension = calculatedTileDimension;
                }
            }

            return currentBlockChanged;
        }

        /// <summary>
        /// This method calculates for a given acquisitionBlock
        /// and the selected Cameras its coverage
        /// </summary>
        /// <param name="acquisitionBlock"></param>
        /// <returns></returns>
        public static Tuple<TileDimension, bool> CalculateTilesCameraInfos(AcquisitionBlock acquisitionBlock)
        {
            // Returns the tile dimension in Item1 and the camera problem flag in Item2. Example:
            // camera A is used and in the light path, and camera B is used by no activated
            // channel. Only A's rectangle and size enter the list, and Item2 is false. If A were
            // out of the light path, Item2 would be true and A would still be counted.
            Log.Debug("CalculateTilesCameraInfos()");

            var imageSizes = new List<Pair<Rect, Size>>();
            var cameraProblem = false;

            // find acquisition mode setup
            var acqSetup = acquisitionBlock.GetHelperSetup(typeof (AcquisitionModeSetup)) as AcquisitionModeSetup;
            // Without an acquisition mode setup the list stays empty and is still passed on to the
            // tile calculation.
            if (acqSetup != null)
            {
                // search both Detectors ParameterCollection
                foreach (var parameterCollection in acqSetup.DetectorsParameterGroup)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat(
                            "CalculateTilesCameraInfos(): Checking ParameterCollection: Name = '{0}', Id = {1} in DetectorsParameterGroup", parameterCollection.Name, parameterCollection.Id);
                    }

                    // find the camera in the parameter collection
                    var camera = DeviceManager.Instance.FindDevice(parameterCollection.Id) as Camera;
                    // Detector entries whose Id resolves to a non-camera device, or to nothing,
                    // are ignored.
                    if (camera != null) // is it really a camera?
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat(
                                "CalculateTilesCameraInfos(): Found camera: Name = '{0}', ComponentId = {1}, TotalMagnification = {2}", camera.Name, camera.ComponentId, camera.TotalMagnification);
                        }

                        // and save the area covered by the camera
                        // if it is used within the tracks of the experiment
                        if (IsCameraUsedWithinTracks(camera.ComponentId, acquisitionBlock))
                        {
                            // The flag is shared by all cameras of the block: once any camera sets
                            // it, it stays true.
                            if (!camera.IsInLightpath)
                            {
                                cameraProblem = true;
                                Log.DebugFormat("CalculateTilesCameraInfos(): The camera is not mounted in the lightpath.");
                            }

                            // This check is skipped once the flag is already set, so only the
                            // first problem found is logged.
                            if (!cameraProblem && camera.Configuration.IsBroken)
                            {
                                cameraProblem = true;
                                Log.DebugFormat("CalculateTilesCameraInfos(): The camera is identified as broken.");
                            }

                            imageSizes.Add(new Pair<Rect, Size>(camera.ScaledImageRectangle,
                                                                camera.ScaledMaxImageSize));
                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("CalculateTilesCameraInfos(): Added camera with ScaledImageRectangle = {0}, ScaledMaxImageSize = {1}", camera.ScaledImageRectangle, camera.ScaledMaxImageSize);
                            }
                        }
                    }
                }
            }

            var tileDimension = TilesHelper.CalculateMaximumTileDimensionFromRectSizeFrames(imageSizes);
            return new Tuple<TileDimension, bool>(tileDimension, cameraProblem);
        }

        /// <summary>
        /// This method searches for a camera for its occurence in the track hardware collections.
        /// </summary>
        /// <param name="cameraComponentId">ComponentId of the camera</param>
        /// <param name="acquisitionBlock">Block of the experiment</param>
        /// <returns></returns>
        public static bool IsCameraUsedWithinTracks(ComponentId cameraComponentId, AcquisitionBlock acquisitionBlock)
        {
            // find setup of the multi tracks
            var setup = acquisitionBlock.GetDimensionSetup(typeof (MultiTrackSetup)) as MultiTrackSetup;
            // A block without a MultiTrackSetup uses no camera.
            if (setup != null)
            {
                // go through the tracks
                foreach (var track in setup.Tracks)
                {
                    if (track.IsActivated) // only enabled tracks
                    {
                        // Search in the track hardware parameter collections
                        foreach (var channel in track.Channels)
                        {
                            if (channel.IsActivated) // only channels which are enabled
                            {
                                var frameSetup = channel.DataGrabberSetup as CameraFrameSetup;
                                // Both the track and the channel must be activated, and the
                                // channel's grabber setup must be a CameraFrameSetup whose
                                // selected imaging device equals the component id. The first match
                                // ends the search.
                                if (frameSetup != null && cameraComponentId == frameSetup.SelectedImagingDevice)
                                    return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true at the first activated channel inside an activated track, whatever device
        /// it uses. Returns false when there is no MultiTrackSetup or nothing is activated.
        /// </summary>
        public static bool HasActivatedChannels(AcquisitionBlock acquisitionBlock)
        {
            // find setup of the multi tracks
            var setup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (setup != null)
            {
                // go through the tracks
                foreach (var track in setup.Tracks)
                {
                    if (track.IsActivated) // only enabled tracks (just necessary for LM)
                    {
                        // Search in the track hardware parameter collections
                        foreach (var channel in track.Channels)
                        {
                            if (channel.IsActivated) // only channels which are enabled
                                return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
