/*
 * Wraps one keyed value for binding. Setting Data raises PropertyChanged with a null property name
 * so listeners refresh every property, and IsEnabled reports whether a value is held.
 */
namespace Zenlelio.Micro.Common
{
    using System.ComponentModel;

    using Zenlelio.Micro.BusinessObjects;
    using Zenlelio.Micro.Interface;

    /// <summary>
    /// A helper wrapper for generic data e.g. Measurement and SampleCarrier for systemmode
    /// other views.
    /// </summary>
    public class DataHolder : INotifyPropertyChanged, IZisDataHolder
    {
        private object data;

        private string key;

        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// A null property name in PropertyChangedEventArgs tells listeners that all properties of
        /// the object changed.
        /// </summary>
        public void NotifyAllPropertiesChanged()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(null)); 
            }
        }

        public DataHolder(string key)
        {
            this.key = key;
        }

        public DataHolder(string key, object data)
        {
            this.key = key;
            this.data = data;
        }

        /// <summary>
        /// Gets or sets Data.
        /// </summary>
        public object Data
        {
            // Reading Data when nothing is held stores and returns a new ZisDataSource, so
            // IsEnabled is true after the first read. This change raises no notification.
            get
            {
                if (this.data == null)
                {
                    this.data = new ZisDataSource();
                }

                return this.data;
            }

            // Assigning null clears the value and still notifies, and the next read creates the
            // default object again.
            set
            {
                this.data = value;
                this.NotifyAllPropertiesChanged();
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.data != null;
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
