/*
 * Registers one of the two camera models that share a native library, and hands all library and
 * enumeration work to the shared static helper. Initialize stores this manager in the helper so
 * that connect and disconnect notices can reach its drivers, and then lets the helper initialise
 * the library. CameraIds returns the helper's cached list for this model, and each driver is given
 * its position within that list.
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
   public class CydaVia503Manager : CameraManager
   {
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaNGManager));
      
      
      public override string Description
      {
         get { return "CydaVia503"; }
      }
      
      public override string Name
      {
         get { return "CydaVia503"; }
      }
      
      public override string ConfigurationName(int cameraId)
      {
          // Names depend on the position within this model's list, not on the global index: with
          // IdsFor503 = [0, 2], camera 0 is "CydaVia503" and camera 2 is "CydaVia503_2".
          int index = CydaViaNGAllCamerasManager.GetIndex503(cameraId); 
            if (index == 0)
            {
                return string.Format("{0}", Name);
            }
      
            return string.Format("{0}_{1}", Name, index+1);
      }

      public override string VendorVersion
      {
          get { return "Version 1.0"; }
      }

      public override List<int> CameraIds
      {
          get
          {
              return CydaViaNGAllCamerasManager.GetCameraIds(false);
          }
      }

      public override bool Initialize()
      {
          // The reference is stored before the library is initialised, so the listener registered
          // by Initialize can already find this manager.
          CydaViaNGAllCamerasManager.SetCydaVia503ManagerRef(this);
          return CydaViaNGAllCamerasManager.Initialize();
      }
      
      public override void Uninitialize()
      {
        // Uninitialize terminates the library shared with the other model's manager.
        CydaViaNGAllCamerasManager.Uninitialize();
      }
   
      protected override Camera CreateCameraCore(Int32 id)
      {
         // The driver receives both the global library index as id and the per-model position as
         // CameraModelIndex; an unknown id gives the list length as its position.
         int nIndex = CydaViaNGAllCamerasManager.GetIndex503(id); 
         return new CydaViaNGDriver(id, this) {CameraModelIndex = nIndex };
      }
   }
}
