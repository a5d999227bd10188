/*
 * Wraps one support point for a verification list, tracking whether it is verified, whether it is
 * the current entry, and a snapshot of its Z height. The snapshot starts at the point's Z when
 * wrapped and is refreshed only by SaveVerifiedZ. Later changes to the point's Z therefore reach
 * VerifiedZ only after that call.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// This class represents a view model for verified support points. It implements a standard notification of controls.
    /// </summary>
    public class VerifiableSupportPoint : Zenlelio.Micro.BindableObject
    {
        /// <summary>
        /// Attribute member for public property SupportPoint.
        /// </summary>
        private IPositionedRegion supportPoint;

        /// <summary>
        /// Attribute member for public property IsVerified.
        /// </summary>
        private bool isVerified;

        /// <summary>
        /// Attribute member for public property IsCurrentPoint.
        /// </summary>
        private bool isCurrentPoint;

        /// <summary>
        /// Attribute member for public property VerifiedZ.
        /// </summary>
        private double verifiedZ;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="VerifiableSupportPoint"/> class.
        /// </summary>
        /// <param name="supportPoint">The support point.</param>
        public VerifiableSupportPoint(IPositionedRegion supportPoint)
        {
            this.supportPoint = supportPoint;
            // A null support point throws here, because its Z is read at construction.
            this.verifiedZ = supportPoint.Z;
        }

        /// <summary>
        /// Gets the support point.
        /// </summary>
        /// <value>
        /// The support point.
        /// </value>
        public IPositionedRegion SupportPoint
        {
            get { return this.supportPoint; }
            // Replacing the point neither refreshes verifiedZ nor raises a change notification.
            internal set { this.supportPoint = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is verified.
        /// </summary>
        /// <value>
        /// If true, the image in the support point has been verified.
        /// </value>
        public bool IsVerified
        {
            get { return this.isVerified; }
            set
            {
                // Notification is raised only on an actual change, so assigning the same value
                // again does not update bound controls.
                if (this.isVerified != value)
                {
                    this.isVerified = value;
                    this.OnPropertyChanged("IsVerified");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is the current point in the support point verification list.
        /// </summary>
        /// <value>
        /// If true, this instance is the current point in the support point verification list.
        /// </value>
        public bool IsCurrentPoint
        {
            get { return this.isCurrentPoint; }
            set
            {
                if (this.isCurrentPoint != value)
                {
                    this.isCurrentPoint = value;
                    this.OnPropertyChanged("IsCurrentPoint");
                }
            }
        }

        /// <summary>
        /// Gets the value of the support point's Z position after it has passed the verification. If it has not been verified yet, this value is the support point's initial Z position.
        /// </summary>
        /// <value>
        /// The value of the support point's Z position after it has been verified.
        /// </value>
        public double VerifiedZ
        {
            // No change notification is raised for this property, so bound controls learn of a new
            // value after SaveVerifiedZ only if they read it again.
            get { return this.verifiedZ; }
        }

        /// <summary>
        /// Saves the support point's actual Z position as verified Z position. Call it after the support point has passed the verification.
        /// </summary>
        public void SaveVerifiedZ()
        {
            // Z is read from the point held now, which may have been replaced through the internal
            // setter since construction.
            this.verifiedZ = this.supportPoint.Z;
        }
    }
}
