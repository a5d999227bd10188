/*
 * Pairs a focus point strategy type with its parameter and formats that parameter as an
 * invariant-culture string for display. Assigning FocusPointStrategyParameter converts the value
 * into the form its type expects. For user-defined points that is a Size parsed from text. For
 * center area and threshold it is a fraction from 0 to 1. The constructors store the value without
 * that conversion.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class FocusPointStrategyHelper
    {
        private FocusPointStrategyTypes focusPointStrategyType;
        private object focusPointStrategyParameter;


        /// <summary>
        /// Stores the parameter as given. Call ValidateStrategyParameter to convert it.
        /// </summary>
        public FocusPointStrategyHelper(FocusPointStrategyTypes type,object parameter)
        {

            this.focusPointStrategyType = type;
            this.focusPointStrategyParameter = parameter;            
        }

        /// <summary>
        /// The parameter starts as an empty string, which GetParameterString returns unchanged.
        /// </summary>
        public FocusPointStrategyHelper(FocusPointStrategyTypes type)
        {
            this.focusPointStrategyType = type;
            this.focusPointStrategyParameter = String.Empty;
        }

        public FocusPointStrategyTypes FocusPointStrategyType 
        {
            get
            {
                return this.focusPointStrategyType;
            }
        }

        public object FocusPointStrategyParameter
        {
            get
            {
                return this.focusPointStrategyParameter;
            }
            set
            {
                this.focusPointStrategyParameter = value;
                ValidateStrategyParameter();
            }
        }

        /// <summary>
        /// A Size and a double use invariant-culture formatting, and any other value uses its
        /// ToString.
        /// </summary>
        public string GetParameterString()
        {
            String displayStringParameter = String.Empty;

            if( this.focusPointStrategyParameter is Size)
            {
                Size sizeParameter = (Size)this.focusPointStrategyParameter;
                displayStringParameter = Utilities.PropertyConverter.GetInvariantStringFromSize(sizeParameter);
            }
            else if(this.focusPointStrategyParameter is Double)
            {
                var doubleParameter = Utilities.ObjectToConverters.ObjectToDouble(this.focusPointStrategyParameter, Double.NaN, true);
                displayStringParameter = Utilities.PropertyConverter.GetInvariantStringFromDouble(doubleParameter);
            }
            else
            {
                displayStringParameter = this.focusPointStrategyParameter.ToString();
            }

            return displayStringParameter;
        }
     
        /// <summary>
        /// Strategy types not listed keep their parameter untouched.
        /// </summary>
        public void ValidateStrategyParameter()
        {
            switch (this.focusPointStrategyType)
            {
                case FocusPointStrategyTypes.FocusOnMultiROIsUserDefinedPoints:
                    {
                        var stringParameter = Utilities.ObjectToConverters.ObjectToString(this.focusPointStrategyParameter, String.Empty);
                        // Semicolons become spaces before parsing, so "200;300" is read like "200
                        // 300". Size(1000,1000) is passed as the default.
                        var tempString = stringParameter.Replace(";", " ");
                        stringParameter = tempString;

                        this.focusPointStrategyParameter = Utilities.PropertyConverter.GetSizeFromString(stringParameter,new Size(1000,1000));
                        
                    }
                    break;
               
                case FocusPointStrategyTypes.CenterArea:                
                case FocusPointStrategyTypes.FocusOnThreshold:
                    {
                        // The value is converted to a double with 0.5 as the default. NaN, or a
                        // value outside 0 to 1 such as 1.5, is replaced by 0. NaN is caught
                        // by Double.IsNaN, since numeric comparisons with NaN are always false.
                        this.focusPointStrategyParameter = Utilities.ObjectToConverters.ObjectToDouble(this.focusPointStrategyParameter, 0.5, true);

                        if (Double.IsNaN((double)this.focusPointStrategyParameter)
                        || (double)this.focusPointStrategyParameter < 0.0
                        || (double)this.focusPointStrategyParameter > 1.0)
                        {
                            // This 0 is a boxed int, so GetParameterString formats it through its
                            // ToString branch.
                            this.focusPointStrategyParameter = 0;
                        }
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
