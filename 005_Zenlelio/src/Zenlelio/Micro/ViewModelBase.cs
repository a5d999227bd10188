namespace Zenlelio.Micro
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Implements the INotifyPropertyChanged interface; see http://msdn.microsoft.com/en-us/magazine/dd419663.aspx
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        #region Properties
        /// <summary>
        /// Static, so it is computed once and shared by every view model.
        /// </summary>
        private static bool? isInDesignMode;

        public bool IsInDesignMode
        {
            get
            {
                // Reads the default of IsInDesignMode for FrameworkElement. The designer overrides
                // this default to true; at run time it stays false.
                if (!isInDesignMode.HasValue)
                    isInDesignMode = (bool)DependencyPropertyDescriptor.
                      FromProperty(DesignerProperties.IsInDesignModeProperty,
                      typeof(FrameworkElement)).Metadata.DefaultValue;

                return isInDesignMode.Value;
            }
        }
        #endregion

        #region Methodes

        /// <summary>
        /// Rasie ProperyChanged event for all properties.  
        /// Do not call this method frequently, all bindings will be updated.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            // According to http://msdn.microsoft.com/en-us/library/system.componentmodel.inotifypropertychanged.propertychanged.aspx
            // The sender of the EventArgs should be 'this'

            // According to http://stackoverflow.com/questions/3782360/is-there-any-benefit-to-raising-propertychanged-with-string-empty-rather-than-ind
            // Must use String.Empty, not null
            OnPropertyChanged(String.Empty);
        }


        #endregion
    }
}
