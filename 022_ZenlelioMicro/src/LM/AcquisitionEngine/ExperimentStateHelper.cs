/*
 * Precomputes, for each time series and camera, the ordered list of acquisition states together
 * with the stage XY and focus Z that apply at each acquire step, then hands them out one per call.
 * Setup reads the live stage and focus values as starting points and records the context's
 * counters as offsets. It then walks the "Main" protocol depth-first, tracking positions as the
 * walk goes. NextExperimentState returns a clone of each camera's next state and repeats the list
 * once per cycle. After a time series' Cycles it moves on to the next series. Setup must run
 * first; a shared lock covers the series lookup and each camera's own lock covers its counters.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using System.Windows;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    internal class ExperimentStateHelper : ExperimentContextEntry
    {
        /// <summary>
        /// One entry per time-series protocol node, or one implicit single-cycle entry; each
        /// camera's state list is replayed once per cycle, Cycles times.
        /// </summary>
        private class TimeSeriesStateHelper
        {
            public TimeSeriesStateHelper()
            {
                Cycles = 0;
                CameraStates = new Dictionary<IHardwareComponent, CameraStatesHelper>();
            }

            public int Cycles { get; set; }
            public Dictionary<IHardwareComponent, CameraStatesHelper> CameraStates { get; set; }
        }

        /// <summary>
        /// The three lists run in parallel, so States[i], StagePositions[i] and FocusPositions[i]
        /// describe the same i-th image of one cycle for this camera; CurrentIndex is the next
        /// image to hand out and CurrentTimeIndex the zero-based cycle.
        /// </summary>
        private class CameraStatesHelper
        {
            public CameraStatesHelper()
            {
                CurrentTimeIndex = 0;
                States = new List<ExperimentStateData>();
                StagePositions = new List<Point>();
                FocusPositions = new List<double>();
                CurrentIndex = 0;
                Lock = new object();
            }

            public int CurrentTimeIndex { get; set; }
            public List<ExperimentStateData> States { get; set; }
            public List<Point> StagePositions { get; set; }
            public List<double> FocusPositions { get; set; }
            public int CurrentIndex { get; set; }
            public object Lock { get; private set; }
        }

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ExperimentStateHelper));

        /// <summary>
        /// Filled in protocol order by SearchAcquisition; timeSeriesIndex only ever moves forward
        /// through it and is shared by all cameras.
        /// </summary>
        private List<TimeSeriesStateHelper> timeSeriesList = new List<TimeSeriesStateHelper>();
        private int timeSeriesIndex;
        /// <summary>
        /// Running positions during the tree walk; each acquire step stores the values in effect
        /// when it is reached.
        /// </summary>
        private double currentX;
        private double currentY;
        private double currentZ;
        /// <summary>
        /// State of the last move; acquire steps that follow it take its tile and scene counters.
        /// </summary>
        private ExperimentStateData currentState;
        /// <summary>
        /// Base that focus ApplyParameters positions are added to; a MoveXYZ with a Z value
        /// replaces it.
        /// </summary>
        private double currentReferenceZ;
        private object locking = new object();

        /// <summary>
        /// Counters from the context at Setup time, so the totals reported by this run continue
        /// from earlier ones.
        /// </summary>
        private int timeIndexOffset;
        private int imagesAcquired;
        private int imagesAcquiredOffset;


        public ExperimentStateHelper(ExperimentContext context)
            : base(context)
        { }


        /// <summary>
        /// Returns false when there is no "Main" protocol, otherwise the result of the walk.
        /// </summary>
        public bool Setup(HighLevelProtocolDescription description)
        {
            log.Debug("Setup()");
            bool ok = false;
            // Clearing the list and index lets Setup start a fresh run; all camera counters live
            // in the new helpers built by the walk.
            timeSeriesList.Clear();
            timeSeriesIndex = 0;
            currentState = null;

            MtbAxis msax = HardwareManager.Instance.HardwareComponentById("MTBStageAxisX") as MtbAxis;
            MtbAxis msay = HardwareManager.Instance.HardwareComponentById("MTBStageAxisY") as MtbAxis;
            MtbFocus mfoc = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;
            // An axis or focus that is missing or of another type leaves the starting value at 0.
            currentX = (msax != null) ? msax.GetPosition() : 0;
            currentY = (msay != null) ? msay.GetPosition() : 0;
            currentReferenceZ = (mfoc != null) ? mfoc.ReferencePosition : 0;
            currentZ = (mfoc != null) ? mfoc.GetPosition() : 0;

            timeIndexOffset       = Context.ExperimentState.TotalTimeSeriesCurrent;
            imagesAcquired        = 0;
            imagesAcquiredOffset  = Context.ExperimentState.TotalImagesAcquired;

            if (description.Protocols.ContainsKey("Main"))
            {
                ok = SearchAcquisition(description.Protocols["Main"]);
            }
            
            return ok;
        }


        /// <summary>
        /// Returns null once every time series is used up, or when the camera has no acquire step
        /// in the current series. Example: Cycles 3 with two states gives indices 0,1 in cycle 1,
        /// 0,1 in cycle 2 and 0,1 in cycle 3; the seventh call moves to the next series.
        /// </summary>
        public Tuple<ExperimentStateData, Point, double> NextExperimentState(IHardwareComponent camera, int acquisitionCurrent)
        {
            ExperimentStateData experimentState = null;
            Point mechanicalStagePosition;
            double focusPosition;

            TimeSeriesStateHelper timeSeriesState = null;
            CameraStatesHelper cameraState = null;

            // This lock covers only picking the current series and camera helper; the cycle
            // advance further down runs under the camera's lock.
            lock (locking)
            {
                if (timeSeriesIndex >= timeSeriesList.Count)
                {
                    log.WarnFormat("NextExperimentState(): Time series index to big ({0}). Can't retrieve a valid experiment state!", timeSeriesIndex);
                    return null;
                }

                timeSeriesState = timeSeriesList[timeSeriesIndex];

                if (timeSeriesState.CameraStates.ContainsKey(camera))
                {
                    cameraState = timeSeriesState.CameraStates[camera];
                }
                else
                {
                    log.WarnFormat("NextExperimentState(): Unknown camera ({0}). Can't retrieve a valid experiment state!", camera);
                    return null;
                }
            }

            if (cameraState != null)
            {
                lock (cameraState.Lock)
                {
                    // The wrap is checked before reading, so it happens on the call after the last
                    // state rather than right after the increment.
                    if (cameraState.CurrentIndex >= cameraState.States.Count)
                    {
                        cameraState.CurrentIndex = 0;
                        cameraState.CurrentTimeIndex++;

                        // A Cycles of Int32.MaxValue, set for open-ended series, keeps the camera
                        // in this series.
                        if (cameraState.CurrentTimeIndex >= timeSeriesState.Cycles)
                        {
                            // The first camera to finish its cycles advances the shared index for
                            // every camera.
                            timeSeriesIndex++;

                            if (timeSeriesIndex >= timeSeriesList.Count)
                            {
                                log.WarnFormat("NextExperimentState(): Time series index to big ({0}). Can't retrieve a valid experiment state!", timeSeriesIndex);
                                return null;
                            }

                            timeSeriesState = timeSeriesList[timeSeriesIndex];

                            if (timeSeriesState.CameraStates.ContainsKey(camera))
                            {
                                cameraState = timeSeriesState.CameraStates[camera];

                                // The next series' helper starts from its first image and first
                                // cycle.
                                cameraState.CurrentIndex     = 0;
                                cameraState.CurrentTimeIndex = 0;
                            }
                            else
                            {
                                log.WarnFormat("NextExperimentState(): Unknown camera ({0}). Can't retrieve a valid experiment state!", camera);
                                return null;
                            }
                        }
                    }

                    // Cloning keeps the stored template, which is reused every cycle, free of the
                    // counters written below.
                    experimentState           = cameraState.States[cameraState.CurrentIndex].Clone() as ExperimentStateData;
                    mechanicalStagePosition   = cameraState.StagePositions[cameraState.CurrentIndex];
                    focusPosition             = cameraState.FocusPositions[cameraState.CurrentIndex];

                    cameraState.CurrentIndex++;

                    // Example: offset 4 and CurrentTimeIndex 1 give TimeSeriesCurrent 2 and
                    // TotalTimeSeriesCurrent 6.
                    experimentState.TotalTimeSeriesCurrent = timeIndexOffset + cameraState.CurrentTimeIndex+1;
                    experimentState.TimeSeriesCurrent      = cameraState.CurrentTimeIndex+1;
                    experimentState.AcquisitionBlockCurrent= acquisitionCurrent;

                    // Counts every image handed out since Setup, across all cameras and series.
                    int imagesCount = System.Threading.Interlocked.Increment(ref imagesAcquired);
                    experimentState.ImagesAcquired = imagesCount;
                    experimentState.TotalImagesAcquired = imagesAcquiredOffset + imagesCount;
                }
            }
            else
            {
                return null;
            }

            return new Tuple<ExperimentStateData, Point, double>(
                experimentState, 
                mechanicalStagePosition,
                focusPosition);
        }


        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources here.
                    timeSeriesList = null;
                }

                Disposed = true;
            }
        }


        /// <summary>
        /// Walks depth-first in entry order, which matters because positions are running values
        /// carried from one step to the next. Leaves always return true; lists, time series and
        /// sub-protocols pass on their nested results. Entry types not matched here are ignored.
        /// </summary>
        private bool SearchAcquisition(HighLevelProtocolBase entry)
        {
            bool ok = true;

            if (entry is HighLevelProtocolList)
            {
                foreach (HighLevelProtocolBase item in (entry as HighLevelProtocolList).Entries)
                {
                    if (!SearchAcquisition(item))
                    {
                        ok = false;
                    }
                }
            }
            else if (entry is HighLevelProtocolTimeSeries)
            {
                TimeSeriesStateHelper timeSeriesState = new TimeSeriesStateHelper();
                HighLevelProtocolTimeSeries timeSeries = entry as HighLevelProtocolTimeSeries;

                // A negative cycle count or an as-long-as-possible series becomes Int32.MaxValue.
                if (timeSeries.Data.Cycles < 0 || timeSeries.Data.IsLongAsPossible == true)
                {
                    timeSeriesState.Cycles = Int32.MaxValue;
                }
                else
                {
                    timeSeriesState.Cycles = timeSeries.Data.Cycles;
                }

                // Added before walking its content, so the content's acquire steps attach to it;
                // acquire steps always go to the most recently added series.
                timeSeriesList.Add(timeSeriesState);

                return SearchAcquisition(timeSeries.Content);
            }
            else if (entry is HighLevelProtocolAcquireImage)
            {
                HighLevelProtocolAcquireImage ai = entry as HighLevelProtocolAcquireImage;
                TimeSeriesStateHelper timeSeriesState;
                
                // An acquire step before any time series gets an implicit series with one cycle.
                if (timeSeriesList.Count == 0)
                {
                    timeSeriesState        = new TimeSeriesStateHelper();
                    timeSeriesState.Cycles = 1;

                    timeSeriesList.Add(timeSeriesState);
                }
                else
                {
                    timeSeriesState = timeSeriesList[timeSeriesList.Count - 1];
                }

                // The first acquire step for a camera in this series creates its helper.
                if (!timeSeriesState.CameraStates.ContainsKey(ai.Component))
                {
                    timeSeriesState.CameraStates.Add(ai.Component, new CameraStatesHelper());
                }

                CameraStatesHelper cameraState = timeSeriesState.CameraStates[ai.Component];

                ExperimentStateData state        = ai.ExperimentState.Clone() as ExperimentStateData;
                state.ExperimentState            = ExperimentStateData.State.Progression;
                // May be Int32.MaxValue for open-ended series.
                state.TimeSeriesCount            = timeSeriesState.Cycles;

                // Without a prior move, the clone keeps its own tile and scene values.
                if (currentState != null)
                {
                    state.TilesCurrent               = currentState.TilesCurrent;
                    state.ScenesCurrent              = currentState.ScenesCurrent;
                }

                cameraState.States.Add(state);
                // Stores the positions in effect at this point of the walk.
                cameraState.StagePositions.Add(new Point(currentX, currentY));
                cameraState.FocusPositions.Add(currentZ);
            }
            else if (entry is HighLevelProtocolMoveXYZ)
            {
                HighLevelProtocolMoveXYZ mxyz = entry as HighLevelProtocolMoveXYZ;

                if (mxyz.X != null)
                {
                    currentX = mxyz.X.Value;
                }

                if (mxyz.Y != null)
                {
                    currentY = mxyz.Y.Value;
                }

                // Resetting the reference means later relative focus parameters are added to this
                // Z.
                if (mxyz.Z != null)
                {
                    currentZ = mxyz.Z.Value;
                    currentReferenceZ = currentZ;
                }

                // Assigned even when null; acquire steps that follow then keep their own tile and
                // scene values.
                currentState = mxyz.State;
            }
            else if (entry is HighLevelProtocolUseSubProtocol)
            {
                HighLevelProtocolUseSubProtocol usp = entry as HighLevelProtocolUseSubProtocol;

                return SearchAcquisition(usp.SubProtocol);
            }
            else if (entry is HighLevelProtocolApplyParameters)
            {
                HighLevelProtocolApplyParameters ap = entry as HighLevelProtocolApplyParameters;

                // The X and Y "Position" parameters are taken as absolute values and replace the
                // current state.
                if (ap.Component.ComponentId == ComponentIds.StageAxisX.Id)
                {
                    Zenlelio.Micro.Parameter parameter = ap.Parameters.Find("Position");

                    if (parameter != null)
                    {
                        currentX = parameter.ToDoubleValue(0);
                        currentState = ap.ExperimentState;
                    }
                }

                if (ap.Component.ComponentId == ComponentIds.StageAxisY.Id)
                {
                    Zenlelio.Micro.Parameter parameter = ap.Parameters.Find("Position");

                    if (parameter != null)
                    {
                        currentY = parameter.ToDoubleValue(0);
                        currentState = ap.ExperimentState;
                    }
                }

                // Focus positions are relative. Example: reference 100 and parameter 2.5 give
                // currentZ 102.5. This branch leaves currentState unchanged.
                if (ap.Component.ComponentId == ComponentIds.Focus.Id)
                {
                    Zenlelio.Micro.Parameter parameter = ap.Parameters.Find("Position");

                    if (parameter != null)
                    {
                        currentZ = currentReferenceZ + parameter.ToDoubleValue(0);
                    }
                }
            }
            
            return ok;
        }

    }
}
