/*
 * Links a z-stack's slice count, slice spacing and total height by height = spacing × (slices −
 * 1). Editing the spacing recomputes the height, and editing the height recomputes the spacing. A
 * slice-count change keeps whichever value the radio buttons select and derives the other. The
 * locked flag stops each derived write from re-triggering the opposite handler, and nothing runs
 * until Loaded sets loaded.
 */
using System;
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using CyriTix;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ImportZStackControl.xaml
    /// </summary>
    public partial class ImportZStackControl : ExtendedUserControl
    {
        private bool loaded;
        /// <summary>
        /// True while one value is being written from another, so the spacing and height handlers
        /// return early and the pair doesn't bounce.
        /// </summary>
        private bool locked;

        public ImportZStackControl()
        {
            this.InitializeComponent();
            this.intervalSpinTextBoxBasic.Maximum = Double.MaxValue;
            this.intervalSpinTextBoxAdvanced.Maximum = Double.MaxValue;
            this.zstackHeightSpinTextBox.Maximum = Double.MaxValue;
        }

        #region Eventhandling
        /// <summary>
        /// For example, a spacing of 0.5 with 11 slices gives a height of 0.5 × 10 = 5, and one
        /// slice gives a height of 0. Only the Basic spacing box is read.
        /// </summary>
        private void IntervalSpinTextBox_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loaded && !this.locked)
            {
                this.locked = true;
                zstackHeightSpinTextBox.Value = intervalSpinTextBoxBasic.Value * (slicesSpinTextBox.Value - 1);
                this.locked = false;
            }
        }

        private void SlicesSpinTextBox_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loaded)
            {
                // Interval mode keeps the spacing and recomputes the height, while height mode
                // keeps the height and recomputes the spacing. If neither radio button is checked,
                // nothing changes.
                if (this.intervalRadioButton.IsChecked.GetValueOrDefault(false))
                {
                    this.locked = true;
                    this.zstackHeightSpinTextBox.Value = this.intervalSpinTextBoxBasic.Value * (this.slicesSpinTextBox.Value - 1);
                    this.locked = false;
                }
                if (this.zstackHeightRadioButton.IsChecked.GetValueOrDefault(false))
                {
                    this.locked = true;
                    // One slice has no gap, so the spacing is set to 0 instead of dividing by
                    // zero. The Advanced box is then mirrored from the Basic one.
                    this.intervalSpinTextBoxBasic.Value = this.slicesSpinTextBox.Value - 1 == 0 ? 0 : this.zstackHeightSpinTextBox.Value / (this.slicesSpinTextBox.Value - 1);
                    this.intervalSpinTextBoxAdvanced.Value =this.intervalSpinTextBoxBasic.Value;
                    this.locked = false;
                }
            }
        }

        /// <summary>
        /// Inverse of the spacing handler: a height of 5 over 11 slices gives a spacing of 0.5.
        /// Setting the Advanced box while locked keeps the spacing handler from recomputing the
        /// height.
        /// </summary>
        private void ZStackHeightSpinTextBox_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.loaded && !this.locked)
            {
                this.locked = true;
                this.intervalSpinTextBoxBasic.Value = this.slicesSpinTextBox.Value - 1 == 0 ? 0 :  this.zstackHeightSpinTextBox.Value / (this.slicesSpinTextBox.Value - 1);
                this.intervalSpinTextBoxAdvanced.Value = this.intervalSpinTextBoxBasic.Value;
                this.locked = false;
            }
        }
        #endregion

        private void ExtendedUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.loaded = true;
        }

        /// <summary>
        /// Hiding the advanced content returns to interval mode, so slice changes keep the spacing.
        /// </summary>
        private void AdvancedContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!((bool)e.NewValue))
            {
                this.intervalRadioButton.IsChecked = true;
            }
        }

        private void intervalRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.slicesStackPanel != null)
            {
                this.slicesStackPanel.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        private void zstackHeightRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.slicesStackPanel != null)
            {
                this.slicesStackPanel.VerticalAlignment = VerticalAlignment.Bottom;
            }
        }
    }
}
