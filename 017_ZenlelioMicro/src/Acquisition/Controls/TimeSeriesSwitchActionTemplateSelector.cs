/*
 * Chooses which DataTemplate the time-series loop editor uses for a switch action, based on the
 * action's runtime type. Each of the eight action kinds has a template property that is set from
 * XAML. The type tests run in a fixed order and the first match wins. Anything that matches none
 * of the eight falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Template selector for the time series loop editor.
    /// Selects the corresponding template for instances of the time series switch actions.
    /// </summary>
    public class TimeSeriesSwitchActionTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Gets or sets the template for none actions.
        /// </summary>
        public DataTemplate NoneActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for set interval actions.
        /// </summary>
        public DataTemplate SetIntervalActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for hardware setting actions.
        /// </summary>
        public DataTemplate HardwareSettingActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for as fast as possible actions.
        /// </summary>
        public DataTemplate AsFastAsPossibleActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the trrigger action template.
        /// </summary>
        public DataTemplate TriggerActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for jump to next block actions.
        /// </summary>
        public DataTemplate JumpToNextBlockActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for jump to previous block actions.
        /// </summary>
        public DataTemplate JumpToPreviousBlockActionTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template for jump to specific block actions.
        /// </summary>
        public DataTemplate JumpToSpecificBlockActionTemplate { get; set; }

        #endregion Properties

        /// <summary>
        /// Selects the <see cref="T:System.Windows.DataTemplate"/> for the specified switch action.
        /// </summary>
        /// <param name="item">The item to select a <see cref="T:System.Windows.DataTemplate"/> for.</param>
        /// <param name="container">The container of the item. </param>
        /// <returns>
        /// Returns a <see cref="DataTemplate"/> that corresponds to the type of the specified switch action.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The tests use "is", so a subclass of one of these action types gets its base type's
            // template. If a type derives from an action tested earlier in the chain, the earlier
            // template wins.
            if (item is TimeSeriesNoneAction)
            {
                // If NoneActionTemplate was never set, this returns null for a matching item.
                return this.NoneActionTemplate;
            }
            else if (item is TimeSeriesSetIntervalAction)
            {
                return this.SetIntervalActionTemplate;
            }
            else if (item is TimeSeriesHardwareSettingAction)
            {
                // Hardware-setting actions get their own template, separate from interval and
                // trigger actions.
                return this.HardwareSettingActionTemplate;
            }
            else if (item is TimeSeriesAsFastAsPossibleAction)
            {
                return this.AsFastAsPossibleActionTemplate;
            }
            else if (item is TimeSeriesTriggerAction)
            {
                return this.TriggerActionTemplate;
            }
            else if (item is TimeSeriesJumpToNextBlockAction)
            {
                // The three jump actions are tested separately, so each can show its own editor,
                // for example a block picker only for jumps to a specific block.
                return this.JumpToNextBlockActionTemplate;
            }
            else if (item is TimeSeriesJumpToPreviousBlockAction)
            {
                return this.JumpToPreviousBlockActionTemplate;
            }
            else if (item is TimeSeriesJumpToSpecificBlockAction)
            {
                return this.JumpToSpecificBlockActionTemplate;
            }
            // Reached only for items that match none of the eight action types. The base
            // DataTemplateSelector returns null, so this selector supplies no template for such
            // items.
            return base.SelectTemplate(item, container);
        }
    }
}
