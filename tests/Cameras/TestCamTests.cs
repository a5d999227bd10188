/*
 * Opens the test camera through its manager, subscribes to its image-available event and snaps one
 * image into a stream allocated from the shared stream pool. The pulled image must match the
 * camera frame's size, be acquired and hold varying values within its valid bits. The camera must
 * finish initializing before the listener is added and the snap is sent. The finally blocks
 * release the stream, shut the camera down and then release it from the manager.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Cameras.TestCam;

namespace Tests.Cameras
{
    public class TestCamTests
    {
        /// <summary>
        /// Collects every camera event it receives and signals after each one, so the test can wait
        /// with a timeout instead of polling.
        /// </summary>
        private sealed class ImageListener : ICameraEventListener
        {
            public readonly List<CameraEventArgs> Events = new List<CameraEventArgs>();
            public readonly ManualResetEvent Received = new ManualResetEvent(false);

            public void OnCameraEvent(object sender, CameraEventArgs args)
            {
                // The lock guards the list against concurrent calls to OnCameraEvent.
                lock (this.Events)
                {
                    this.Events.Add(args);
                }

                this.Received.Set();
            }
        }

        // The test camera, opened through its manager, snaps a synthetic test image through the
        // camera chain (task queue, snap, post-processing) and delivers it as a camera frame.
        [Fact]
        public void TestCameraSnapsATestImage()
        {
            var manager = new TestCamManager();
            manager.Initialize();
            Camera camera = manager.GetCamera(0);
            try
            {
                camera.WaitForInitializationFinished();
                var listener = new ImageListener();
                camera.AddEventListener(CameraEvents.ImageAvailableEventKey, listener);
                int streamId = CameraImageStreamPool.Instance.AllocateStream(0);
                try
                {
                    var parameters = camera.GetParameters();
                    parameters.SetValue("ImageMode", "3");
                    // The snap writes its image into the pool stream whose id the parameters
                    // carry.
                    parameters.CameraImageStreamId = streamId;
                    camera.ExecuteCommand(CameraCommands.GetSnapImageCommandKey, parameters, null, 60000);
                    // A false return after 60 s fails the test rather than letting it hang.
                    Assert.True(listener.Received.WaitOne(60000));

                    var image = (CameraImageStream)CameraImageStreamPool.Instance.BeginPull(streamId, false);
                    Assert.NotNull(image);
                    var frame = camera.GetParameters().Frame;
                    Assert.Equal((int)frame.Width, image.Width);
                    Assert.Equal((int)frame.Height, image.Height);
                    Assert.Equal(CameraImageState.Acquired, image.DataState);
                    int min = 0, max = 0;
                    image.GetMinMax(ref min, ref max, false);
                    // Requiring max above min rules out a flat image.
                    Assert.True(max > min);
                    // The maximum must fit the valid bits: with 12 valid bits, max must stay below
                    // 4096.
                    Assert.True(max < 1 << image.ValidBits);
                    // EndPull closes the BeginPull above before the stream is released.
                    CameraImageStreamPool.Instance.EndPull(streamId);
                }
                finally
                {
                    CameraImageStreamPool.Instance.ReleaseStream(streamId);
                }
            }
            finally
            {
                camera.Shutdown();
                manager.ReleaseCamera(0);
            }
        }
    }
}
