/*
 * Binds the changer wrapper to the device at location "MTBObjectiveChanger" and adds magnification
 * lookups. A lookup reports 1 when the item is missing, is not an objective, or is not mounted, so
 * a total magnification multiplied by it stays unchanged.
 */
#region using

using Zenlelio.Micro.Devices.Mtb;

#endregion using

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 物镜切换器。
    /// </summary>
    public class ZenObjectiveChanger : ZenChanger
    {
        /// <summary>
        /// 创建<see cref="Core.ZenObjectiveChanger"/>的一个新实例。
        /// </summary>
        public ZenObjectiveChanger()
        {
            this.Changer = Micro.Devices.Microscope.Instance.GetDeviceByLocation("MTBObjectiveChanger") as Changer;
        }

        #region ZenChanger 属性、方法

        /// <summary>
        /// 获取当前设备的放大系数。
        /// </summary>
        public double Magnification
        {
            get
            {
            	
                // The cast yields null for an item that is not an ObjectiveConfiguration, and that
                // case falls through to 1.
                var objective = Changer.CurrentChangerItem as ObjectiveConfiguration;
                if (objective != null && objective.IsMounted)
                {
                    return objective.Magnification;
                }
                return 1;
            }
        }

        /// <summary>
        /// 根据位置获取放大系数。
        /// </summary>
        /// <param name="position">物镜位置。</param>
        /// <returns></returns>
        public double GetMagnificationByPosition(int position)
        {
            // Same fallback to 1, for a position chosen by the caller instead of the current one.
            var objective = Changer.GetChangerItemByPosition(position) as ObjectiveConfiguration;
            if (objective != null && objective.IsMounted)
            {
                return objective.Magnification;
            }
            return 1;
        }
        #endregion
    }
}
