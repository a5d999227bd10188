/*
 * Holds one measured object's results for display: its element name, class id, subset bounds and
 * list of MeasureResult values, gathered in an observable collection whose changes bound views can
 * follow.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CyriTix;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    public class MeasureItem
    {
        /// <summary>
        /// Stores the arguments as given, keeping the passed measurements list itself as
        /// Measurements.
        /// </summary>
        public MeasureItem(string elementName, int elementClassId, SubsetBounds subsetBounds, IList<MeasureResult> measurements)
        {
            this.Name = elementName;
            this.ClassId = elementClassId;
            this.SubsetBounds = subsetBounds;
            this.Measurements = measurements;
        }

        public string Name { get; set; }
        public int ClassId { get; set; }
        public SubsetBounds SubsetBounds { get; set; }
        public IList<MeasureResult> Measurements { get; set; }
    }

    public class MeasureItemCollection : ObservableCollection<MeasureItem>
    {
        public MeasureItemCollection()
            : base()
        {
        }
    }
}
