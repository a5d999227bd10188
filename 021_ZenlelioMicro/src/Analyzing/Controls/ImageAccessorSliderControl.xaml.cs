/*
 * Wraps a slider and exposes its value as an integer. The value is read from the slider once, when
 * the control is initialized. After that, each assignment to VariableValue stores the number and
 * raises ValueChanged with it, even if the number is unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for SubImageSliderControl.xaml
    /// </summary>
    public partial class ImageAccessorSliderControl : ExtendedUserControl
    {
        int value1;
        public ImageAccessorSliderControl()
        {
            InitializeComponent();
        }

        public event EventHandler<ImageAccessorSliderEventArgs> ValueChanged;

        void UserControl_Initialized(object sender, EventArgs e)
            {
            // The slider's double value is truncated toward zero, so 3.9 becomes 3.
            value1 = (int)this.manipulateSlider.Value;
            }
        public string ImageName
            {
            get
                {
                // The name is fixed and does not depend on the slider.
                return "Player";
                }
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
                    ValueChanged(this, new ImageAccessorSliderEventArgs(value));
                    }
                }
            }
        }




    #region helper classes

    public class ImageAccessorSliderEventArgs : EventArgs
    {
        public int value;

        public ImageAccessorSliderEventArgs(int value)
        {
            this.value = value;
        }
    }

    #endregion
}
