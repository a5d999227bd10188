/*
 * Exposes the application's hardware-setting documents to scripts. ZenHardwareSettings reads and
 * edits the HardwareSettings category of the application document manager. ZenHardwareSetting
 * wraps a single HardwareSetting and handles file placement, component activation and parameter
 * values. SaveAs, Load and Rename share one path rule: a missing extension gets
 * HardwareSetting.Extension, and a path whose directory does not exist is placed under the roaming
 * documents folder's hardware-settings subfolder. Load, LoadFromImage and the name lookups that
 * fall back to Load all end by making the setting active, which goes through ActiveHardwareSetting
 * and may add it to the category.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Scripting.Enumerations;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Represents the current hardware setting.
    /// </summary>
    public class ZenHardwareSettings : StandardOleMarshalObject
    {

        /// <summary>
        /// The number of hardware settings.
        /// </summary>
        public int Count
        {
            // Counts the entries of the hardware-settings category, the same collection that
            // Contains and the lookups below search.
            get { return ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].Count; }
        }

        /// <summary>
        /// Get/Set the current hardware setting.
        /// </summary>
        public ZenHardwareSetting ActiveHardwareSetting
        {
            get
            {
                // Each read builds a new wrapper, so two reads give different wrapper objects over
                // the same core; null comes back when the current item is not a HardwareSetting.
                HardwareSetting zenKernelHardwareSetting = ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].CurrentItem as HardwareSetting;
                return zenKernelHardwareSetting != null ? new ZenHardwareSetting(zenKernelHardwareSetting) : null;
            }
            set
            {
                // Both branches end by making value.Core the current item; a setting not yet known
                // by its file name is first offered to Add.
                if ( Contains( value ) )
                    ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].CurrentItem = value.Core;
                else
                {
                    Add( value );
                    ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].CurrentItem = value.Core;
                }
            }
        }

        /// <summary>
        /// To add a hardware setting.
        /// </summary>
        /// <param name="hardwareSetting"></param>
        public void Add(ZenHardwareSetting hardwareSetting )
        {
            // A disposed core is not added, and no error is raised in that case.
            if( !hardwareSetting.Core.IsDisposed )
                ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].Add( hardwareSetting.Core );
        }

        /// <summary>
        /// To check if a hardware setting exists.
        /// </summary>
        /// <param name="hardwareSetting"></param>
        /// <returns></returns>
        public bool Contains(ZenHardwareSetting hardwareSetting )
        {
            foreach ( HardwareSetting setting in ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings] )
            {
                // Identity is the file name only: two distinct settings with the same FileName
                // count as one, and two settings whose FileName values are both null match each
                // other.
                if ( setting.FileName == hardwareSetting.Core.FileName )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// To get a hardware setting by its storage name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ZenHardwareSetting GetByName( string name )
        {
            // A name is accepted with or without the extension, e.g. "Live" matches an entry named
            // "Live" or "Live" plus HardwareSetting.Extension; the first match in category order
            // wins.
            string sNameWithFileExt = name + HardwareSetting.Extension;
            foreach ( HardwareSetting setting in ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings] )
            {
                if ( setting.Name == name )
                    return new ZenHardwareSetting( setting );
                else if ( setting.Name == sNameWithFileExt )
                    return new ZenHardwareSetting( setting );
            }
            // With no match, a new wrapper is loaded from disk through Load, which also makes it
            // the active hardware setting.
            ZenHardwareSetting zenKernelHardwareSetting = new ZenHardwareSetting();
            zenKernelHardwareSetting.Load( name );
            return zenKernelHardwareSetting;
        }

        /// <summary>
        /// To get a hardware setting by its storage fileName.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public ZenHardwareSetting GetByFileName(string fileName)
        {
            foreach (HardwareSetting setting in ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings])
            {
                if (setting.FileName == fileName)
                    return new ZenHardwareSetting(setting);
            }
            // Same fallback as GetByName: loading from disk also activates the setting.
            ZenHardwareSetting zenKernelHardwareSetting = new ZenHardwareSetting();
            zenKernelHardwareSetting.Load(fileName);
            return zenKernelHardwareSetting;
        }

        /// <summary>
        /// Delete the hardware setting from the disk.
        /// </summary>
        /// <param name="setting">The setting to delete.</param>
        public void Delete(ZenHardwareSetting setting)
        {
            // Forwards to the setting's own Delete, which deletes its file through Core.
            setting.Delete();
        }
    }

    /// <summary>
    /// Represents one hardware setting.
    /// </summary>
    public class ZenHardwareSetting : StandardOleMarshalObject
    {
        /// <summary>
        /// The wrapped core; Load and LoadFromImage replace it, and Core recreates it when it is
        /// null.
        /// </summary>
        private HardwareSetting hardwareSetting;

        /// <summary>
        /// Creates an empty hardware setting.
        /// </summary>
        public ZenHardwareSetting()
        {
            hardwareSetting = new HardwareSetting();
        }

        /// <summary>
        /// Creates a hardware setting from a zen kernel hardware setting.
        /// </summary>
        /// <param name="hardwareSetting">a zen hardware setting.</param>
        public ZenHardwareSetting(HardwareSetting hardwareSetting)
        {
            this.hardwareSetting = hardwareSetting;
        }

        /// <summary>
        /// Creates a hardware setting from a fileName.
        /// </summary>
        /// <param name="fileName">The filename of the hardware setting file.</param>
        public ZenHardwareSetting( string fileName )
        {
            // Opens the given path as is: unlike Load, no extension or folder resolution happens
            // and the setting is not made active.
            hardwareSetting = new HardwareSetting();
            hardwareSetting.Open( fileName );
        }

        /// <summary>
        /// Returns the hardware setting name.
        /// </summary>
        public string Name
        {
            get
            {
                // Returns an empty string instead of null when no core is held.
                return hardwareSetting != null ? hardwareSetting.Name : String.Empty;
            }
        }

        internal HardwareSetting Core
        {
            get
            {
                // Creates an empty core on demand, so callers that go through Core never get null.
                if ( hardwareSetting == null )
                    hardwareSetting = new HardwareSetting();

                return hardwareSetting;
            }
        }

        /// <summary>
        /// Saves the hardware setting.
        /// </summary>
        public void Save()
        {
            // FileInfo serves as the sign that the setting has been stored before. An unstored
            // setting goes to SaveAs with the fixed name, which has no directory and so lands in
            // the documents hardware-settings subfolder.
            if (hardwareSetting.FileInfo != null)
            {
                hardwareSetting.Save();
            }
            else
            {
                SaveAs( "HardwareSetting" + HardwareSetting.Extension );
            }
        }

        /// <summary>
        /// Stores the hardware setting into the filesystem.
        /// If the directory of the file name does not exist, the file is stored in the hardware settings subfolder of the documents folder.
        /// The file name can be specified using full windows path (e.g.: C:\_Data\Test.czhs).
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveAs( string fileName )
        {
            var ext = System.IO.Path.GetExtension( fileName );
            if ( string.IsNullOrEmpty( ext ) )
                fileName = System.IO.Path.ChangeExtension( fileName, HardwareSetting.Extension );

            string yourDirectory = null;
            yourDirectory = System.IO.Path.GetDirectoryName( fileName );
            // Example: "Test" plus the extension has an empty directory part, which
            // Directory.Exists rejects, so the file goes to the roaming documents folder under
            // HardwareSettingCollection.SubFolder.
            if ( !Directory.Exists( yourDirectory ))
            {
                yourDirectory = ApplicationEnvironment.Instance.GetFolderPath( SpecialFolder.DocumentsFolderRoaming );
                fileName = System.IO.Path.Combine( yourDirectory, HardwareSettingCollection.SubFolder, fileName );
            }

            this.Core.SaveAs( fileName );
        }

        /// <summary>
        /// Loads the hardware setting stored in the metadata of an image, saves it and makes it the active hardware setting.
        /// </summary>
        /// <param name="image">The image that has the HardwareSetting in its metadata.</param>
        public void LoadFromImage( ZenImage image )
        {
            // Without hardware-setting storage in the image metadata, the call does nothing and
            // raises no error.
            if ( image.Core.Metadata.HasHardwareSettingStorage )
            {
                IXStorage storage = image.Core.Metadata.HardwareSettingStorage;
                // A fresh core is made before LoadFromXml, so the storage is read into an empty
                // setting rather than over the previous one.
                hardwareSetting = new HardwareSetting();
                Core.LoadFromXml( storage );
                // The name has neither a directory nor an extension, so SaveAs adds the extension
                // and stores the file in the documents subfolder. Saving comes before activation
                // because the active-setting setter identifies settings by FileName.
                SaveAs( Path.GetFileNameWithoutExtension( image.Core.FileName ) + "_HardwareSetting" );
                ZenWrapperCore.Instance.Devices.HardwareSettings.ActiveHardwareSetting = this;
            }
        }

        /// <summary>
        /// Loads the given file into this hardware setting.
        /// The file name can be specified using full windows path (e.g.: C:\_Data\Test.czhs) or a simple filename (Test.czhs).
        /// In that case the file is searched in the hardware settings subfolder of the documents folder.
        /// </summary>
        /// <param name="fileName"></param>
        public void Load( string fileName )
        {
            var ext = System.IO.Path.GetExtension( fileName );
            if ( string.IsNullOrEmpty( ext ) )
                fileName = System.IO.Path.ChangeExtension( fileName, HardwareSetting.Extension );

            string yourDirectory = null;
            yourDirectory = System.IO.Path.GetDirectoryName( fileName );
            // Same resolution as SaveAs, so a bare "Test" is looked for as Test plus the extension
            // in the documents hardware-settings subfolder.
            if ( !Directory.Exists( yourDirectory ) )
            {
                yourDirectory = ApplicationEnvironment.Instance.GetFolderPath( SpecialFolder.DocumentsFolderRoaming );
                fileName = System.IO.Path.Combine( yourDirectory, HardwareSettingCollection.SubFolder, fileName );
            }

            bool bHardwareSettingloaded = false;
            // Looks for an already open setting whose Name equals the resolved file name with
            // extension. The loop does not stop at a hit, so with several matches the last one is
            // used.
            foreach(HardwareSetting setting in ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings])
            {
                if(setting.Name==System.IO.Path.GetFileName(fileName))
                {
                    hardwareSetting = setting;
                    bHardwareSettingloaded = true;
                }
            }
            // Only when no open setting matched is the file read from disk into a new core.
            if (!bHardwareSettingloaded)
            {
                hardwareSetting = new HardwareSetting();
                Core.Open(fileName);
            }
            // Activation goes through the setter, which adds the setting to the category when no
            // entry shares its file name.
            ZenWrapperCore.Instance.Devices.HardwareSettings.ActiveHardwareSetting = this;
        }

        /// <summary>
        /// Renames the hardware setting. If stored in the filesystem the underlying file name will be changed.
        /// </summary>
        /// <param name="newFileName"></param>
        public void Rename( string newFileName )
        {
            // A setting that was never stored has no file to rename, so it is simply saved under
            // the new name.
            if ( hardwareSetting.FileInfo == null )
                SaveAs( newFileName );
            else
            {
                var ext = System.IO.Path.GetExtension( newFileName );
                if ( string.IsNullOrEmpty( ext ) )
                    newFileName = System.IO.Path.ChangeExtension( newFileName, HardwareSetting.Extension );

                string yourDirectory = null;
                yourDirectory = System.IO.Path.GetDirectoryName( newFileName );
                if ( !Directory.Exists( yourDirectory ) )
                {
                    yourDirectory = ApplicationEnvironment.Instance.GetFolderPath( SpecialFolder.DocumentsFolderRoaming );
                    newFileName = System.IO.Path.Combine( yourDirectory, HardwareSettingCollection.SubFolder, newFileName );
                }

                // The path is resolved as in SaveAs, then the file is renamed and Name is set to
                // the file name with extension, e.g. "New" becomes "New" plus
                // HardwareSetting.Extension.
                hardwareSetting.RenameFile( newFileName );
                hardwareSetting.Name = System.IO.Path.GetFileName( newFileName );
            }
        }

        /// <summary>
        /// Returns all component ids in the Hardware Setting.
        /// </summary>
        /// <returns>All component ids in the Hardware Setting.</returns>
        public string[] GetAllComponentIds()
        {
            // Returns null, not an empty array, when there is no core or no collections; ids
            // follow ParameterCollections order and are converted with ToString.
            if ((hardwareSetting != null) && (hardwareSetting.ParameterCollections != null))
            {
                string[] result = new string[hardwareSetting.ParameterCollections.Count];
                for (int index = 0; index < hardwareSetting.ParameterCollections.Count; ++index)
                {
                    result[index] = hardwareSetting.ParameterCollections[index].Id.ToString();
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns all parameters of a component.
        /// </summary>
        /// <param name="componentId">The id of the component.</param>
        /// <returns></returns>
        public string[] GetAllParameterNames(string componentId)
        {
            var id = new ComponentId(componentId);
            var parameters = hardwareSetting.Find(id);

            // A component with no parameter collection gives an empty array, unlike
            // GetAllComponentIds, which returns null.
            if (parameters != null)
            {
                var items = new string[parameters.Count];
                int i = 0;

                foreach (var parameter in parameters)
                {
                    items[i] = parameter.Name;
                    i++;
                }

                return items;
            }

            return new string[0];
        }


        /// <summary>
        /// Never fails for unknown names: a missing component collection and a missing parameter
        /// are both created and added, and the collection is marked activated, so even a read
        /// through GetParameter changes the setting.
        /// </summary>
        private Parameter FindParameter(string componentIdString, string parameterName)
        {
            ComponentId componentId = new ComponentId(componentIdString);

            ParameterCollection collection = hardwareSetting.Find(componentId);
            if (collection == null)
            {
                collection = new ParameterCollection( componentId );
                collection.IsEventRoutingEnabled = true;
                hardwareSetting.Add( collection );
            }

            // The parameter is looked up through hardwareSetting.Find rather than in collection,
            // and a new one is added to collection when that lookup returns null.
            Parameter parameter = hardwareSetting.Find(componentId, parameterName);
            if (parameter == null)
            {
                parameter = new Parameter(parameterName);
                collection.Add(parameter);
            }

            collection.IsActivated = true;

            return parameter;
        }

        /// <summary>
        /// Get a parameter value.
        /// </summary>
        /// <param name="componentIdString">The component id as string.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns></returns>
        public object GetParameter(string componentIdString, string parameterName)
        {
            Parameter param = FindParameter(componentIdString, parameterName);
            // Because FindParameter creates whatever is missing, a name not yet in the setting
            // returns the value of a newly added parameter instead of an error.
            return param.Value;
        }

        /// <summary>
        /// Sets a parameter value.
        /// </summary>
        /// <param name="componentIdString">The component id as string.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The parameters value.</param>
        public void SetParameter(string componentIdString, string parameterName, string value)
        {
            SetParameterInternal(componentIdString, parameterName, value);
        }

        /// <summary>
        /// Sets a parameter value.
        /// </summary>
        /// <param name="componentIdString">The component id as string.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The parameters value.</param>
        public void SetParameter(string componentIdString, string parameterName, bool value)
        {
            // bool.ToString() gives "True" or "False".
            SetParameterInternal(componentIdString, parameterName, value.ToString());
        }

        /// <summary>
        /// Sets a parameter value.
        /// </summary>
        /// <param name="componentIdString">The component id as string.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The parameters value.</param>
        public void SetParameter(string componentIdString, string parameterName, double value)
        {
            // double.ToString() follows the current culture, so the decimal separator in the
            // stored text depends on the thread's culture settings.
            SetParameterInternal(componentIdString, parameterName, value.ToString());
        }

        /// <summary>
        /// Sets a parameter value.
        /// </summary>
        /// <param name="componentIdString">The component id as string.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The parameters value.</param>
        public void SetParameter(string componentIdString, string parameterName, int value)
        {
            SetParameterInternal(componentIdString, parameterName, value.ToString());
        }

        /// <summary>
        /// Sets a long parameter value.
        /// </summary>
        /// <param name="componentIdString">The component id as string.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The parameters value.</param>
        public void SetParameter(string componentIdString, string parameterName, long value)
        {
            SetParameterInternal(componentIdString, parameterName, value.ToString());
        }

        /// <summary>
        /// Activate all ocmponents in the hardware setting.
        /// </summary>
        public void SetAllComponentActive()
        {
            SetAllComponentActiveInternal(true);
        }

        /// <summary>
        /// Deactivate all components in the hardware setting.
        /// </summary>
        public void SetAllComponentInactive()
        {
            SetAllComponentActiveInternal(false);
        }

        /// <summary>
        /// Activates one component in the hardware setting.
        /// </summary>
        /// <param name="componentIdString">The component as a string.</param>
        public void SetComponentActive(string componentIdString)
        {
            SetComponentActiveInternal(componentIdString, true);
        }

        /// <summary>
        /// Deactivates a component in the hardware setting.
        /// </summary>
        /// <param name="componentIdString">The component as a string.</param>
        public void SetComponentInactive(string componentIdString)
        {
            SetComponentActiveInternal(componentIdString, false);
        }

        /// <summary>
        /// Returns whether a component is activated.
        /// </summary>
        /// <param name="componentIdString">The component as a string.</param>
        /// <returns>True if the component exists and is activated. False if the component exists and is not activated.</returns>
        public bool IsActivated(string componentIdString)
        {
            // Unlike GetParameter, nothing is created here: an unknown component raises
            // ArgumentException.
            ComponentId componentId = new ComponentId(componentIdString);

            ParameterCollection collection = hardwareSetting.Find(componentId);
            if(null==collection)
            {
                throw new ArgumentException("Component '" + componentIdString + "' not exist.");
            }

            return collection.IsActivated;
        }

        /// <summary>
        /// Creates a copy of the hardware setting.
        /// </summary>
        /// <returns></returns>
        public ZenHardwareSetting Clone()
        {
            // Returns a wrapper over a clone of the core; this method does not put the clone into
            // the category.
            return new ZenHardwareSetting(hardwareSetting.Clone() as HardwareSetting);
        }

        /// <summary>
        /// Delete the file (and metadata) from disk.
        /// </summary>
        public void Delete()
        {
            // Goes through Core, so a wrapper without a core first gets an empty one.
            Core.DeleteFile();
        }

        private void SetComponentActiveInternal(string componentIdString, bool active)
        {
            ComponentId componentId = new ComponentId(componentIdString);
            // Sets the collection-level flag that IsActivated reports; unknown components raise
            // ArgumentException.
            ParameterCollection collection = hardwareSetting.Find(componentId);
            if (null == collection)
            {
                throw new ArgumentException("Component '" + componentIdString + "' not exist.");
            }
            collection.IsActivated = active;
        }


        private void SetAllComponentActiveInternal(bool active)
        {
            // Works at parameter level: each parameter of every component gets the flag, and
            // IsActivated reads the collection flag from its parameters. With no core or no
            // collections, nothing happens.
            if ((hardwareSetting != null) && (hardwareSetting.ParameterCollections != null))
            {
                foreach (ParameterCollection item in hardwareSetting.ParameterCollections)
                {
                    // Each collection is fetched again by its id through GetActualParameters
                    // before its parameters are changed.
                    ParameterCollection collection = hardwareSetting.Find(item.Id);
                    if (collection != null)
                    {
                        foreach (Parameter parameterItem in collection)
                        {
                            parameterItem.IsActivated = active;
                        }
                    }
                }
            }
        }

        private void SetParameterInternal(string componentIdString, string parameterName, string value)
        {
            try
            {
                ComponentId componentId = new ComponentId(componentIdString);
                ParameterCollection ocollection = hardwareSetting.Find(componentId);
                // Only existing parameters are set. Unlike FindParameter, nothing is created, and
                // a missing name ends in the "not exist" exception below.
                Parameter parameter = ocollection != null ? ocollection.Find(parameterName) : null;
                if (parameter != null)
                {
                    parameter.Value = value;
                    parameter.IsActivated = true;
                    // The value is stored as text, the parameter is flagged active, and the whole
                    // collection is applied to the setting.
                    hardwareSetting.ApplyParameters(ocollection);
                    return;
                }
            }
            catch (ArgumentException)
            {
                // Any ArgumentException raised anywhere in the try block is reported with the
                // read-only message, whichever call raised it.
                throw new ArgumentException("Parameter '" + parameterName + "' is readonly.");
            }
            throw new ArgumentException("Parameter '" + parameterName + "' not exist.");
        }
    }
}
