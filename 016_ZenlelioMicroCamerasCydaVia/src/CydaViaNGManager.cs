/*
 * Registers the other camera model served by the shared native library; all library setup, camera
 * sorting and caching are done by the shared static helper. Initialize first records this manager
 * with the helper so the native listener can reach its drivers, then initialises the library once
 * for both models. CameraIds, ConfigurationName and CreateCameraCore all rely on the helper's list
 * of cameras for which the model query returned true.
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
   [CameraManager]
   public class CydaViaNGManager : CameraManager
   {
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaNGManager));

      public override string Description
      {
          get { return "CydaViaNG"; }
      }
      
      public override string Name
      {
          get { return "CydaViaNG"; }
      }

      public override string VendorVersion
      {
          get { return "Version 1.0"; }
      }

      public override string ConfigurationName(int cameraId)
      {
          // Only the first camera of this model keeps the plain name; with IdsFor506 = [1, 3],
          // camera 3 is at position 1 and is named "CydaViaNG_2".
          int index = CydaViaNGAllCamerasManager.GetIndex506(cameraId); 
          if (index == 0)
          {
              return string.Format("{0}", Name);
          }
      
          return string.Format("{0}_{1}", Name, index+1);
      }

      public override List<int> CameraIds
      {
         get
         {
             // Passing true selects the list of cameras for which the model query returned true;
             // the list is the helper's shared cached instance.
             return CydaViaNGAllCamerasManager.GetCameraIds(true);
         }
      }
      
      
      public override bool Initialize()
      {
          // The order matters: the manager reference must exist before the listener registered in
          // Initialize can report a change.
          CydaViaNGAllCamerasManager.SetCydaVia506ManagerRef(this);
          return CydaViaNGAllCamerasManager.Initialize();
      }
      
      public override void Uninitialize()
      {
        CydaViaNGAllCamerasManager.Uninitialize();
      }
      
      protected override Camera CreateCameraCore(Int32 id)
      {
         // CameraModelIndex is the position within this model's list; for example, global index 3
         // in [1, 3] gives 1.
         int nIndex = CydaViaNGAllCamerasManager.GetIndex506(id); 
         return new CydaViaNGDriver(id, this) {CameraModelIndex = nIndex };
      }

   }
}
