using System;
using System.Collections.Specialized;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// The data that a chart draws (its DataSource): a collection of data series. Adding or removing a
    /// series raises DataChanged, so that a chart which shows this object redraws.
    /// </summary>
    public class ChartableObject : IChartable, ICloneable
    {
        private readonly DataSeriesCollection dataSeriesCollection = new DataSeriesCollection();

        private bool collectionEventsEnabled = true;

        public ChartableObject()
        {
            this.dataSeriesCollection.CollectionChanged += this.DataSeriesCollection_CollectionChanged;
        }

        public event EventHandler<ChartableEventArgs> DataChanged;

        /// <summary>
        /// Gets the data series, in the order they were added.
        /// </summary>
        public DataSeriesCollection DataSeriesCollection
        {
            get
            {
                return this.dataSeriesCollection;
            }
        }

        public void AddDataSeries(DataSeries dataSeries)
        {
            this.dataSeriesCollection.Add(dataSeries);
        }

        public DataSeriesCollection GetDataSeriesCollection()
        {
            return this.dataSeriesCollection;
        }

        public void RaiseDataChanged(ChartableEventArgs e)
        {
            this.DataChanged?.Invoke(this, e);
        }

        /// <summary>
        /// While disabled, changes of the series collection raise nothing; enabling again raises one
        /// change if the collection changed meanwhile.
        /// </summary>
        public void ToggleCollectionEvents(bool enabled)
        {
            if (enabled != this.collectionEventsEnabled)
            {
                this.collectionEventsEnabled = enabled;
                this.dataSeriesCollection.FreezeEvents(!enabled);
            }
        }

        /// <summary>
        /// A copy with a clone of each data series.
        /// </summary>
        public object Clone()
        {
            ChartableObject copy = new ChartableObject();
            foreach (DataSeries dataSeries in this.dataSeriesCollection)
            {
                copy.AddDataSeries((DataSeries)dataSeries.Clone());
            }

            return copy;
        }

        private void DataSeriesCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ChartableEventType eventType;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    eventType = ChartableEventType.ObjectsInserted;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    eventType = ChartableEventType.ObjectsDeleted;
                    break;
                default:
                    eventType = ChartableEventType.ValuesChanged;
                    break;
            }

            this.RaiseDataChanged(new ChartableEventArgs(eventType));
        }
    }
}
