/*
 * Binds the changer wrapper to the device at location "MTBReflectorChanger". Positions, names and
 * Apply come unchanged from ZenChanger.
 */
#region using

using Zenlelio.Micro.Devices.Mtb;

#endregion using

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 反射器切换器。
    /// </summary>
    public class ZenReflectorChanger : ZenChanger
    {
        /// <summary>
        /// 创建<see cref="Core.ZenReflectorChanger"/>的一个新实例
        /// </summary>
        public ZenReflectorChanger()
        {
            this.Changer = Micro.Devices.Microscope.Instance.GetDeviceByLocation("MTBReflectorChanger") as Changer;
        }
    }
}
