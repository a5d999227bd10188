/*
 * Keeps a named integer parameter next to a slider. The stored value is taken from the slider
 * position once, when the control initializes. After that it changes only through ParameterValue,
 * whose setter raises ValueChanged with ParameterID and the new value. UpdateCodeFromSlider raises
 * Click so a listener can react to the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{

    public partial class ParameterSliderControl : ExtendedUserControl
    {
        private int value1;

        public ParameterSliderControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }

         
        /// <summary>
        /// Make code for slider.
        /// </summary>
        public event System.EventHandler Click;

        public event System.EventHandler<ParameterSliderEventArgs> ValueChanged;


        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // The cast drops any fraction, so a slider standing at 7.9 stores 7.
            value1 = (int)manipulateSlider.Value;
        }

        public void UpdateCodeFromSlider()
        {
            if (Click != null)
            {
                Click(this, new EventArgs());
            }
        }

        public int ParameterValue
        {
            get
            {
                return value1;
            }
            set
            {
                value1 = value;
                // Raised on every assignment, even when the value is unchanged; with no
                // subscribers the set only stores the value.
                if (ValueChanged != null)
                {
                    ValueChanged(this, new ParameterSliderEventArgs(this.ParameterID, value));

                }
            }
        }

        /// <summary>
        /// The name lives only in the nameBox text block; there is no separate field.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return this.nameBox.Text;
            }
            set
            {
                this.nameBox.Text = value;
            }
        }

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
    }
}
