/*
 * Gathers facts about the running machine into nine named DataHolder entries that make up this
 * observable collection. The operating system name, version, service pack, machine name and the
 * Windows and system directories come from the first Win32_OperatingSystem WMI instance. The user
 * name comes from GetUserNameEx, one text is built from all Win32_PageFileSetting instances, and
 * the last entry is the display name of the current UI culture. The constructor creates and adds
 * the holders and then calls Update, so values are present after construction, and Update can be
 * called again to refresh them.
 */
namespace Zenlelio.Micro.App
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Management;
    using System.Text;

    using Zenlelio.Micro.Common;
    using Zenlelio.Micro.Win32;

    /// <summary>
    /// Provides system information
    /// </summary>
    public class ZisSystemInfo : ObservableCollection<DataHolder>
    {
        /// <summary>
        /// Each holder is kept in a field so Update writes into the same object that sits in the
        /// collection, and bindings to that holder see the new value through its change
        /// notification.
        /// </summary>
        private DataHolder osName;

        private DataHolder osVersion;
        
        private DataHolder servicePack;

        private DataHolder machineName;

        private DataHolder userName;

        private DataHolder windowsDirectory;

        private DataHolder systemDirectory;
        
        private DataHolder pageFile;

        private DataHolder currentOSLanguage;

        /// <summary>
        /// Initializes a new instance of the ZisSystemInfo class.
        /// </summary>
        public ZisSystemInfo() 
        {
            this.osName = new DataHolder("OsName");
            this.osVersion = new DataHolder("OsVersion");
            this.servicePack = new DataHolder("ServicePack");
            this.machineName = new DataHolder("MachineName");
            this.userName = new DataHolder("UserName");
            this.windowsDirectory = new DataHolder("WindowsDirectory");
            this.systemDirectory = new DataHolder("SystemDirectory");            
            this.pageFile = new DataHolder("PageFile");
            this.currentOSLanguage = new DataHolder("CurrentOSLanguage");
            
            // The Add order fixes the order of the entries in the collection.
            this.Add(this.osName);
            this.Add(this.osVersion);
            this.Add(this.servicePack);
            this.Add(this.machineName);
            this.Add(this.userName);
            this.Add(this.windowsDirectory);
            this.Add(this.systemDirectory);
            this.Add(this.pageFile);
            this.Add(this.currentOSLanguage);

            // The WMI queries run synchronously, so constructing an instance blocks until they
            // return.
            this.Update();
        }

        /// <summary>
        /// Update machine info from current machine
        /// </summary>
        public void Update()
        {
            ManagementClass managementClass = new ManagementClass(new ManagementPath("Win32_OperatingSystem"));
            ManagementObjectCollection instances = managementClass.GetInstances();
            // Only the first instance is read, because the break after disposing it ends the loop.
            // A property that is null leaves that holder's earlier value in place.
            foreach (ManagementObject mo in instances)
            {
                object os = mo["Caption"];
                if (os != null)
                {
                    this.osName.Data = os.ToString();               
                }

                os = mo["Version"];
                if (os != null)
                {
                    this.osVersion.Data = os.ToString();
                }

                os = mo["CSDVersion"];
                if (os != null)
                {
                    this.servicePack.Data = os.ToString();
                }

                os = mo["CSName"];
                if (os != null)
                {
                    this.machineName.Data = os.ToString();
                }

                os = mo["WindowsDirectory"];
                if (os != null)
                {
                    this.windowsDirectory.Data = os.ToString();
                }

                os = mo["SystemDirectory"];
                if (os != null)
                {
                    this.systemDirectory.Data = os.ToString();
                }

                mo.Dispose();
                break;
            }

            instances.Dispose();
            managementClass.Dispose();

            // The builder's capacity of 1024 characters is passed by reference as the buffer size,
            // and the holder receives whatever text the call left in the builder.
            StringBuilder userNameCapacity = new StringBuilder(1024);
            int value = userNameCapacity.Capacity;
            API.GetUserNameEx(2, userNameCapacity, ref value);
            this.userName.Data = userNameCapacity.ToString();

            object customLabel;
            string osPageFile = null;
            managementClass = new ManagementClass(new ManagementPath("Win32_PageFileSetting"));
            instances = managementClass.GetInstances();
            // Each page file setting is written as its InitialSize followed by ' MB; ' and then
            // its Caption, and entries after the first are separated by '; '. For two settings A
            // of 1024 and B of 2048 the result is '1024 MB; A; 2048 MB; B'.
            foreach (ManagementObject mo in instances)
            {
                if (osPageFile != null && osPageFile.Length > 0)
                {
                    osPageFile += "; ";
                }

                customLabel = mo["InitialSize"];
                if (customLabel != null)
                {
                    osPageFile += customLabel.ToString() + " MB; ";
                }

                customLabel = mo["Caption"];
                if (customLabel != null)
                {
                    osPageFile += customLabel.ToString();
                }
            }

            instances.Dispose();
            managementClass.Dispose();

            // With no instances osPageFile stays null. The PageFile property then returns null,
            // because the holder's getter replaces a null with an object that is not a string.
            this.pageFile.Data = osPageFile;

            this.currentOSLanguage.Data = CultureInfo.CurrentUICulture.DisplayName;
        }

        /// <summary>
        /// Each property returns the holder's Data as a string. It returns null when the holder has
        /// something else, such as the default object a holder creates when it has no data.
        /// </summary>
        public string OsName
        {
            get { return this.osName.Data as string; }
        }

        public string OsVersion
        {
            get { return this.osVersion.Data as string; }
        }

        public string ServicePack
        {
            get { return this.servicePack.Data as string; }
        }

        public string MachineName
        {
            get { return this.machineName.Data as string; }
        }

        public string UserName
        {
            get { return this.userName.Data as string; }
        }

        public string WindowsDirectory
        {
            get { return this.windowsDirectory.Data as string; }
        }

        public string SystemDirectory
        {
            get { return this.systemDirectory.Data as string; }
        }

        public string PageFile
        {
            get { return this.pageFile.Data as string; }
        }

        public string CurrentOSLanguage
        {
            get { return this.currentOSLanguage.Data as string; }
        }
    }
}
