// Stand-in for the DirectShow (Windows video capture) interop that DSCam uses (DShowNET, absent): the sample grabber filter, which hands each frame to a callback.
namespace Zenlelio.Micro.Cameras.DShowNET
{
    public interface ISampleGrabber
    {
        int SetOneShot(bool oneShot);

        int SetMediaType(AMMediaType mediaType);

        int GetConnectedMediaType(AMMediaType mediaType);

        int SetBufferSamples(bool bufferThem);

        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }
}
