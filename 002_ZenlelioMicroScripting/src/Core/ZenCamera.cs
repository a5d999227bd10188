/*
 * Gives scripts control of one camera by delegating to a device-model Camera. The exposure,
 * binning and frame setters write to the model and then block in ZenDevicesLM.ApplySync until the
 * hardware has applied the change. After that they flag any attached camera setting as modified.
 * Other methods reset parameters, copy the camera's target parameters into a ZenCameraSetting, or
 * open a setting file and apply it to the camera. The public parameterless constructor leaves the
 * camera null. Only Name, SetDefaultSetting, GetAllParameterNames, ReadCameraSetting and
 * ApplyCameraSetting check for that case; the other members assume a camera is present.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 代表一个相机
    /// </summary>
    public class ZenCamera : StandardOleMarshalObject
    {
        #region Fields (1)

        /// <summary>
        /// This is the device model that every member delegates to. It is null when the object is
        /// built through the public parameterless constructor.
        /// </summary>
        private Camera camera;

        #endregion Fields (1)

        #region Constructors (2)

        /// <summary>
        /// 创建相机实例
        /// </summary>
        public ZenCamera()
        {
        }

        /// <summary>
        /// 创建相机实例
        /// </summary>
        /// <param name="camera">设备模型</param>
        internal ZenCamera(Camera camera)
        {
            this.camera = camera;
        }

        #endregion Constructors
        public string Name
        {
            get
            {
                // With no camera, Name returns an empty string instead of reading the model.
                if (camera != null)
                {
                    return camera.Name;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// 和曝光相关参数
        /// </summary>
        public double ExposureTime
        {
            get
            {
                return camera.ExposureTime;
            }

            set
            {
                // The value goes to the model first. ApplySync then blocks until the hardware
                // reports completion and throws if the apply failed. The setting is flagged as
                // modified only after a successful apply.
                camera.ExposureTime = value;
                ZenDevicesLM.ApplySync(camera);
                if (camera.cameraSetting != null)
                {
                    camera.cameraSetting.SetModified();
                }
            }
        }
        /// <summary>
        /// 和binning Zoom相关的参数
        /// </summary>
        public string Binning
        {
            get
            {
                // BinningEntry is used as a position in the Binnings list. The setter stores
                // CameraItem.Index, so the two must agree for the getter to return the identifier
                // that was set.
                return ((System.Collections.Generic.List<Zenlelio.Micro.Devices.CameraItem>)camera.Binnings)[camera.BinningEntry].Identifier;
            }
            set
            {
                // Identifiers are matched exactly and case-sensitively, and only the first match
                // is applied. An identifier with no match changes nothing and raises no error.
                foreach (CameraItem binning in camera.Binnings)
                {
                    if (binning.Identifier == value)
                    {
                        camera.BinningEntry = binning.Index;
                        ZenDevicesLM.ApplySync(camera);
                        if (camera.cameraSetting != null)
                        {
                            camera.cameraSetting.SetModified();
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 影响图片的大小
        /// </summary>
        public string Frame
        {
            get
            {
                // The frame is formatted with WPF Rect.ToString as x, y, width, height, for
                // example "0,0,1388,1040".
                return camera.FrameRectangle.ToString();
            }
            set
            {
                string[] values = value.Split(',');
                if (values.Length == 4)
                {
                    System.Windows.Rect rectangle = new System.Windows.Rect(Convert.ToDouble(values[0]), Convert.ToDouble(values[1]), Convert.ToDouble(values[2]), Convert.ToDouble(values[3]));
                    camera.FrameRectangle = rectangle;
                    ZenDevicesLM.ApplySync(camera);
                    if (camera.cameraSetting != null)
                    {
                        camera.cameraSetting.SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// 相机
        /// </summary>
        internal Camera Camera
        {
            get
            {
                return camera;
            }
        }

        /// <summary>
        /// 用相机的setting设置
        /// </summary>
        public void SetDefaultSetting()
        {
            // Nothing happens unless a camera is attached and alive. The master camera is reset
            // and waited for first, then any slave camera. If the first reset fails, ExecuteSync
            // throws and the slave is never reset.
            if (camera != null && camera.IsAlive)
            {
                var function = camera.ResetParametersFunction();
                ExecuteSync(function);
                if (camera.slaveCamera != null)
                {
                    function = camera.slaveCamera.ResetParametersFunction();
                    ExecuteSync(function);
                }
                // Both the camera and its setting are flagged as modified, so listeners see the
                // reset.
                camera.SetModified();
                if (camera.cameraSetting != null)
                {
                    camera.cameraSetting.SetModified();
                }
            }
        }

        /// <summary>
        /// Returns the target parameter names in enumeration order. The array is empty when there
        /// is no camera or no parameter group for the camera's component id.
        /// </summary>
        public string[] GetAllParameterNames()
        {
            if (Camera != null)
            {
                var parameters = Camera.TargetParameterGroup.OpenById(Camera.ComponentId);
                if (parameters != null)
                {
                    var names = new string[parameters.Count];
                    int i = 0;
                    foreach (var item in parameters)
                    {
                        names[i] = item.Name;
                        i++;
                    }
                    return names;
                }
            }
            return new string[] { };
        }
        /// <summary>
        /// 读取当前相机的散单信息
        /// </summary>
        /// <returns></returns>
        public ZenCameraSetting ReadCameraSetting()
        {
            // Returns null when there is no camera. The ZenCameraSetting(string) constructor also
            // passes the name to Load. The name is the active setting's name, or empty when the
            // camera has none.
            if (camera != null)
            {
                string name = string.Empty;
                if (camera.cameraSetting != null)
                {
                    name = camera.cameraSetting.Name;
                }
                ZenCameraSetting setting = new ZenCameraSetting(name);
                var targetParameters = camera.TargetParameterGroup.OpenById(camera.ComponentId);
                foreach (var item in targetParameters)
                {
                    // Every target parameter is written into the "Camera 1" section as its current
                    // value. Slave camera values are not copied.
                    setting.Core.SetValue(ZenCameraSetting.cameraSection, item.Name, item.Value);
                }
                return setting;
            }
            return null;
        }

        /// <summary>
        /// 应用相机配置文件
        /// </summary>
        /// <param name="setting"></param>
        public void ApplyCameraSetting(ZenCameraSetting setting)
        {
            if (camera != null)
            {
                // A new CameraSetting is bound to this camera and opened from setting.FullName, so
                // the script setting must already exist at that path. The setting is then applied,
                // and the ActiveCameraSetting change is raised so bound listeners refresh.
                camera.cameraSetting = new CameraSetting();
                camera.cameraSetting.CameraDevice = camera;
                camera.cameraSetting.Open(setting.FullName);
                camera.cameraSetting.Apply();
                camera.RaisePropertyChanged("ActiveCameraSetting");
            }
        }

        /// <summary>
        /// Runs a camera function to completion and shares the pattern of ZenDevicesLM.ApplySync,
        /// but pumps with DoEvents.
        /// </summary>
        internal void ExecuteSync(CameraFunction function)
        {
            function.ExecuteAsync();

            // The loop polls the completion handle every 10 ms and pumps the dispatcher between
            // polls, so a caller on the UI thread does not freeze the dispatcher while it waits.
            while (!((IGetJobHandles)function).GetIsCompleteHandle().WaitOne(10))
            {
                Zenlelio.Micro.Utilities.DispatcherHelper.DoEvents();
            }

            // A recorded cancellation is rethrown as OperationCanceledException, so scripts can
            // catch it separately. Any other error is wrapped in a plain Exception. Both keep the
            // original error as the inner exception.
            if (function.LastError != null)
            {
                if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    throw new OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    throw new Exception(function.LastError.Message, function.LastError);
                }
            }
        }
    }
}
