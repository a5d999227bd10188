using System;
using System.Windows;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Data
{
    public class PlotSettingsCollection : ObservableKeyedCollection<string, PlotSettings>
    {
        /// <summary>
        /// Set the property to all items in the collection
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetProperty(string propertyName,  object value )
        {
            foreach ( PlotSettings ps in this)
            {
                ps.SetProperty(propertyName, value);
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised after <see cref="SetProperty"/> has set a property on all items.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// If one value is different, return null.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object GetProperty( string propertyName) 
        {
            // Returns the value the items share, or null when the values differ or the collection
            // is empty. For example, 2.0 and 2.0 give 2.0, while 2.0 and 3.0 give null.
            // object.Equals compares boxed values by value.
            object val = null; 
            bool isFirst = true;
            foreach (PlotSettings ps in this)
            {
                var temp = ps.GetValue(propertyName);
                if (isFirst)
                {
                    val = temp;
                    isFirst = false;
                }
                else if (!object.Equals(val, temp))
                    return null;

            }
            return val;
        }
      

        /// <summary>
        /// Items are keyed by their Key.
        /// </summary>
        protected override string GetKeyForItem(PlotSettings item)
        {
            return item.Key;
        }
    }
}
