/*
 * Holds one image-pyramid flag in a static field, so every instance and the internal acquisition
 * code read and write the same value. The flag starts enabled.
 */
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 表示采集选项。
    /// </summary>
    public class ZenAcquisitionOptions : StandardOleMarshalObject
    {
        private static bool isImagePyramidEnabled = true;

        /// <summary>
        /// 获取或设置是否启用图像金字塔采集，默认为启用。
        /// </summary>
        public bool IsImagePyramidEnabled
        {
            get { return isImagePyramidEnabled; }
            set { isImagePyramidEnabled = value; }
        }
        /// <summary>
        /// 获取供内部采集使用的图像金字塔设置
        /// </summary>
        internal static bool? IsImagePyramidEnabledCore
        {
            get
            {
                // Wraps the current flag, so the result is never null.
                return new bool?(isImagePyramidEnabled);
            }
        }

    }
}
