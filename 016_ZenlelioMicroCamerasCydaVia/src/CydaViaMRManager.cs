/*
 * Registers one camera family and polls for it every two seconds. Reading CameraIds loads the
 * native library for the current bitness, gets a camera count from the matching wrapper class and
 * converts it into consecutive ids starting at 0. An empty list means either that the library
 * could not be loaded or that no camera was reported. CreateCameraCore wraps each id in an
 * CydaViaMRDriver.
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
   public class CydaViaMRManager : CameraManager
   {
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaMRManager));
      
      [DllImport("kernel32", SetLastError=true)]
      static extern IntPtr LoadLibrary(string lpFileName);

      public override bool Initialize()
      {
         // Polling replaces plug-and-play handling for this family; Initialize never fails here.
         StartCameraWatchdog(TimeSpan.FromSeconds(2));

         return true;
      }
      
      public override string Description
      {
         get { return "CydaViaMR"; }
      }
      
      public override string Name
      {
         get { return "CydaViaMR"; }
      }
      
      public override string VendorVersion
      {
         get { return "Version 1.2.25"; }
      }
      
      public override List<int> CameraIds
      {
         get 
         {
            List<int> idList = new List<int>();

                int iCameraNum = 0;
                string libName = Environment.Is64BitProcess?"mcammr64.dll":"mcammr.dll";
                // The DLL name and the wrapper class are chosen by the same
                // Environment.Is64BitProcess test, so the loaded module and the called functions
                // always have the same bitness.
                if (LoadLibrary(libName) != IntPtr.Zero)
                {
                    iCameraNum = Environment.Is64BitProcess ? DllCydaViaMR_64.McamGetNumberofCameras() : DllCydaViaMR.McamGetNumberofCameras();
                }
                else
                {
                    // Log lines are written only when WasNotCalledByWatchDog is true; otherwise
                    // failures return quietly with an empty list.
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
                        log.InfoFormat("{0}.CameraIds - {1} camera{2} detected", this.ToString(), iCameraNum, iCameraNum != 1 ? "s" : "");
                    }
                }
                else
                {
                    // With a count of 4 the list becomes [0, 1, 2, 3]; the ids are positions in
                    // the library's camera table, not serial numbers.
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
         return new CydaViaMRDriver(id,this);
      }

   }
}
