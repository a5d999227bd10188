/*
 * Broadcasts one named property value to every chart in the collection, setting it on each chart
 * and then raising that chart's change notification.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Data
{
    public class ChartsCollection : ObservableCollection<Chart>
    {
        public void SetProperty(string name, object value)
        {
            foreach (Chart chart in this)
            {
                chart.SetProperty(name, value);
                chart.OnPropertyChanged(name);
            }
        }
    }
}
