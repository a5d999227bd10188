/*
 * Registers one camera family, polled every two seconds by a watchdog. CameraIds loads the
 * bitness-specific native library, reads the number of connected cameras through the matching
 * wrapper and returns ids 0 to n-1, or an empty list on a load failure or a non-positive count.
 * Each id becomes an CydaViaHR3Driver in CreateCameraCore.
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
   public class CydaViaHR3Manager : CameraManager
   {
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaHR3Manager));
      
      [DllImport("kernel32", SetLastError=true)]
      static extern IntPtr LoadLibrary(string lpFileName);

      public override bool Initialize()
      {
         // A two-second interval means a plugged or unplugged camera can take up to about that
         // long to be noticed.
         StartCameraWatchdog(TimeSpan.FromSeconds(2));

         return true;
      }
      
      public override string Description
      {
         get { return "CydaViaHR3"; }
      }
      
      public override string Name
      {
         get { return "CydaViaHR3"; }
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
             string libName = Environment.Is64BitProcess ? "hrfw64.dll" : "hrfw.dll";
             // A failed load returns an empty list without calling the count function, so a
             // machine without this library only ever sees zero cameras.
             if (LoadLibrary(libName) != IntPtr.Zero)
             {
                iCameraNum = Environment.Is64BitProcess ? DllCydaViaHR3_64.McamGetNumberofCameras() : DllCydaViaHR3.McamGetNumberofCameras();
             }
             else
             {
                if (this.WasNotCalledByWatchDog)
                {
                    log.InfoFormat("{0}.CameraIds - could not load {1}", this.ToString(), libName);
                }
                return idList;
             }

             // Zero and negative counts are treated alike: both give an empty list and one
             // informational log line.
             if (iCameraNum <= 0)
             {
                if (this.WasNotCalledByWatchDog)
                {
                    log.InfoFormat("{0}.CameraIds - {1} camera{2} detected", this.ToString(), iCameraNum, iCameraNum != 1 ? "s" : "");
                }
             }
             else
             {
                // A count of 1 gives the single id 0.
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
         return new CydaViaHR3Driver(id,this);
      }
   }
}
