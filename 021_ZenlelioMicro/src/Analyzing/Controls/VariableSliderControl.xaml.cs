/*
 * Wraps a slider tied to one script variable, and keeps that variable's name, parameter id and
 * text position for whoever updates the script. VariableValue starts from the slider's value at
 * initialization. Each later assignment stores the number and raises ValueChanged.
 * UpdateCodeFromSlider raises Click so listeners can write the slider value back into the code.
 */
using System;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for VariableSliderControl.xaml
    /// </summary>
    public partial class VariableSliderControl : ExtendedUserControl
    {
        int value1;
        public VariableSliderControl()
        {
            InitializeComponent();
        }

        public event EventHandler Click;

        public event EventHandler<VariableSliderEventArgs> ValueChanged;

        private void UserControl_Initialized(object sender, EventArgs e)
            {
            // The slider's double value is truncated to an integer, so 7.6 becomes 7.
            value1 = (int)this.manipulateSlider.Value;
            }

        /// <summary>
        /// raises the Click event so that listeners update the code from the slider
        /// </summary>
        public void UpdateCodeFromSlider()
            {
            if (Click != null)
                Click(this, new EventArgs());
            }

        public int VariableValue
            {
            get
                {
                return value1;
                }
            set
            {
                value1 = value;
                if (ValueChanged != null)
                    {
                    // The event is raised on every assignment, even when the number has not
                    // changed.
                    ValueChanged(this, new VariableSliderEventArgs(this.ParameterID, value));
                    }
                }
            }

        public string VariableName
            {
            get
                {
                // The name lives only in the text box, so reading it returns whatever the user has
                // typed.
                return nameBox.Text;
                }
            set
                {
                nameBox.Text = value;
                }
            }

        /// <summary>
        /// ParameterID, StartPos, EndPos and LineIndex are plain stored values. This control never
        /// reads them, except that ParameterID is passed along when ValueChanged is raised.
        /// </summary>
        public int ParameterID
            {
            get;
            set;
            }

        public int StartPos
            {
            get;
            set;
            }

        public int EndPos
            {
            get;
            set;
            }

        public int LineIndex
            {
            get;
            set;
            }

        }
    #region helper classes

    /// <summary>
    /// Carries the new slider value to ValueChanged listeners.
    /// </summary>
    public class VariableSliderEventArgs : EventArgs
    {
        public int value;

        public VariableSliderEventArgs(int id, int value)
        {
            this.value = value;
        }
    }

    #endregion
}
