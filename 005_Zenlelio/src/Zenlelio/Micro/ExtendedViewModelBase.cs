#region Using Directives

using System;
using System.ComponentModel;
using System.Windows;

#endregion

namespace Zenlelio.Micro
{
    /// <summary>
    /// BaseViewModel
    /// </summary>
    public abstract class ExtendedViewModelBase : BindableObject
    {
        private static bool? isInDesignMode;

        /// <summary>
        /// Gets a value indicating whether [in design mode].
        /// </summary>
        /// <value><c>true</c> if [in design mode]; otherwise, <c>false</c>.</value>
        public bool IsInDesignMode
        {
            get
            {
                // The value is cached in a static, so every instance and every later call gives
                // the first result.
                if (isInDesignMode == null)
                {
                    DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(
                        DesignerProperties.IsInDesignModeProperty, typeof (FrameworkElement));
                    // The default value of the IsInDesignMode metadata is read, which a designer
                    // overrides on the type; at run time it is false.
                    isInDesignMode = (bool) dpd.Metadata.DefaultValue;
                }
                return (bool) isInDesignMode;
            }
        }

        public void RaiseAllPropertiesChanged()
        {
            // An empty property name tells WPF bindings that every property has changed.
            OnPropertyChanged(String.Empty);
        }
    }
}
