/*
 * The frame overload that the camera low level protocol executer calls by parameter name: a frame
 * of the camera image stream pool with the experiment state worked out for it, the stage and
 * focus position it was taken at (micrometres) and, where known, the time it was shot. The state
 * is the frame's own, so no live counters are moved for it.
 */
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public partial class LiMiProcessingGraphHelper
    {
        public bool AddFrame(int imageId, ExperimentStateData experimentState, object afResult, double? xStagePosInUm, double? yStagePosInUm, double? zfocusPosInUm,
                             IDataGrabberComponent dataGrabber, DateTime? shotTimeStamp = null)
        {
            return this.AddFrame(imageId, experimentState, null, xStagePosInUm, yStagePosInUm, zfocusPosInUm, shotTimeStamp, dataGrabber);
        }
    }
}
