/*
 * Registers one camera family whose attached cameras are found by polling a watchdog instead of
 * waiting for device events. Each CameraIds read loads the native library that matches the process
 * bitness, asks the matching wrapper for a camera count and maps it to ids 0 to n-1.
 * CreateCameraCore builds an CydaViaMR5Driver for each of those ids.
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
   public class CydaViaMR5Manager : CameraManager
   {
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaMR5Manager));
      
      [DllImport("kernel32", SetLastError=true)]
      static extern IntPtr LoadLibrary(string lpFileName);

      public override bool Initialize()
      {
         // The watchdog runs every two seconds, and Initialize reports success even if the native
         // library cannot be loaded; a missing library only shows up as an empty id list later.
         StartCameraWatchdog(TimeSpan.FromSeconds(2));

         return true;
      }
      
      public override string Description
      {
         get { return "CydaViaMR5"; }
      }
      
      public override string Name
      {
         get { return "CydaViaMR5"; }
      }
      
      public override string VendorVersion
      {
         get { return  "Version 1.2.25"; }
      }
      
      public override List<int> CameraIds
      {
         get 
         {
             List<int> idList = new List<int>();

             int iCameraNum = 0;
             
            string libName = Environment.Is64BitProcess?"mrc564.dll":"mrc5.dll";
            // The library is loaded before the count call so that a missing DLL gives an empty
            // list instead of an exception from the count call.
            if (LoadLibrary(libName) != IntPtr.Zero)
            {
                iCameraNum = Environment.Is64BitProcess ? DllCydaViaMR5_64.McamGetNumberofCameras() : DllCydaViaMR5.McamGetNumberofCameras();
            }
            else
            {
                if (this.WasNotCalledByWatchDog)
                {
                    log.InfoFormat("{0}.CameraIds - could not load {1}", this.ToString(), libName);
                }
                return idList;
            }

            if (iCameraNum <= 0)
             {
                if (this.WasNotCalledByWatchDog)
                {
                    // The plural suffix follows the count: 1 gives "1 camera", 0 or -1 gives "0
                    // cameras" or "-1 cameras".
                    log.InfoFormat("{0}.CameraIds - {1} camera{2} detected", this.ToString(), iCameraNum, iCameraNum != 1 ? "s" : "");
                }
             }
             else
             {
                // A count of 2 produces ids [0, 1]; nothing checks whether an index is already in
                // use by a driver.
                for (int i = 0; i < iCameraNum; i++)
                {
                    idList.Add(i);
                }
             }

             return idList; 
         }
      }
        
      protected override Camera CreateCameraCore(Int32 id)
      {
         return new CydaViaMR5Driver(id,this);
      }

   }
}
