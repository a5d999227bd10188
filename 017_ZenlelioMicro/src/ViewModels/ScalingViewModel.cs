/*
 * Wraps an image scaling record for display. The constructor stores the result of Clone on the
 * given scaling, or a new empty one, and Dispose disposes that stored instance. The class adds a
 * display name, an active flag checked against the scaling manager's active scaling, and a test
 * for whether X and Y values differ. The string value properties and the type are held in the view
 * model itself and are never written to the wrapped scaling.
 */
using System;

namespace Zenlelio.Micro.ViewModels
{
    using Zenlelio.Micro.Document;
    using CyriTix;

    /// <summary>
    /// ScalingViewModel is a view model performing wrapping of Scaling document
    /// </summary>
    public class ScalingViewModel : BindableObject, IDisposable
    {
        /// <summary>
        /// Underlying scaling
        /// </summary>
        private readonly Scaling scaling;
        /// <summary>
        /// Plain text fields behind the value properties; nothing in this class fills them from the
        /// scaling.
        /// </summary>
        private string scalingValueX;
        private string scalingValueY;
        private string scalingBase;
        private ScalingType scalingType;

        /// <summary>
        /// Initializes a new instance of the ScalingViewModel class
        /// </summary>
        /// <param name="scalingSource">Scaling to be associated to view model</param>
        public ScalingViewModel(Scaling scalingSource)
        {
            if (scalingSource != null)
            {
                // Only the result of Clone is stored, so Dispose and later edits act on that
                // instance rather than on the constructor argument.
                this.scaling = scalingSource.Clone();
                // The name is copied explicitly after cloning.
                this.scaling.Name = scalingSource.Name;
            }
            else
            {
                this.scaling = new Scaling();
            }
            // With a source the type comes from it; otherwise it comes from the newly created
            // scaling.
            this.scalingType = scalingSource != null ? scalingSource.Type : this.scaling.Type;
        }


        /// <summary>
        /// Initializes a new instance of the ScalingViewModel class
        /// </summary>
        /// <param name="scalingSource">Scaling to be associated to view model</param>
        public ScalingViewModel(Scaling scalingSource, ScalingType type)
        {
            if (scalingSource != null)
            {
                this.scaling = scalingSource.Clone();
                this.scaling.Name = scalingSource.Name;
            }
            else
            {
                this.scaling = new Scaling();
            }
            // Here the passed type wins over the source's own type, and it decides whether
            // DisplayName shows a localized label or the file name.
            this.scalingType = type;
        }

        public Scaling Scaling
        {
            get
            {
                // Returns the view model's own stored instance, not the object passed to the
                // constructor.
                return this.scaling;
            }
        }

        /// <summary>
        /// Gets a value indicating whether scaling view model is marked as active
        /// </summary>
        public bool IsActive
        {
            get
            {
                // False when no scaling is active; otherwise the result is whatever EqualsHardware
                // reports for the stored instance.
                if ((ScalingManager.Instance.ActiveScaling != null) && ScalingManager.Instance.ActiveScaling.EqualsHardware(this.scaling))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets value in X dimension
        /// </summary>
        public string ScalingValueX
        {
            get 
            {
                return scalingValueX;
            }
            set
            {
                // Stored only in this view model; the wrapped scaling is not changed.
                scalingValueX = value;
            }
        }

        /// <summary>
        /// Gets or sets value in Y dimension
        /// </summary>
        public string ScalingValueY
        {
            get
            {
                return scalingValueY;
            }
            set
            {
                scalingValueY = value;
            }
        }

        /// <summary>
        /// Gets or sets value for the base of the scaling unit
        /// </summary>
        public string ScalingBase
        {
            get
            {
                return scalingBase;
            }
            set
            {
                scalingBase = value;
            }
        }
        
        /// <summary>
        /// Gets or sets type of scaling
        /// </summary>
        public ScalingType Type
        {
            get 
            {
                return this.scalingType;
            }
            set
            {
                this.scalingType = value;
            }
        }

        /// <summary>
        /// Gets name being displayed
        /// </summary>
        public string DisplayName
        {
            get
            {
                string name;

                // Objective and Instrument types show a localized label wrapped in dashes instead
                // of a name. For example, Objective looks up the key "ScalingStatusBar_Objective"
                // with "Objective" as the second argument.
                if (this.scalingType == ScalingType.Objective || this.scalingType == ScalingType.Instrument)
                {
                    name = "-" + Localizer.Instance.GetString("ScalingStatusBar_" + this.scalingType.ToString(), this.scalingType.ToString()) + "-";
                }
                else if (this.scaling.Name.EndsWith(Scaling.Extension, StringComparison.Ordinal))
                {
                    // Drops from the end of the name as many characters as Scaling.Extension has.
                    name = this.scaling.Name.Substring(0, this.scaling.Name.Length - Scaling.Extension.Length);
                }
                else
                {
                    name = this.scaling.Name;
                }

                return name;
            }
        }

        /// <summary>
        /// Method to check items collection (ScalingItem) for presence of y scaling which may be used for decision what to display (one or two values for x and y)
        /// </summary>
        /// <returns>True if Y scaling value entity is relevant</returns>
        public bool ContainsRelevantScalingValueY()
        {
            // Y counts only when Items holds an entry keyed "Y" and its value differs from X;
            // equal values give false, so one value can stand for both.
            if (this.Scaling.Items.Contains(ImageDimension.Y.ToString()))
            {
                if (!this.scaling[ImageDimension.X].Equals(this.scaling[ImageDimension.Y]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Implementing IDisposable and explicitly disposing object
        /// </summary>
        public void Dispose()
        {
            // Disposes only the stored instance, never the constructor argument itself.
            this.scaling.Dispose();
        }
    }
}
