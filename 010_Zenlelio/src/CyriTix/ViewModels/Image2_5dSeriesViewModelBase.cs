/*
 * Supplies property-change notification for the 2.5D series view models: derived setters call
 * OnPropertyChanged with the property name, which raises PropertyChanged with this instance as
 * sender whenever a handler is attached. The internal constructor limits derivation to code that
 * can see internal members.
 */
using System.ComponentModel;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Base class for view models
    /// </summary>
    public abstract class Image2_5dSeriesViewModelBase : INotifyPropertyChanged
    {
        internal Image2_5dSeriesViewModelBase()
        {
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises the PropertyChanged event for the specified property.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
