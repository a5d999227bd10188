/*
 * Binds the changer wrapper to the device at location "MTBOptovarChanger" and adds magnification
 * lookups. A lookup reports 1 when the item is missing, is not an optovar, or is not mounted, so a
 * product of magnifications stays unchanged.
 */
#region using

using Zenlelio.Micro.Devices.Mtb;

#endregion using

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 变倍镜头切换器。
    /// </summary>
    public class ZenOptovarChanger : ZenChanger
    {
        /// <summary>
        /// 创建<see cref="Core.ZenOptovarChanger"/>的一个新实例。
        /// </summary>
        public ZenOptovarChanger()
        {
            this.Changer = Micro.Devices.Microscope.Instance.GetDeviceByLocation("MTBOptovarChanger") as Changer;
        }

        #region ZenChanger 属性、方法

        /// <summary>
        /// 获取当前设备的放大系数。
        /// </summary>
        public double Magnification
        {
            get
            {
                // The cast yields null for an item that is not an OptovarConfiguration, and that
                // case falls through to 1.
                var optovar = this.Changer.CurrentChangerItem as OptovarConfiguration;
                if (optovar != null && optovar.IsMounted)
                {
                    return optovar.Magnification;
                }
                return 1;
            }
        }

        /// <summary>
        /// 根据位置获取放大系数。
        /// </summary>
        /// <param name="position">变倍镜位置。</param>
        /// <returns></returns>
        public double GetMagnificationByPosition(int position)
        {
            // Same fallback to 1, for a position chosen by the caller instead of the current one.
            var optovar = this.Changer.GetChangerItemByPosition(position) as OptovarConfiguration;
            if (optovar != null && optovar.IsMounted)
            {
                return optovar.Magnification;
            }
            return 1;
        }
        #endregion
    }
}
