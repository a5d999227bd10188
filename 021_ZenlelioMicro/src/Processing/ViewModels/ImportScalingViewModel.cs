/*
 * Holds the pixel scale and unit for the X and Y axes, plus a flag for using active scaling. While
 * ScalingChained is true, every scale or unit setter copies its value to the other axis, so both
 * axes stay equal. The equality guard in each setter ends the copy after one round trip. Turning
 * chaining on copies the X values onto Y.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using Zenlelio.Micro.Reflection;

    using Zenlelio.Micro.Processing.Import;
    using Zenlelio.Micro.Processing.ViewModels;
    
    /// <summary>
    /// View model for the scaling parameters
    /// </summary>
    [DataContextEntry("ImportScalingViewModel")]	
    public class ImportScalingViewModel : ViewModelBase, IImportScalingViewModel
    {
        #region Members
        private bool useActiveScaling;
        private bool scalingChained;

        private double scaleX;
        private double scaleY;

        private ScalingMeasuredUnit selectedScalingUnitItemX;
        private ScalingMeasuredUnit selectedScalingUnitItemY;
        #endregion

        #region Constructors
        /// <summary>
        /// The chain flag is still false while the units and scales are first set, so X and Y are
        /// assigned independently. Enabling the flag last copies X onto Y, which already holds the
        /// same values.
        /// </summary>
        public ImportScalingViewModel()
        {
            // The field already defaults to false, so this assignment raises no notification.
            this.UseActiveScaling = false;

            this.SelectedScalingUnitItemX = ScalingMeasuredUnit.Micrometers;
            this.SelectedScalingUnitItemY = ScalingMeasuredUnit.Micrometers;
            this.ScaleX = 1;
            this.ScaleY = 1;

            this.ScalingChained = true;
        }
        #endregion

        #region Properties

        #region Scaling
        public bool ScalingChained
        {
            get 
            { 
                return this.scalingChained; 
            }
            set
            {
                if (value != this.scalingChained)
                {
                    this.scalingChained = value;
                    this.OnPropertyChanged("ScalingChained");

                    // Only turning chaining on syncs the axes, with X winning; turning it off
                    // leaves both axes as they are.
                    if (this.scalingChained)
                    {
                        this.ScaleY = this.ScaleX;
                        this.SelectedScalingUnitItemY = this.SelectedScalingUnitItemX;
                    }
                }
            }
        }

        public double ScaleX
        {
            get
            {
                return this.scaleX;
            }
            set
            {
                if (value != this.scaleX)
                {
                    this.scaleX = value;
                    this.OnPropertyChanged("ScaleX");

                    // With chaining on, setting ScaleX to 2 stores 2 and sets ScaleY to 2, whose
                    // setter sets ScaleX to 2 again. That value equals the field, so the guard
                    // ends the recursion; without the guard the two setters would call each other
                    // endlessly.
                    if (this.ScalingChained)
                    {
                        this.ScaleY = this.scaleX;
                    }
                }
            }
        }

        public double ScaleY
        {
            get
            {
                return this.scaleY;
            }
            set
            {
                if (value != this.scaleY)
                {
                    this.scaleY = value;
                    this.OnPropertyChanged("ScaleY");

                    if (this.ScalingChained)
                    {
                        // This is the same round trip started from Y; the write back to X is
                        // ignored once the values match.
                        this.ScaleX = this.scaleY;
                    }
                }
            }
        }

        public ScalingMeasuredUnit SelectedScalingUnitItemX
        {
            get
            {
                return this.selectedScalingUnitItemX;
            }
            set
            {
                if (value != this.selectedScalingUnitItemX)
                {
                    this.selectedScalingUnitItemX = value;
                    this.OnPropertyChanged("SelectedScalingUnitItemX");

                    if (this.ScalingChained)
                    {
                        // Units chain the same way: Y's setter writes the value back to X, and the
                        // equality check then ignores it.
                        this.SelectedScalingUnitItemY = this.selectedScalingUnitItemX;
                    }
                }
            }
        }

        public ScalingMeasuredUnit SelectedScalingUnitItemY
        {
            get
            {
                return this.selectedScalingUnitItemY;
            }
            set
            {
                if (value != this.selectedScalingUnitItemY)
                {
                    this.selectedScalingUnitItemY = value;
                    this.OnPropertyChanged("SelectedScalingUnitItemY");

                    if (this.ScalingChained)
                    {
                        this.SelectedScalingUnitItemX = this.selectedScalingUnitItemY;
                    }
                }
            }
        }

        public bool UseActiveScaling
        {
            get
            {
                return this.useActiveScaling;
            }
            set
            {
                if (value != this.useActiveScaling)
                {
                    this.useActiveScaling = value;
                    // Changing the flag also notifies ActiveScalingValueX and ActiveScalingValueY,
                    // so bindings on those names read them again.
                    this.OnPropertyChanged("UseActiveScaling");
                    this.OnPropertyChanged("ActiveScalingValueX");
                    this.OnPropertyChanged("ActiveScalingValueY");
                }
            }
        }

        /// <summary>
        /// Runs with the current chain state: if chained, setting ScaleX to 1 already sets ScaleY,
        /// and the next line does nothing. ScalingChained itself is not reset.
        /// </summary>
        public void ResetToDefaults()
        {
            this.UseActiveScaling = false;

            this.ScaleX = 1;
            this.ScaleY = 1;
            this.SelectedScalingUnitItemX = ScalingMeasuredUnit.Micrometers;
            this.SelectedScalingUnitItemY = ScalingMeasuredUnit.Micrometers;
            
            // UseActiveScaling's setter raises nothing when the value was already false, so these
            // names are notified explicitly to force a refresh.
            this.OnPropertyChanged("UseActiveScaling");
            this.OnPropertyChanged("ActiveScalingValueX");
            this.OnPropertyChanged("ActiveScalingValueY");
        }
        #endregion
        #endregion
    }
}
