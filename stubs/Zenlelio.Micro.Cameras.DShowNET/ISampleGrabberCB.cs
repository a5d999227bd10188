// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the sample grabber's callback (method 0: SampleCB, 1: BufferCB with the frame's bytes).
using System;

namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IntPtr sample);

        int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
    }
}
