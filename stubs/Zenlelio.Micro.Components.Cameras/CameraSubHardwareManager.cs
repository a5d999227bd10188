// Stand-in for the service's camera sub hardware manager (of the absent component assembly): on initialization it opens the cameras of the camera library's test camera manager and makes one camera component for each, under the camera's name.
using System.Collections.Generic;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.TestCam;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Cameras
{
    [SubHardwareManager(1)]
    public sealed class CameraSubHardwareManager : SubHardwareManager
    {
        private static readonly CameraSubHardwareManager SharedInstance = new CameraSubHardwareManager();

        private readonly CameraManager cameraManager = new TestCamManager();

        private bool isInitialized;

        private CameraSubHardwareManager()
        {
            Version = "Camera stand-in";
        }

        public static CameraSubHardwareManager Instance
        {
            get { return SharedInstance; }
        }

        public override bool IsInitialized
        {
            get { return isInitialized; }
        }

        public override bool Initialize(InitializeServiceData initializeServiceData)
        {
            if (isInitialized)
            {
                return true;
            }

            cameraManager.Initialize();
            foreach (int cameraId in cameraManager.CameraIds)
            {
                Camera camera = cameraManager.GetCamera(cameraId);
                var component = new CameraComponent(camera.Name, camera, this);
                component.Initialize();
                ComponentsDictionary[component.ComponentId] = component;
            }

            isInitialized = true;
            return true;
        }

        public override bool Uninitialize()
        {
            foreach (IHardwareComponent component in Components)
            {
                component.Uninitialize();
            }

            ComponentsDictionary.Clear();
            cameraManager.Uninitialize();
            isInitialized = false;
            IsInitializedFinal = false;
            return true;
        }

        /// <summary>
        /// Cameras are no devices of the stand: the stand's description stays as the stand's managers give it.
        /// </summary>
        public override void FillMicroscopeConfiguration(ref MicroscopeConfiguration configuration)
        {
        }
    }
}
