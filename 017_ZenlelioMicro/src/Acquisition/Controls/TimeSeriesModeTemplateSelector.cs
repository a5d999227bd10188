/*
 * Chooses which DataTemplate the time-series experiment panel uses for a mode object, based on its
 * runtime type. The four templates are set from XAML, and types are tested in a fixed order, so
 * the first match wins. An unmatched item falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Template selector for the time series experiment panel.
    /// Selects the corresponding template for instances of the <see cref="TimeSeriesModeBase"/>.
    /// </summary>
    public class TimeSeriesModeTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Gets or sets the template for manual time series modes.
        /// </summary>
        public DataTemplate ManualModeTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for time of day time series modes.
        /// </summary>
        public DataTemplate TimeOfDayModeTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for delay time series modes.
        /// </summary>
        public DataTemplate DelayModeTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for trigger time series modes.
        /// </summary>
        public DataTemplate TriggerModeTemplate { get; set; }

        #endregion Properties

        /// <summary>
        /// Selects the <see cref="T:System.Windows.DataTemplate"/> for the specified <see cref="TimeSeriesModeBase"/>.
        /// </summary>
        /// <param name="item">The item to select a <see cref="T:System.Windows.DataTemplate"/> for.</param>
        /// <param name="container">The container of the <see cref="TimeSeriesExperimentPanel"/>. </param>
        /// <returns>
        /// Returns a <see cref="DataTemplate"/> that corresponds to the type of the specified <see cref="TimeSeriesModeBase"/>.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Each test uses "is", so an instance of a subclass of a listed mode also gets that
            // mode's template.
            if (item is TimeSeriesManualMode)
            {
                // If the template property was never set, this returns null even though the type
                // matched.
                return this.ManualModeTemplate;
            }

            if (item is TimeSeriesTimeOfDayMode)
            {
                return this.TimeOfDayModeTemplate;
            }

            if (item is TimeSeriesDelayMode)
            {
                return this.DelayModeTemplate;
            }

            if (item is TimeSeriesTriggerMode)
            {
                return this.TriggerModeTemplate;
            }

            // The base DataTemplateSelector returns null, so WPF applies no template chosen by
            // this selector.
            return base.SelectTemplate(item, container);
        }
    }
}
