/*
 * Holds the shared state for two camera models that use one native library: whether the library is
 * initialised, the cached split of camera indices between the models, and a reference to each
 * model's manager. Both managers call Initialize, which loads and initialises the library and
 * registers a native listener only once. GetCameraIds opens each camera briefly to learn its model
 * and caches the two lists, and the listener uses those lists to route connect and disconnect
 * notices to the right manager's driver. GetIndexFromList turns a global camera index into its
 * position within one model's list.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Logging;
using Zenlelio.Micro.Reflection;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    public class CydaViaNGAllCamerasManager
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaNGManager));
            
        [DllImport("kernel32", SetLastError=true)]
        static extern IntPtr LoadLibrary(string lpFileName);
    
        /// <summary>
        /// Both flags and all fields below are static, so every manager instance in the process
        /// shares one library state and one cached camera split.
        /// </summary>
        private static bool isLibraryInitialised = false;
        static private bool isListInitialised = false;
        /// <summary>
        /// The listener delegate is kept in a static field so it is not garbage collected while the
        /// native library can still call it.
        /// </summary>
        static private DllCydaVia.McammCameraListenerProc cameraListenerCallback = null;
        static private CydaVia503Manager managerFor503 = null; 
        /// <summary>
        /// Cached lists of global camera indices per model; they stay null until GetCameraIds has
        /// run.
        /// </summary>
        static private List<int> IdsFor503 = null;
        static private CydaViaNGManager managerFor506 = null;
        static private List<int> IdsFor506 = null;
    
        // CydaVia Initialize/Uninitialize for both CydaViaNGManager for 506 camera and CydaVia503Manager for 503 camera
        public static bool Initialize()
        {
            string strLibraryName = Environment.Is64BitProcess ? "axcam64.dll" : "axcam32.dll";
            // A second call, for example from the other model's manager, returns true at once
            // without loading or registering the listener again.
            if (isLibraryInitialised == true)
            {
                return true; 
            }

            if (LoadLibrary(strLibraryName) != IntPtr.Zero)
            {
                if (Environment.Is64BitProcess)
                {
                    DllCydaViaNG_64.McammLibInit(false);
                }
                else
                {
                    DllCydaViaNG_32.McammLibInit(false);
                }

                // The listener is registered after McammLibInit and before isLibraryInitialised is
                // set, so a failed load leaves the flag false and a later call tries again.
                CydaViaNGAllCamerasManager.cameraListenerCallback = new DllCydaVia.McammCameraListenerProc( CydaViaNGAllCamerasManager.CameraListenerCallback);
                if (Environment.Is64BitProcess)
                {
                    DllCydaViaNG_64.McammAddCameraListener(cameraListenerCallback);
                }
                else
                {
                    DllCydaViaNG_32.McammAddCameraListener(cameraListenerCallback);
                }

                CydaViaNGAllCamerasManager.isLibraryInitialised = true;
                return true;
            }
            return false;
        }
        
        public static void Uninitialize()
        {
            // Calling this when the library was never initialised does nothing; after McammLibTerm
            // the flag is cleared so the next Initialize loads and registers everything again.
            if (isLibraryInitialised == false)
            {
                return;
            }

            if(Environment.Is64BitProcess)
            {
                DllCydaViaNG_64.McammLibTerm();
            }
            else
            {
                DllCydaViaNG_32.McammLibTerm();
            }
            isLibraryInitialised = false;
        }

        /// <summary>
        /// The native library calls this with a global camera index and a state; state 0 reconnects
        /// the camera's driver, state 1 disconnects it, and any other state is ignored.
        /// </summary>
        protected static int CameraListenerCallback(int cameraIndex, int state)
        {
            bool isAx506 = false;

            // Routing depends on IdsFor503 having been built by GetCameraIds: an index found in
            // that list is looked up through managerFor503, and any other index goes through
            // managerFor506.
            if (IdsFor503 == null)
            {
                return 0;
            }
            foreach(int val in IdsFor503)
            {
                if (cameraIndex == val)
                {
                    isAx506 = true;
                    break;
                }
            }
            
            if (state == 0)
            {
                CydaViaNGDriver cameraObject;

                if (isAx506)
                {
                    // The managers must have been set through SetCydaVia503ManagerRef or
                    // SetCydaVia506ManagerRef before the library reports a change, since GetCamera
                    // is called on them directly.
                    cameraObject = (CydaViaNGDriver)CydaViaNGAllCamerasManager.managerFor503.GetCamera(cameraIndex);
                }
                else
                {
                    cameraObject = (CydaViaNGDriver)CydaViaNGAllCamerasManager.managerFor506.GetCamera(cameraIndex); 
                }

                cameraObject.CydaVia_Reconnect();
                CydaViaNGAllCamerasManager.log.Info("CydaVia camera " + cameraIndex + " is now available.");
            }
            else if (state == 1)
            {
                CydaViaNGAllCamerasManager.log.Error("CydaVia camera " + cameraIndex + " is currently not available.");

                CydaViaNGDriver cameraObject;
                if (isAx506)
                {
                    cameraObject = (CydaViaNGDriver)managerFor503.GetCamera(cameraIndex);
                }
                else
                {
                    cameraObject = (CydaViaNGDriver)CydaViaNGAllCamerasManager.managerFor506.GetCamera(cameraIndex);
                }

                cameraObject.CydaVia_Disconnect();
            }

            // The callback always returns 0, whatever the state.
            return 0;
        }

        public static void SetCydaVia506ManagerRef(CydaViaNGManager manager)
        {
            CydaViaNGAllCamerasManager.managerFor506 = manager;
        }
    
        public static void SetCydaVia503ManagerRef(CydaVia503Manager manager)
        {
            CydaViaNGAllCamerasManager.managerFor503 = manager;
        }
        
        //This method list the CydaVia503 & CydaVia506 Camera if they are available
        public static List<int> GetCameraIds(bool camera506)
        {
            int iCameraNum = 0;
            string strLibraryName = Environment.Is64BitProcess?"axcam64.dll":"axcam32.dll";
            // Once the split has been built, later calls return the same cached list objects, so
            // cameras attached afterwards are not added and callers share one list.
            if (CydaViaNGAllCamerasManager.isListInitialised == true)
            {
                if (camera506)
                    return CydaViaNGAllCamerasManager.IdsFor506;
                else
                    return CydaViaNGAllCamerasManager.IdsFor503; 
            }
            CydaViaNGAllCamerasManager.IdsFor503 = new List<int>();
            CydaViaNGAllCamerasManager.IdsFor506 = new List<int>();
           
           
            // If Initialize has not succeeded, a fresh empty list is returned and
            // isListInitialised stays false, so the next call tries again.
            if (CydaViaNGAllCamerasManager.isLibraryInitialised == true)
            {
                iCameraNum = Environment.Is64BitProcess?DllCydaViaNG_64.McamGetNumberofCameras():DllCydaViaNG_32.McamGetNumberofCameras();
            }
            else
            {
                log.InfoFormat("CydaViaNGAllCamerasManager.CamerasAvailable - could not load {0}",  strLibraryName );
                return new List<int>();
            }

            if (iCameraNum <= 0)
            {
                log.InfoFormat("CydaViaNGAllCamerasManager.CamerasAvailable - {0} camera{1} detected", iCameraNum, iCameraNum != 1 ? "s" : "");
            }
            else
            {
                for (int i = 0; i < iCameraNum; i++)
                {
                    // Each camera is opened only long enough to ask for its model and is then
                    // closed; for example, with three cameras where only index 1 reports true,
                    // IdsFor506 becomes [1] and IdsFor503 becomes [0, 2].
                    Boolean isAx506 = false;
                    if (Environment.Is64BitProcess)
                    {
                        DllCydaViaNG_64.McammInit(i);
                        DllCydaViaNG_64.MCammIsCydaVia506( i, ref isAx506 );
                        DllCydaViaNG_64.McammClose(i);
                    }
                    else
                    {
                        DllCydaViaNG_32.McammInit(i);
                        DllCydaViaNG_32.MCammIsCydaVia506( i, ref isAx506 );
                        DllCydaViaNG_32.McammClose(i);
                    }
                    
                    if (isAx506)
                    {
                        IdsFor506.Add(i);
                    }
                    else
                    {
                        IdsFor503.Add(i);
                    }
                }
            }
            
            // The flag is also set when no camera was found, so an empty split is cached as well.
            CydaViaNGAllCamerasManager.isListInitialised = true;
            if (camera506)
               return CydaViaNGAllCamerasManager.IdsFor506;
            else
               return CydaViaNGAllCamerasManager.IdsFor503;
         }
      
      
      public static int GetIndex506(int id)
      {
           return GetIndexFromList(id, CydaViaNGAllCamerasManager.IdsFor506);
      }
      
        
      public static int GetIndex503(int id)
      {
           return GetIndexFromList(id,CydaViaNGAllCamerasManager.IdsFor503);
      }
      
      /// <summary>
      /// A linear search that returns the position of the first match, or l.Count when id is
      /// absent; for example, id 2 in [0, 2] gives 1, id 5 gives 2, and an empty list gives 0.
      /// </summary>
      public static int GetIndexFromList(int id, List<int> l)
      {
          int index = 0;
          for (index=0; index<l.Count; ++index)
            {
                if (l[index] == id)
                {
                    break;
                }
            }
            
            return index; 
      
      }

    }
    
}
