/*
 * Wraps the stage at location "MTBStage" for scripts, with X and Y handled like the other device
 * wrappers. A target setter may resynchronize the stage, then stores the new target. Apply waits
 * through ZenDevicesLM.ApplySync, or calls the device's own Apply for an automatic motorized
 * stage. MoveTo sets both axes and always waits.
 */
using System.Runtime.InteropServices;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Scripting.Core
{
    public class ZenStage : StandardOleMarshalObject
    {
        #region Fields (1)

        private Stage stage;

        #endregion Fields (1)

        #region Constructors (1)

        /// <summary>
        /// 初始化<see cref="ZenStage"/> 类的新实例
        /// </summary>
        public ZenStage()
        {
            // This is null if no Stage is at that location; the members assume it exists.
            stage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
        }

        #endregion Constructors (1)

        #region Properties (4)

        /// <summary>
        /// 获取X的实际位置
        /// </summary>
        /// <value>X的实际位置</value>
        public double ActualPositionX
        {
            get { return stage.ActualPositionX; }
        }

        /// <summary>
        /// 获取或设置目标X轴位置
        /// </summary>
        /// <value>X轴位置</value>
        public double TargetPositionX
        {
            get { return stage.PositionX; }
            set
            {
                // Only the X pair is compared here, but Resynchronize is called on the whole stage
                // device.
                if (stage.ActualPositionX != stage.PositionX)
                {
                    stage.Resynchronize();
                }

                if (stage.PositionX != value)
                {
                    stage.PositionX = value;
                }
            }
        }

        /// <summary>
        /// 获取Y的实际位置
        /// </summary>
        /// <value>Y的实际位置</value>
        public double ActualPositionY
        {
            get { return stage.ActualPositionY; }
        }

        /// <summary>
        /// 获取或设置目标Y轴位置
        /// </summary>
        /// <value>Y轴位置</value>
        public double TargetPositionY
        {
            get { return stage.PositionY; }
            set
            {
                // Only the Y pair is compared here, but Resynchronize is called on the whole stage
                // device.
                if (stage.ActualPositionY != stage.PositionY)
                {
                    stage.Resynchronize();
                }

                if (stage.PositionY != value)
                {
                    stage.PositionY = value;
                }
            }
        }

        #endregion Properties (4)

        #region Methods (2)

        // Public Methods (2) 

        /// <summary>
        /// 将目标设备的设定应用到实际设备
        /// </summary>
        public void Apply()
        {
            // Same motorization split as ZenFocus.Apply.
            if (stage.Configuration.Motorization != Zenlelio.Micro.Devices.DeviceConfiguration.MotorizationMode.AutomaticMotorized)
            {
                ZenDevicesLM.ApplySync(stage);
            }
            else
            {
                stage.Apply();
            }
        }

        /// <summary>
        /// 移动到指定位置
        /// </summary>
        /// <param name="x">X轴位置</param>
        /// <param name="y">Y轴位置</param>
        public void MoveTo(double x, double y)
        {
            // The stage is resynchronized if either axis is off target.
            if (stage.ActualPositionX != stage.PositionX || stage.ActualPositionY != stage.PositionY)
            {
                stage.Resynchronize();
            }

            // Both axes are written and applied together when either one differs. For example,
            // moving from (100, 200) to (100, 250) writes X=100 and Y=250 and then runs one apply.
            // When both targets already match, nothing is applied, even if the stage has not
            // reached them.
            if (stage.PositionX != x || stage.PositionY != y)
            {
                stage.PositionX = x;
                stage.PositionY = y;
                ZenDevicesLM.ApplySync(stage);
            }
        }

        #endregion Methods (2)
    }
}
