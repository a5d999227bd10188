/*
 * Holds histogram plot settings as a list of bin items, marking each new instance with the
 * histogram category plot type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Data
{
    public class HistogramPlotSettings : PlotSettings
    {
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private List<BinItem> items = new List<BinItem>();
        
        public HistogramPlotSettings()
        {
            CatPlotType = CategoryPlotType.Histogram;
        }

        public List<BinItem> Items
        {
            get
            {
                return items;
            }

            set
            {
                // Stores the given reference unchanged, so the caller shares the list.
                items = value;
            }
        }
    }
}
