/*
 * Lets scripts take a snapshot of the current hardware parameters and apply a hardware setting
 * back to the devices. Reading builds a fresh HardwareSetting from each parameter collection the
 * device manager reports. Applying runs an asynchronous apply function while the calling thread
 * keeps pumping dispatcher events until it completes, then turns any error into an exception. The
 * hardware settings collection is created on first access and reused.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
    [ComVisible(false)]
    public class ZenDevicesCore
    {
        private ZenHardwareSettings hardwareSettings;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [ComVisible(false)]
        private Microscope Core
        {
            get { return Microscope.Instance; }
        }

        /// <summary>
        /// Returns a snapshot of the actual hardware properties, offers all parameter values readable FROM the devices, which are defined for the chosen microscope stand
        /// CAUTION: 
        /// - assumes to have valid hardware settings
        /// - does not read values of cameras which are currently busy with taking an experiment or snap  
        /// </summary>
        /// <returns>Snapshot of the settings of the hardware</returns>
        public ZenHardwareSetting ReadHardwareSetting()
        {
            HardwareSetting hws = new HardwareSetting();

            // A null group makes the method return null instead of throwing, so callers must check
            // the result.
            ParameterCollectionGroup pcs = DeviceManager.Instance.GetActualParameterGroup();
            //if the ParameterCollection could not be read, the stand reader is not correct...
            if (pcs == null)
            {                
                return null;
            }
            // Each collection in the group is applied in turn to the same new setting.
            foreach (ParameterCollection pc in pcs)
                hws.ApplyParameters(pc);           
            
            return new ZenHardwareSetting(hws);
        }

        /// <summary>
        /// Executes the function to set the new hardware settings to the system
        /// </summary>
        /// <param name="hardwareSetting">New hardware settings</param>
        public void ApplyHardwareSetting(ZenHardwareSetting hardwareSetting)
        {
            HardwareSetting setting = hardwareSetting.Core.GetAsShortenedHardwareSetting();
            ApplyParametersFunction function = new ApplyParametersFunction(setting.ParameterCollections, "Scripting_ApplyHardwareSetting");
            function.StopComponentId = Core.ComponentId;
            function.ExecuteAsync();
            // WaitOne(10) returns false while the function is still running, so the loop polls
            // every 10 ms and processes pending dispatcher work between polls. The caller blocks
            // until completion without freezing the UI.
            while (!function.GetIsCompleteHandle().WaitOne(10))
                Zenlelio.Micro.Utilities.DispatcherHelper.SafeDoEvents();

            // Cancellation is rethrown as OperationCanceledException and any other error as a
            // plain Exception; both carry the original message and keep the original as the inner
            // exception.
            Exception lastError = function.LastError;
            function.Dispose();

            if (lastError != null)
            {
                if (lastError is OperationCanceledException)
                    throw new OperationCanceledException(lastError.Message, lastError);
                else
                    throw new Exception(lastError.Message, lastError);
            }
        }

        public ZenHardwareSettings HardwareSettings
        {
            get
            {
                // The first read creates the instance and later reads return the same one.
                if (hardwareSettings == null)
                {
                    hardwareSettings = new ZenHardwareSettings();
                }
                return hardwareSettings;
            }
        }
    }
}
