/*
 * Holds two tiles flags as bindable properties and finds the shared instance through the
 * "GlobalTilesViewModel" key in ObjectNamespaceDictionary. Each setter stores its value and raises
 * PropertyChanged only when the value differs.
 */
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    [DataContextEntry("GlobalTilesViewModel")]
    public class GlobalTilesViewModel : BindableObject
    {
        private bool isTilesAvailable;
        public bool IsTilesAvailable
        {
            get
            {
                return this.isTilesAvailable;
            }
            internal set
            {
                // Assigning the current value again does nothing, so bound views are not refreshed
                // for nothing.
                if (this.isTilesAvailable != value)
                {
                    this.isTilesAvailable = value;
                    // The string must match the property name exactly, or bound views will not
                    // update.
                    this.OnPropertyChanged("IsTilesAvailable");
                }
            }
        }

        private bool isTilesAvailableAndModuleEnabled;
        public bool IsTilesAvailableAndModuleEnabled
        {
            get
            {
                return this.isTilesAvailableAndModuleEnabled;
            }
            internal set
            {
                if (this.isTilesAvailableAndModuleEnabled != value)
                {
                    this.isTilesAvailableAndModuleEnabled = value;
                    this.OnPropertyChanged("IsTilesAvailableAndModuleEnabled");
                }
            }
        }

        /// <summary>
        /// Returns null when the registry entry is not an ObjectDataProvider or its Data is not a
        /// GlobalTilesViewModel, so callers must check for null.
        /// </summary>
        internal static GlobalTilesViewModel GetInstanceFromObjectNamespace()
        {
            ObjectDataProvider onvDataProvider = ObjectNamespaceDictionary.Instance["GlobalTilesViewModel"] as ObjectDataProvider;
            if (onvDataProvider != null)
            {
                // Data stays null until the provider has created its object, so this can also
                // return null.
                return onvDataProvider.Data as GlobalTilesViewModel;
            }

            return null;
        }
    }
}
