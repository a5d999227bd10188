/*
 * Event data for a parameter slider, holding an ID and a value as private fields.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public class ParameterSliderEventArgs : System.EventArgs
    {
        private int id;
        private int value;

        public ParameterSliderEventArgs(int id, int value)
        {
            this.id = id;
            this.value = value;
        }
    }

}
