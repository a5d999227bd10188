/*
 * Wraps the microscope's lamp for scripts; the lamp is found by device type. Target intensity and
 * target mode follow the target/actual pattern of the other device wrappers. A setter may
 * resynchronize the lamp, then stores the new target, and Apply sends it through
 * ZenDevicesLM.ApplySync and waits. Modes are converted between the device enumeration and the
 * scripting enumeration.
 */
using Zenlelio.Micro.Devices.Mtb;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Enumerations;
namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 光源
    /// </summary>
    public class ZenLamp : StandardOleMarshalObject
    {
        #region Fields (1)

        private Lamp lamp;

        #endregion Fields (1)

        #region Constructors (1)

        /// <summary>
        /// 创建<see cref="Core.ZenLamp"/>的一个新实例
        /// </summary>
        public ZenLamp()
        {
            // lamp stays null when there is no microscope instance or no Lamp device.
            if (Micro.Devices.Microscope.Instance != null)
            {
                lamp = Micro.Devices.Microscope.Instance.GetDeviceByType(typeof(Lamp)) as Lamp;
            }
        }

        #endregion Constructors (1)

        #region Properties (4)

        /// <summary>
        /// 获取光源的实际强度
        /// </summary>
        /// <value>光源的实际强度</value>
        public double ActualIntensity
        {
            get { return lamp.ActualIntensity; }
        }

        /// <summary>
        /// 获取或设置光源的目标强度
        /// </summary>
        /// <value>光源的目标强度</value>
        public double TargetIntensity
        {
            get { return lamp.Intensity; }
            set
            {
                // The lamp is resynchronized when target and actual intensity differ. Assigning a
                // value equal to the current target then changes nothing.
                if (this.lamp.ActualIntensity != this.lamp.Intensity)
                {
                    this.lamp.Resynchronize();
                }

                if (lamp.Intensity != value)
                {
                    lamp.Intensity = value;
                }
            }
        }

        /// <summary>
        /// 获取或设置光源的模式，主要是荧光和透射的选择
        /// </summary>
        public ZenLampMode TargetMode
        {
            get
            {
                return GeneratedScriptingEnumConverterLM.ToScriptingEnum(lamp.LampMode);
            }
            set
            {
                // Only the mode pair is compared here, but Resynchronize is called on the whole
                // lamp device.
                if (this.lamp.ActualLampMode != this.lamp.LampMode)
                {
                    this.lamp.Resynchronize();
                }

                // The scripting value is converted once for the comparison and again for the
                // assignment.
                if (GeneratedScriptingEnumConverterLM.ToBaseEnum(value) != lamp.LampMode)
                {
                    lamp.LampMode = GeneratedScriptingEnumConverterLM.ToBaseEnum(value);
                }
            }
        }

        /// <summary>
        /// 从实物上获取的光源模式
        /// </summary>
        public ZenLampMode ActualMode
        {
            get
            {
                return GeneratedScriptingEnumConverterLM.ToScriptingEnum(lamp.ActualLampMode);
            }
        }

        #endregion Properties (4)

        #region Methods (1)

        // Public Methods (1) 
        /// <summary>
        /// 将光源设备的设定应用到实际设备
        /// </summary>
        public void Apply()
        {
            // Unlike stage, focus and changers, there is no motorization check here; Apply always
            // blocks in ApplySync.
            ZenDevicesLM.ApplySync(lamp);
        }

        #endregion Methods (1)
    }
}
