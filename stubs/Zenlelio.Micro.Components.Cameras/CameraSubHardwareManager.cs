// Stand-in for the service's camera sub hardware manager (of the absent component assembly): on initialization it opens the cameras of the camera plug-ins' managers (the camera library's CameraManagerCollection, as the program picks them) and makes one camera component for each, under the camera's name.
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Cameras
{
    [SubHardwareManager(1)]
    public sealed class CameraSubHardwareManager : SubHardwareManager
    {
        private static readonly CameraSubHardwareManager SharedInstance = new CameraSubHardwareManager();

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CameraSubHardwareManager));

        /// <summary>
        /// The camera managers that initialized.
        /// </summary>
        private readonly List<CameraManager> cameraManagers = new List<CameraManager>();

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

            foreach (CameraManager cameraManager in CameraManagerCollection.Instance.GetCameraManagers())
            {
                // A manager whose camera SDK or camera is absent finds no camera; the others go on.
                try
                {
                    if (!cameraManager.Initialize())
                    {
                        Log.WarnFormat("Initialize(): camera manager {0} did not initialize", cameraManager.Name);
                        continue;
                    }

                    cameraManagers.Add(cameraManager);
                    foreach (int cameraId in cameraManager.CameraIds)
                    {
                        Camera camera = cameraManager.GetCamera(cameraId);
                        var component = new CameraComponent(camera.Name, camera, this);
                        component.Initialize();
                        ComponentsDictionary[component.ComponentId] = component;
                    }

                    Log.InfoFormat("Initialize(): camera manager {0} found {1} camera(s)", cameraManager.Name, cameraManager.CameraIds.Count);
                }
                catch (Exception exception)
                {
                    Log.WarnFormat("Initialize(): camera manager {0} failed: {1}", cameraManager.Name, exception.Message);
                }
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
            cameraManagers.ForEach(cameraManager => cameraManager.Uninitialize());
            cameraManagers.Clear();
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
