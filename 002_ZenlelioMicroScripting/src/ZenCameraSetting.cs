/*
 * Represents a camera setting file as an InitializationSettingsService, with the primary camera's
 * values in section "Camera 1" and the slave camera's values in "Camera 2". SaveAs, Load and
 * Delete resolve names in the same way. A name without an extension gets CameraSetting.Extension.
 * A name whose folder does not exist is placed under the camera-setting subfolder of My Documents.
 * Instances created without a file name get generated names from a counter shared by all
 * instances. Writing a parameter updates the file contents in memory. When this setting is the
 * active camera's current setting, the value is also pushed to the live camera and waited for
 * through ZenDevicesLM.ApplySync.
 */
using System;
using Zenlelio.Micro.Devices.Cameras;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32;
using System.IO;
using Zenlelio.Micro;
using System.ComponentModel;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// 相机散单
    /// </summary>
    public class ZenCameraSetting : StandardOleMarshalObject
    {
        #region Fields (5)

        /// <summary>
        /// These are the section keys inside the settings file. Every public getter and setter for
        /// the primary camera uses "Camera 1", and the slave variants use "Camera 2".
        /// </summary>
        public const string cameraSection = "Camera 1";
        public const string slaveCameraSection = "Camera 2";
        private Zenlelio.Micro.InitializationSettingsService cameraSetting;
        private string name = string.Empty;
        /// <summary>
        /// The counter is shared by all instances and never reset, so generated names run
        /// CameraSetting1, CameraSetting2 and so on for the life of the process.
        /// </summary>
        private static int unsavedFileNameIndex = 1;

        /// <summary>
        /// This is the cached full path. It stays empty until FullName computes it or SaveAs or
        /// Load sets it.
        /// </summary>
        private string fullName = string.Empty;

        #endregion Fields (5)

        #region Constructors (3)

        /// <summary>
        /// 打开指定名称的相机散单
        /// </summary>
        public ZenCameraSetting(string name)
        {
            this.cameraSetting = new InitializationSettingsService();
            this.name = name;
            // The name is passed to Load unchanged, without the extension and folder resolution
            // that the public Load method applies.
            this.cameraSetting.Load(name, false);
        }

        /// <summary>
        /// 使用空默认值创建相机散单,保存时需要指定名称
        /// </summary>
        public ZenCameraSetting()
        {
            this.cameraSetting = new InitializationSettingsService();
            // The constructor takes the next generated name. For example, the first instance built
            // this way is "CameraSetting1", and the counter moves on to 2.
            this.name = "CameraSetting" + unsavedFileNameIndex;
            unsavedFileNameIndex++;
            this.cameraSetting.Load(name, false);
        }

        /// <summary>
        /// 根据相机配置文件创建实例
        /// </summary>
        /// <param name="cameraSetting"></param>
        internal ZenCameraSetting(InitializationSettingsService cameraSetting)
        {
            // Existing settings are wrapped without loading anything. The generated name still
            // uses up a counter value.
            this.cameraSetting = cameraSetting;
            this.name = "CameraSetting" + unsavedFileNameIndex;
            unsavedFileNameIndex++;
        }

        /// <summary>
        /// 根据相机配置文件创建实例
        /// </summary>
        /// <param name="cameraSetting"></param>
        /// <param name="name"></param>
        internal ZenCameraSetting(InitializationSettingsService cameraSetting, string name)
        {
            // ZenCameraSettings lookups use this constructor to wrap a known document's settings
            // under that document's name.
            this.cameraSetting = cameraSetting;
            this.name = name;
        }

        #endregion Constructors (3)

        #region Properties (3)

        /// <summary>
        /// 相机散单名称
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// 完整的文件路径
        /// </summary>
        public string FullName
        {
            get
            {
                // The path is computed once, from the name at the first read, and then cached.
                // Unlike SaveAs, no extension is added here, so the name must already carry one
                // for this path to point at a saved file.
                if (string.IsNullOrEmpty(fullName))
                {
                    string docFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                    fullName = Path.Combine(docFolder, CameraSettingCollection.SubFolder, name);
                }
                return fullName;
            }
        }

        /// <summary>
        /// 对应Zen 2009 SP2的的散单模型
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), ComVisible(false)]
        public InitializationSettingsService Core
        {
            get { return this.cameraSetting; }
        }

        #endregion Properties (3)

        #region Methods (7)

        // Public Methods (6) 

        /// <summary>
        /// 覆盖当前相机散单
        /// </summary>
        public void Save()
        {
            // Saves under the current name, which SaveAs resolves again; the cached fullName is
            // not reused.
            SaveAs(name);
        }

        /// <summary>
        /// 将数据保存到指定位置
        /// </summary>
        /// <param name="fileName">散单名称</param>
        public void SaveAs(string fileName)
        {
            // Example: "Blue" gets the setting extension. Its folder part is empty, and
            // Directory.Exists("") is false, so the file goes to My Documents, subfolder, "Blue"
            // plus the extension. A full path whose folder exists is used as is. A rooted path
            // whose folder is missing comes back unchanged from Path.Combine.
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, CameraSetting.Extension);
            }
            string folder = null;
            folder = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(folder))
            {
                folder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(folder, CameraSettingCollection.SubFolder, fileName);
            }
            // The name and fullName change only after Save returns, so a save that throws leaves
            // them as they were.
            cameraSetting.Save(fileName);
            name = Path.GetFileName(fileName);
            this.fullName = fileName;
        }

        /// <summary>
        /// 从指定文件中载入数据
        /// </summary>
        /// <param name="fileName">散单名称</param>
        public void Load(string fileName)
        {
            // The file name is resolved as in SaveAs. Then the settings object is replaced by a
            // newly loaded one, so a Core reference taken earlier keeps the old data.
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, CameraSetting.Extension);
            }
            string folder = null;
            folder = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(folder))
            {
                folder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(folder, CameraSettingCollection.SubFolder, fileName);
            }
            this.cameraSetting = new InitializationSettingsService();
            this.cameraSetting.Load(fileName, false);
            this.name = Path.GetFileName(fileName);
            this.fullName = fileName;
        }

        /// <summary>
        /// 重命名相机散单
        /// </summary>
        /// <param name="newFileName">包含后缀</param>
        public void Rename(string newFileName)
        {
            // The file under the current name is deleted before the in-memory settings are written
            // under the new name. If SaveAs throws, the old file is already gone.
            Delete();
            SaveAs(newFileName);
        }

        /// <summary>
        /// 删除相机散单
        /// </summary>
        public void Delete()
        {
            // The path is resolved from name, not from fullName, using the same rules as SaveAs.
            string fileName = string.Empty;
            fileName = name;
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, CameraSetting.Extension);
            }
            string folder = null;
            folder = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(folder))
            {
                folder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(folder, CameraSettingCollection.SubFolder, fileName);
            }
            // This is a shell delete with no confirmation and no error dialog. The allow-undo flag
            // sends the file to the recycle bin instead of erasing it.
            var fileDelete = new ShellFileOperation
            {
                From = fileName,
                FileOperation =
                    FileOperation.Delete,
                FileOperationFlags =
                    FileOperationFlags.Silent |
                    FileOperationFlags.NoConfirmation |
                    FileOperationFlags.AllowUndo |
                    FileOperationFlags.NoConfirmMakingDirectory |
                    FileOperationFlags.NoErrorUI
            };
            fileDelete.Execute();
        }

        /// <summary>
        /// cameraSetting中是否包含指定的参数
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public bool HasParameter(string parameterName)
        {
            // Only the primary camera section is checked.
            return this.Core.HasValue(cameraSection, parameterName);
        }

        /// <summary>
        /// 设置参数的值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数数值</param>
        public void SetParameter(string parameterName, object value)
        {
            SetParameterInternal(parameterName, value, cameraSection);
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <returns></returns>
        public string GetParameter(string parameterName)
        {
            // An empty string comes back both for a missing parameter and for one stored as empty.
            // HasParameter tells the two cases apart.
            if (cameraSetting.HasValue(cameraSection, parameterName))
            {
                return cameraSetting.GetValue(cameraSection, parameterName, string.Empty);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 设置从相机的参数值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        public void SetParameterForSlaveCamera(string parameterName, object value)
        {
            SetParameterInternal(parameterName, value, slaveCameraSection);
        }
        /// <summary>
        /// 设置从相机的参数信息
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <returns></returns>
        public string GetParameterFromSlaveCamera(string parameterName)
        {
            if (cameraSetting != null)
            {
                if (cameraSetting.HasValue(slaveCameraSection, parameterName))
                {
                    return cameraSetting.GetValue(slaveCameraSection, parameterName, string.Empty);
                }
                else
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }
        #endregion Methods (7)

        #region Private Methods (2)

        /// <summary>
        /// A null value removes the key. Any other value is stored as Convert.ToString text. The
        /// value is then pushed live only when the active camera's setting has the same name as
        /// this one. This happens for either section and always targets the active camera's own
        /// parameters.
        /// </summary>
        private void SetParameterInternal(string parameterName, object value, string section)
        {
            try
            {
                if (value == null)
                {
                    cameraSetting.ClearValue(section, parameterName);
                }
                else
                {
                    cameraSetting.SetValue(section, parameterName, Convert.ToString(value));
                }
                //判断是否是当前的相机散单，若是则实时的设置相机
                if (ZenWrapperLM.Instance.Acquisition.ActiveCamera.Camera.cameraSetting != null)
                {
                    if (ZenWrapperLM.Instance.Acquisition.ActiveCamera.Camera.cameraSetting.Name == name)
                    {
                        Camera activeCamera = ZenWrapperLM.Instance.Acquisition.ActiveCamera.Camera;

                        var parameter = activeCamera.TargetParameterGroup.Find(activeCamera.ComponentId, parameterName);
                        // Parameters whose names contain a dot, and read-only parameters, are not
                        // pushed. The runtime type of the value picks the SetValue overload. For
                        // example, 2.5 uses the double overload, 3 uses the int overload, and
                        // other types are sent as text.
                        if (parameter != null && !parameter.Name.Contains(".") && !parameter.IsReadOnly)
                        {
                            if (value is double)
                            {
                                parameter.SetValue((double)value);
                            }
                            else if (value is bool)
                            {
                                parameter.SetValue((bool)value);
                            }
                            else if (value is int)
                            {
                                parameter.SetValue((int)value);
                            }
                            else
                            {
                                parameter.SetValue(value.ToString());
                            }

                            // This blocks until the camera has applied the change and throws if
                            // the apply failed.
                            ZenDevicesLM.ApplySync(activeCamera);
                        }
                        else
                        {
                            if (parameter != null && parameter.IsReadOnly)
                            {
                                throw new ArgumentException("Parameter '" + parameterName + "' is readonly.");
                            }
                            throw new ArgumentException("Parameter '" + parameterName + "' not exist.");
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                // Every ArgumentException raised here, including the "not exist" one above,
                // reaches the caller with the "is readonly" message. Other exceptions, such as
                // apply failures, pass through unchanged.
                throw new ArgumentException("Parameter '" + parameterName + "' is readonly.");
            }
        }

        #endregion Private Methods (2)

    }
}
