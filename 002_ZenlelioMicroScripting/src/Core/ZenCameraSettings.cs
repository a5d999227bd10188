/*
 * Exposes the application's "CameraSetting" document category to scripts as a collection. Add
 * saves the script setting to disk and registers a CameraSetting document opened from that file.
 * Lookups scan the category and wrap a matching document's settings in a new ZenCameraSetting, so
 * each call returns a new object over that document's settings. Delete works on the file, through
 * the setting itself.
 */
using System.Runtime.InteropServices;
using Zenlelio.Micro.Devices.Cameras;
using System.IO;
using Zenlelio.Micro.Scripting;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// 相机散单的集合
    /// </summary>
    public class ZenCameraSettings : StandardOleMarshalObject
    {
        /// <summary>
        /// 已知的相机散单的数量
        /// </summary>
        public int Count
        {
            get
            {
                return ApplicationDocumentManager.Instance.Categories["CameraSetting"].Count;
            }
        }

        /// <summary>
        /// 将指定的相机散单添加到集合中
        /// </summary>
        /// <param name="cameraSetting">一配置</param>
        public void Add(ZenCameraSetting cameraSetting)
        {
            // Save runs first so that FullName points at a written file before the document opens
            // it.
            cameraSetting.Save();
            CameraSetting setting = new CameraSetting();
            setting.Open(cameraSetting.FullName);
            ApplicationDocumentManager.Instance.Categories["CameraSetting"].Add(setting);
        }

        /// <summary>
        /// 指定的相机散单是否已知
        /// </summary>
        /// <param name="cameraSetting">相机散单</param>
        /// <returns></returns>
        public bool Contains(ZenCameraSetting cameraSetting)
        {
            foreach (CameraSetting setting in ApplicationDocumentManager.Instance.Categories["CameraSetting"])
            {
                // Only file names are compared, exactly and case-sensitively. A setting whose Name
                // has no extension does not match a file that has one.
                if (Path.GetFileName(setting.FileName) == cameraSetting.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 根据名称查找相机散单
        /// </summary>
        /// <param name="name">相机散单名称</param>
        /// <returns></returns>
        public ZenCameraSetting GetByName(string name)
        {
            // The name matches with or without the extension. For example, "Blue" finds a document
            // named "Blue" or "Blue" plus the extension. The first match wins, and null is
            // returned when nothing matches.
            string nameWithExtension = name + CameraSetting.Extension;
            foreach (CameraSetting setting in ApplicationDocumentManager.Instance.Categories["CameraSetting"])
            {
                if (setting.Name == name || setting.Name == nameWithExtension)
                {
                    return new ZenCameraSetting(setting.SettingsToSave, setting.Name);
                }
            }
            return null;
        }

        /// <summary>
        /// 根据一个完整的FileName字段找到对应的
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public ZenCameraSetting GetByFileName(string fileName)
        {
            foreach (CameraSetting setting in ApplicationDocumentManager.Instance.Categories["CameraSetting"])
            {
                // The full path is compared as an exact, case-sensitive string, with no
                // normalization.
                if (setting.FileName == fileName)
                {
                    return new ZenCameraSetting(setting.SettingsToSave, setting.Name);
                }
            }
            return null;
        }

        /// <summary>
        /// 删除指定的相机散单
        /// </summary>
        /// <param name="cameraSetting">一配置</param>
        public void Delete(ZenCameraSetting cameraSetting)
        {
            // Delegates to ZenCameraSetting.Delete, which resolves the file from the setting's
            // name.
            cameraSetting.Delete();
        }
    }
}
