/*
 * Registers one camera family with the framework: fixed name and version strings, a count of
 * attached cameras taken from the vendor's native library, and one CydaViaMR3Driver per camera.
 * Enumeration first loads the 32- or 64-bit library that matches the process, then asks the
 * matching wrapper for a count and turns that count into ids 0 to n-1. New and removed devices are
 * detected through plug-and-play events filtered by device name and id, not by polling.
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
   public class CydaViaMR3Manager : CameraManager
   {
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaMR3Manager));
      
      [DllImport("kernel32", SetLastError=true)]
      static extern IntPtr LoadLibrary(string lpFileName);

      /// <summary>
      /// Unlike the sibling managers this one does not poll; an event is accepted only when the
      /// device name matches exactly and the device id starts with the given bus prefix, and
      /// Initialize always reports success.
      /// </summary>
      public override bool Initialize()
      {
         StartHandlingPlugAndPlayEvents((deviceName, deviceId) => ((deviceName == "Carl Zenlelio CydaVia MR R3") &&
                                                                   deviceId.StartsWith(@"1394\CARL_ZENLELIO&CYDAVIA_MRC")));
         return true;
      }
      
      public override string Description
      {
         get { return "CydaViaMR3"; }
      }
      
      public override string Name
      {
         get { return "CydaViaMR3"; }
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
            string libName = Environment.Is64BitProcess ? "mrfw64.dll" : "mrfw.dll";
             // LoadLibrary returns a module handle, so zero means the load failed; the getter then
             // returns an empty list and never calls the native count function.
             if (LoadLibrary(libName) != IntPtr.Zero)
             {
                iCameraNum = Environment.Is64BitProcess ? DllCydaViaMR3_64.McamGetNumberofCameras() : DllCydaViaMR3.McamGetNumberofCameras();
             }
             else
             {
                if (this.WasNotCalledByWatchDog)
                {
                    log.InfoFormat("{0}.CameraIds - could not load {1}", this.ToString(), libName);
                }
                return idList;
             }

             // A zero or negative count gives an empty list; the log shows the raw value, for
             // example "0 cameras detected", and logging happens only when WasNotCalledByWatchDog
             // is true.
             if (iCameraNum <= 0)
             {
                if (this.WasNotCalledByWatchDog)
                {
                    log.InfoFormat("{0}.CameraIds - {1} camera{2} detected", this.ToString(), iCameraNum, iCameraNum != 1 ? "s" : "");
                }
             }
             else
             {
                // Ids are plain positions: a count of 3 yields [0, 1, 2], and CreateCameraCore
                // later receives one of these values.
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
         return new CydaViaMR3Driver(id,this);
      }

   }
}
