/*
 * Wraps the focus drive and the position changers for scripts. Both follow a target/actual
 * pattern. Setting TargetPosition resynchronizes the device when its target and actual values
 * differ. The new target is stored only if it changed, and nothing moves until Apply. Apply waits
 * through ZenDevicesLM.ApplySync unless the device is configured as automatic motorized, in which
 * case the device's own Apply is called. ZenChanger receives its device from derived classes
 * through the protected Changer property.
 */
using System.Runtime.InteropServices;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 焦距设备
    /// </summary>
    public class ZenFocus : StandardOleMarshalObject
    {
        #region Fields (1)

        private Focus focus;

        #endregion Fields (1)

        #region Constructors (1)

        /// <summary>
        /// 初始化<see cref="Core.ZenFocus"/>的一个新实例
        /// </summary>
        public ZenFocus()
        {
            // The device is found by location. If it is missing or not a Focus this is null, and
            // the members assume it was found.
            focus = Microscope.Instance.GetDeviceByLocation("MTBFocus") as Focus;
        }

        #endregion Constructors (1)

        #region Properties (2)

        /// <summary>
        /// 获取焦距的实际位置
        /// </summary>
        /// <value>焦距的实际位置</value>
        public double ActualPosition
        {
            get { return focus.ActualPosition; }
        }

        /// <summary>
        /// 获取或设置目标焦距位置
        /// </summary>
        /// <value>Z轴位置</value>
        public double TargetPosition
        {
            get { return focus.Position; }
            set
            {
                // The comparison is an exact double comparison, so any difference between target
                // and actual, even from rounding, triggers Resynchronize before the new value is
                // compared.
                if (focus.ActualPosition != focus.Position)
                {
                    focus.Resynchronize();
                }

                if (focus.Position != value)
                {
                    // Only the target is stored here; the hardware moves on Apply.
                    focus.Position = value;
                }
            }
        }

        #endregion Properties (2)

        #region Methods (2)

        // Public Methods (2) 

        /// <summary>
        /// 将目标设备的设定应用到实际设备
        /// </summary>
        public void Apply()
        {
            // A device that is not automatic motorized goes through ApplySync, which pumps the
            // dispatcher until done and throws on failure. An automatic motorized device has its
            // own Apply called directly.
            if (focus.Configuration.Motorization != Devices.DeviceConfiguration.MotorizationMode.AutomaticMotorized)
            {
                ZenDevicesLM.ApplySync(focus);
            }
            else
            {
                focus.Apply();
            }
        }

        /// <summary>
        /// 移动到指定位置
        /// </summary>
        /// <param name="focusPosition">焦距位置</param>
        public void MoveTo(double focusPosition)
        {
            // MoveTo uses the same resync-then-compare step as TargetPosition, but it always
            // applies through ApplySync, whatever the motorization. When the target already equals
            // focusPosition, nothing is applied, even if the actual position differs.
            if (focus.ActualPosition != focus.Position)
            {
                focus.Resynchronize();
            }

            if (focus.Position != focusPosition)
            {
                focus.Position = focusPosition;
                ZenDevicesLM.ApplySync(focus);
            }
        }

        #endregion Methods (2)
    }

    /// <summary>
    /// The parameterless constructor leaves changer null, so a derived constructor must assign
    /// Changer before any member is used.
    /// </summary>
    public class ZenChanger : StandardOleMarshalObject
    {
        #region Fields

        private Changer changer;

        #endregion

        #region Constructors

        /// <summary>
        /// 创建Changer的派生类的实例。
        /// </summary>
        public ZenChanger()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// 机器人位置指定器的实际位置.
        /// </summary>
        public int ActualPosition
        {
            get
            {
                return this.changer.ActualPosition;
            }
        }

        /// <summary>
        /// 获取或设置机器人位置指定器的目标位置.
        /// </summary>
        public int TargetPosition
        {
            get
            {
                return this.changer.Position;
            }
            set
            {
                // Same pattern as the focus: resynchronize on a mismatch, then store the new
                // target only if it changed.
                if (this.changer.ActualPosition != this.changer.Position)
                {
                    this.changer.Resynchronize();
                }
                if (this.changer.Position != value)
                {
                    this.changer.Position = value;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// 从目标位置更新到实际位置 
        /// </summary>
        public void Apply()
        {
            if (this.changer.Configuration.Motorization != Zenlelio.Micro.Devices.DeviceConfiguration.MotorizationMode.AutomaticMotorized)
            {
                ZenDevicesLM.ApplySync(this.changer);
            }
            else
            {
                this.changer.Apply();
            }
        }
        /// <summary>
        /// 当前位置上已安装元件的名字
        /// </summary>
        public string ActualPositionName
        {
            get
            {
                var item = this.changer.CurrentChangerItem;
                // An empty string comes back when no item is at the current position or the item
                // there is not mounted.
                if (item != null && item.IsMounted)
                {
                    return item.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        protected Changer Changer
        {
            get { return this.changer; }
            set { this.changer = value; }
        }

        /// <summary>
        /// 根据位置获取名称
        /// </summary>
        /// <param name="position">镜头position，0，1，2，3</param>
        /// <returns>元件名称</returns>
        public string GetNameByPosition(int position)
        {
            // Unlike ActualPositionName, this does not check IsMounted, so it can return the
            // configured name of an unmounted slot.
            ChangerElementConfiguration item = this.changer.GetChangerItemByPosition(position);
            return item.Name;
        }

        #endregion
    }
}
