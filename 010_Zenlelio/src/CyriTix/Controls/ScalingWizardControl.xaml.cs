/*
 * Wires the scaling wizard's controls to the image view. Both line buttons run the same
 * overlay-line drawing command and record the chosen mode in the button bar's Tag. The name box's
 * tooltip reports invalid or empty names. Each keystroke in the real-length box is checked against
 * the smallest step from the Image2dViewModel in the DataContext before the text changes. No other
 * state is shared between the handlers.
 */
#region using

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Application;
using CyriTix.ViewModels;
using Zenlelio.Micro.CoreControls;
#endregion using

namespace CyriTix.Controls
    {
    /// <summary>
    /// XAML based Interaction Logic for control for scalling Wizard.
    /// </summary>
    public partial class ScalingWizardControl: ExtendedUserControl
        {
        #region Constructor
        public ScalingWizardControl()
            {
            this.InitializeComponent();
            }
        #endregion

        #region Eventhandler

        void OPnScalingNameTextBoxTextChanged(object sender, TextChangedEventArgs e)
            {
            var textValue = this.ScalingNameTextBox.Text;
            // IndexOfAny returns -1 when no invalid character is present, so the invalid-character
            // message takes precedence over the empty-name message.
            if ((textValue.IndexOfAny(System.IO.Path.GetInvalidFileNameChars())) > -1)
                {
                this.ScalingNameTextBox.ToolTip = "A file name cannot contain any of the following characters: \\/:*?\"<>|";
                }
            else if (textValue == string.Empty)
                {
                this.ScalingNameTextBox.ToolTip = "Type a file name for the new interactive scaling";
                }
            else
                {
                // A valid, non-empty name clears the hint.
                this.ScalingNameTextBox.ToolTip = string.Empty;
                }
            }

        private void OnParallelLineGraphicsClick(object sender, RoutedEventArgs e)
            {
            var cmd = ApplicationCommandManager.Instance.OpenRoutedCommand("SetModeDrawOverlayLine");
            cmd.Execute(sender, null);
            // Both buttons execute the same command, so this Tag value is the only thing that
            // tells single-line mode apart from parallel-line mode.
            this.ButtonBar.Tag = "ParallelLineGraphics";
            }

        private void OnSingleLineGraphicsClick(object sender, RoutedEventArgs e)
            {
            var cmd = ApplicationCommandManager.Instance.OpenRoutedCommand("SetModeDrawOverlayLine");
            cmd.Execute(sender, null);
            this.ButtonBar.Tag = "SingleLineGraphics";
            }
        /// <summary>
        /// If smallest change of value correspond is 1 when we can't type punctuation, if only = 0.1, 0.01 or 0.001 we only 
        /// type 2 or 3 number after comma
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScalingValueCorrespond_PreviewTextInput(object sender, TextCompositionEventArgs e)
            {
            // The DataContext must be an Image2dViewModel, or this cast throws before any input is
            // filtered.
            var smallestChange =((Image2dViewModel)this.DataContext).ScalingWizard.ActiveScalingValueCorrespondSmallChanged;
            var textbox = e.OriginalSource as TextBox;
            // Builds the text as it would read after the keystroke: the selection is removed and
            // the typed text is inserted at the caret. For example, "12" with the caret at the end
            // and "." typed gives "12.".
            string result = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength);
            result = result.Insert(textbox.CaretIndex, e.Text);
            if (!String.IsNullOrEmpty(e.Text) && Char.IsPunctuation(e.Text, 0))
                {
                // A comma is always rejected, so only other punctuation such as "." can act as the
                // decimal separator.
                if (e.Text == ",")
                    {
                    e.Handled = true;
                    return;
                    }
                // Counts the separators in the would-be text. A second separator marks the input
                // handled, but the loop goes on and the checks below still run.
                int count= 0;
                foreach (char c in result)
                    {
                    if (Char.IsPunctuation(c))
                        {
                        if(count == 0)
                            {
                            count++;
                            }
                        else
                            {
                            e.Handled = true;
                            }
                        }
                    }
                }
            // A step of 1 allows whole numbers only, so any separator is refused, and the hint is
            // set on the whole control rather than on the text box.
            if (smallestChange == 1)
                {   
                if (!String.IsNullOrEmpty(e.Text) && Char.IsPunctuation(e.Text, 0))  
                    {
                        this.ToolTip = "The smallest change for micrometer value is 1.";
                        e.Handled = true;
                        return;
                    }
                }
            else
                {
                if (!String.IsNullOrEmpty(e.Text) && !Char.IsPunctuation(e.Text, 0))
                    {   
                    // Stays null until a separator is seen, then counts the digits after it. For
                    // example, with a step of 0.01, typing "6" into "3.45" gives "3.456", the
                    // count reaches 3 and the digit is refused.
                    int? comma = null;
                    foreach (char c in result)
                        {
                        if (Char.IsPunctuation(c))
                            {
                            comma = 0;
                            }
                        else if (comma != null)
                            {
                            comma++;
                            if (comma == 2 && smallestChange == 0.1)
                                {
                                e.Handled = true;
                                return;
                                }
                            if (comma == 3 && smallestChange == 0.01)
                                {
                                e.Handled = true;
                                return;
                                }
                            // With a step of 0.001, a fourth decimal digit is refused. Steps other
                            // than 1, 0.1, 0.01 and 0.001 get no digit limit.
                            if (comma == 4 && smallestChange == 0.001)
                                {
                                e.Handled = true;
                                return;
                                }
                            }
                        }
                    }
                }
            }
        #endregion
        }
    }
