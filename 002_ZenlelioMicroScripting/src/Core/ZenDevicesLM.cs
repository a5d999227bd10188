/*
 * Gives scripts access to the light microscope's devices. Each device wrapper is created on first
 * access and then reused, so repeated reads of Stage, Focus and the other properties return the
 * same object. Hardware-setting calls are forwarded to the devices object of ZenWrapperCore. The
 * static ApplySync is the shared wait used by the camera, stage, focus, changer and lamp wrappers:
 * it starts the device's apply function, pumps the dispatcher until it completes, then turns any
 * recorded error into an exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Devices.Cameras;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 直射型光学显微镜的设备接口
    /// </summary>
    public class ZenDevicesLM : StandardOleMarshalObject
    {
        #region Core

        /// <summary>
        /// 获取微镜的核心模块。Core是2009SP2版的设备模块的主类
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), ComVisible(false)]
        public Microscope Core
        {
            get
            {
                // Returns the shared Microscope instance. The attributes hide it from standard
                // editor member lists and from COM.
                return Microscope.Instance;
            }
        }

        #endregion

        #region 直射型光学显微镜

        private ZenStage stage;
        /// <summary>
        /// 载物台
        /// </summary>
        public ZenStage Stage
        {
            get
            {
                // The wrapper looks up its device in its constructor, so that lookup runs once, on
                // first access. A device that appears later is not picked up.
                if (stage == null)
                {
                    stage = new ZenStage();
                }
                return stage;
            }
        }

        private ZenFocus focus;
        /// <summary>
        /// 聚焦器
        /// </summary>
        public ZenFocus Focus
        {
            get
            {
                if (focus == null)
                {
                    focus = new ZenFocus();
                }
                return focus;
            }
        }

        private ZenObjectiveChanger objectiveChanger;
        /// <summary>
        /// 物镜切换器
        /// </summary>
        public ZenObjectiveChanger ObjectiveChanger
        {
            get
            {
                if (objectiveChanger == null)
                {
                    objectiveChanger = new ZenObjectiveChanger();
                }
                return objectiveChanger;
            }
        }

        private ZenReflectorChanger reflector;
        /// <summary>
        /// 反射器切换器。
        /// </summary>
        public ZenReflectorChanger Reflector
        {
            get
            {
                if (reflector == null)
                {
                    reflector = new ZenReflectorChanger();
                }
                return reflector;
            }
        }

        private ZenOptovarChanger optovar;
        /// <summary>
        /// 变倍镜切换器。
        /// </summary>
        public ZenOptovarChanger Optovar
        {
            get
            {
                if (optovar == null)
                {
                    optovar = new ZenOptovarChanger();
                }
                return optovar;
            }
        }

        private ZenLamp lamp;
        /// <summary>
        /// 获取灯
        /// </summary>
        public ZenLamp Lamp
        {
            get
            {
                if (lamp == null)
                {
                    lamp = new ZenLamp();
                }
                return lamp;
            }
        }
        #endregion

        #region 控制硬件设置

        /// <summary>
        /// 获取硬件设置管理器。
        /// </summary>
        public ZenHardwareSettings HardwareSettings
        {
            get
            {
                // Nothing is cached here; each read asks the core wrapper again.
                return ZenWrapperCore.Instance.Devices.HardwareSettings;
            }
        }

        /// <summary>
        /// 应用硬件设置。
        /// </summary>
        /// <param name="hardwareSetting"></param>
        public void ApplyHardwareSetting(ZenHardwareSetting hardwareSetting)
        {
            ZenWrapperCore.Instance.Devices.ApplyHardwareSetting(hardwareSetting);
        }

        /// <summary>
        /// 读取当前的硬件设置
        /// </summary>
        public ZenHardwareSetting ReadHardwareSetting()
        {
            return ZenWrapperCore.Instance.Devices.ReadHardwareSetting();
        }
        #endregion

        #region 内部实现

        /// <summary>
        /// Blocks until a light-path device has applied its pending target values.
        /// </summary>
        internal static void ApplySync(LightPathDevice device)
        {
            // The function is requested with the argument false and started asynchronously.
            var function = device.GetApplyParametersFunction(false);
            function.ExecuteAsync();

            // The loop polls the completion handle every 10 ms and calls SafeDoEvents between
            // polls, so a call made on the UI thread keeps the dispatcher running while the
            // hardware works.
            while (!function.GetIsCompleteHandle().WaitOne(10))
            {
                DispatcherHelper.SafeDoEvents();
            }

            // A recorded cancellation is rethrown as OperationCanceledException, so scripts can
            // catch it apart from other failures. Any other error becomes a plain Exception. Both
            // keep the original error as the inner exception.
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

        #endregion

    }
}
