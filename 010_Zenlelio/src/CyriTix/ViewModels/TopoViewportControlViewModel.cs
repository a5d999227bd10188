/*
 * Holds the measurement tool chosen for the 3D surface view and raises a change notification
 * through BindableObject only when a different tool object is assigned.
 */
using Zenlelio.Micro;
using System;

using CyriTix.Controls;

namespace CyriTix.ViewModels
{
    public class TopoViewportControlViewModel 
        : BindableObject
    {
        #region Fields

        private TopoMeasurementTool selectedMeasurementTool;

        #endregion // Fields


        #region Properties

        public TopoMeasurementTool SelectedMeasurementTool
        {
            get
            {
                return this.selectedMeasurementTool;
            }
            set
            {
                // The comparison is by reference, so assigning the same instance again, or null
                // over null, raises nothing, while an equal but distinct object still notifies.
                if (Object.ReferenceEquals(this.selectedMeasurementTool, value) == false)
                {
                    this.selectedMeasurementTool = value;
                    this.OnPropertyChanged("SelectedMeasurementTool");
                }
            }
        }

        #endregion // Properties
    }
}
