/*
 * Keeps a time series' point count, sampling interval and total duration consistent, using
 * duration = interval × (points − 1), where interval and duration each have their own time unit
 * from msec to day. Changing one value recomputes the other through UpdateInterval or
 * UpdateDuration, which both scale by GetTimeFaktor. The radio buttons decide whether the interval
 * or the duration stays fixed when the point count changes. Handlers do nothing until Loaded sets
 * loaded, and the two changing flags keep the linked setters from re-entering their own handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenlelio.Micro.CoreControls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ImportTimeSeriesControl.xaml
    /// </summary>
    public partial class ImportTimeSeriesControl : ExtendedUserControl
    {

        // Fields
        private bool intervalChanging;
        /// <summary>
        /// False until Loaded, so value changes raised while initial values are being applied don't
        /// start any recalculation.
        /// </summary>
        private bool loaded;
        private List<TimeUnit> timeUnits;
        /// <summary>
        /// Ordered pairs that GetTimeFaktor walks in sequence; the order must match timeUnits,
        /// because the walk starts and stops by key position.
        /// </summary>
        private OrderedDictionary timeValueUnits;
        private bool durationChanging;
        /// <summary>
        /// Tells GetTimeFaktor which way its factor will be applied: multiplied into a duration to
        /// get an interval, or divided into an interval to get a duration.
        /// </summary>
        internal enum TargetValue
        {
            Interval = 1,
            Duration = 2
        }

        public ImportTimeSeriesControl()
        {
            InitializeComponent();
            this.InitDictionary();
            this.intervalSpinTextBoxBasic.Maximum = double.MaxValue;
            this.intervalSpinTextBoxAdvanced.Maximum = double.MaxValue;
            this.durationSpinTextBox.Maximum = double.MaxValue;
            // The point count is capped at int.MaxValue, while interval and duration are
            // effectively unbounded.
            this.pointsSpinTextBox.Maximum = 2147483647;
            // Interval mode is the default, so a point-count change keeps the interval and
            // recomputes the duration.
            this.intervalRadioButton.IsChecked = true;
        }

        private void InitDictionary()
        {
            this.timeUnits = new List<TimeUnit>
            {
                TimeUnit.ms,
                TimeUnit.s,
                TimeUnit.min,
                TimeUnit.h,
                TimeUnit.days
            };
            this.timeValueUnits = new OrderedDictionary
            {
                {TimeUnit.ms, 0x3e8},
                {TimeUnit.s, 0x3c},
                {TimeUnit.min, 0x3c},
                {TimeUnit.h, 0x3c},
                {TimeUnit.days, 0x18}
            };
        }

        /// <summary>
        /// An edited interval recomputes the duration. The duration handler may still derive the
        /// interval once from that duration, and durationChanging stops that write from coming back
        /// into this handler.
        /// </summary>
        private void intervalSpinTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loaded && !this.durationChanging)
            {
                this.durationChanging = true;
                this.UpdateDuration();
                this.durationChanging = false;
            }
        }

        private void durationSpinTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loaded && !this.intervalChanging)
            {
                this.intervalChanging = true;
                this.UpdateInterval();
                this.intervalChanging = false;
            }
        }

        private void pointsSpinTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loaded)
            {
                // A single point has no spacing, so the interval and duration boxes are all reset
                // to zero.
                if (this.pointsSpinTextBox.Value == 1.0)
                {
                    this.intervalSpinTextBoxBasic.Value=this.intervalSpinTextBoxAdvanced.Value = this.durationSpinTextBox.Value = 0.0;
                    return;
                }
                // Duration mode: the duration is held and the interval is derived from it.
                if (!intervalRadioButton.IsChecked.GetValueOrDefault())
                {
                    // With two points, a zero duration would give a zero interval, so the duration
                    // is raised to 1. durationChanging keeps the interval handler from rewriting
                    // the duration while the duration handler derives the interval.
                    if ((this.pointsSpinTextBox.Value == 2.0) && (this.durationSpinTextBox.Value == 0.0))
                    {
                        this.durationChanging = true;
                        this.durationSpinTextBox.Value = 1.0;
                        this.durationChanging = false;
                        return;
                    }
                    this.intervalChanging = true;
                    this.UpdateInterval();
                    this.intervalChanging = false;
                    return;
                }
                // Interval mode: with two points and a zero interval, both interval boxes are set
                // to 1 so the duration that follows is not zero.
                if ((this.pointsSpinTextBox.Value == 2.0) && ((this.intervalSpinTextBoxBasic.Value == 0.0) || (this.intervalSpinTextBoxAdvanced.Value == 0.0)))
                {
                    this.intervalChanging = true;
                    this.intervalSpinTextBoxBasic.Value = 1.0;
                    this.intervalSpinTextBoxAdvanced.Value = 1.0;
                    this.intervalChanging = false;
                    return;
                }
                this.durationChanging = true;
                this.UpdateDuration();
                this.durationChanging = false;
            }
        }

        /// <summary>
        /// A new duration unit keeps the interval and re-expresses the duration in that unit.
        /// </summary>
        private void durationTimeUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.loaded)
            {
                this.UpdateDuration();
            }
        }

        /// <summary>
        /// A new interval unit keeps the duration and recomputes the interval in that unit.
        /// </summary>
        private void intervalTimeUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.loaded)
            {
                this.UpdateInterval();
            }
        }

        /// <summary>
        /// interval = factor × duration / (points − 1). For example, a duration of 2 min with
        /// interval unit sec and 11 points gives 60 × 2 / 10 = 12. Nothing happens at one point or
        /// fewer, where the divisor would be zero or negative.
        /// </summary>
        private void UpdateInterval()
        {
            if ((this.pointsSpinTextBox.Value - 1.0) > 0.0)
            {
                this.intervalSpinTextBoxBasic.Value = (this.GetTimeFaktor((TimeUnit)this.durationTimeUnitComboBox.SelectedItem, (TimeUnit)this.intervalTimeUnitComboBoxBasic.SelectedItem, TargetValue.Interval) * this.durationSpinTextBox.Value) / (this.pointsSpinTextBox.Value - 1.0);
                intervalSpinTextBoxAdvanced.Value = intervalSpinTextBoxBasic.Value;
            }
        }

        /// <summary>
        /// duration = interval / factor × (points − 1), reading whichever interval box is visible.
        /// For example, an interval of 12 sec with duration unit min and 11 points gives 12 / 60 ×
        /// 10 = 2.
        /// </summary>
        private void UpdateDuration()
        {
            double interval = this.intervalSpinTextBoxBasic.IsVisible ? this.intervalSpinTextBoxBasic.Value : this.intervalSpinTextBoxAdvanced.Value;
            this.durationSpinTextBox.Value = (interval / this.GetTimeFaktor((TimeUnit)this.intervalTimeUnitComboBoxBasic.SelectedItem, (TimeUnit)this.durationTimeUnitComboBox.SelectedItem, TargetValue.Duration)) * (this.pointsSpinTextBox.Value - 1.0);
        }

        /// <summary>
        /// Multiplies the table entries from the lower-indexed unit up to, but not including, the
        /// higher one, so sec to hour gives 60 × 60 = 3600 and equal units give 1. The result is
        /// inverted for Interval when the target is the larger unit, and for Duration when the
        /// target is the smaller unit. That lets UpdateInterval always multiply and UpdateDuration
        /// always divide.
        /// </summary>
        private double GetTimeFaktor(TimeUnit source, TimeUnit target, TargetValue targetValue)
        {
            int sourceIndex = this.timeUnits.IndexOf(source);
            int targetIndex = this.timeUnits.IndexOf(target);
            double factor = 1.0;
            if (sourceIndex != targetIndex)
            {
                // Swapping makes the walk always run from the smaller-index unit towards the
                // larger one. sourceIndex and targetIndex keep the original positions for the
                // inversion below.
                if (targetIndex < sourceIndex)
                {
                    TimeUnit unit = source;
                    source = target;
                    target = unit;
                }
                bool inWalk = false;
                foreach (DictionaryEntry entry in this.timeValueUnits)
                {
                    if (inWalk)
                    {
                        if (entry.Key.Equals(target))
                        {
                            break;
                        }
                        factor *= (int)entry.Value;
                    }
                    // The source's own entry is multiplied in and starts the walk. It is tested
                    // after the inWalk branch so that entry isn't counted twice.
                    if (entry.Key.Equals(source))
                    {
                        factor *= (int)entry.Value;
                        inWalk = true;
                    }
                }
            }
            switch (targetValue)
            {
                case TargetValue.Interval:
                    if (targetIndex > sourceIndex)
                    {
                        factor = 1.0 / factor;
                    }
                    break;

                case TargetValue.Duration:
                    if (targetIndex < sourceIndex)
                    {
                        factor = 1.0 / factor;
                    }
                    break;
            }
            return factor;
        }

        private void ExtendedUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.loaded = true;
        }

        /// <summary>
        /// Hiding the advanced content switches back to interval mode.
        /// </summary>
        private void AdvancedContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!((bool)e.NewValue))
            {
                this.intervalRadioButton.IsChecked = true;
            }
        }
        /// <summary>
        /// Checked may fire while InitializeComponent is still building the tree, before
        /// cyclesStackPanel is assigned, hence the null check.
        /// </summary>
        private void durationRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.cyclesStackPanel != null)
            {
                this.cyclesStackPanel.VerticalAlignment = VerticalAlignment.Bottom;
            }
        }

        private void intervalRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.cyclesStackPanel != null)
            {
                this.cyclesStackPanel.VerticalAlignment = VerticalAlignment.Top;
            }
        }
    }
}
