// What the dual camera image acquisition reports to while it snaps: progress, an error, the end.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;

    public interface IDualCameraAcquisitionCallback
    {
        void Progress(int progressPercentage);

        void Error(Exception e);

        void Finished();
    }
}
