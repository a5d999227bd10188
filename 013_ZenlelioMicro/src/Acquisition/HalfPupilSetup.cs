/*
 * Stores the start angle of the half-pupil dimension, clamps it to 0 through 359 whenever it is
 * set or loaded, and reports an expected index range of 0 to 2 for that dimension. Cloning and
 * saving go through the backing field, so neither raises a change event.
 */
using System.Xml.Serialization;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Acquisition;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// The setup of the half pupil dimension.
    /// </summary>
    public class HalfPupilSetup : DimensionSetup
    {
        private const int DefaultStartAngle = 0;

        private int startAngle;

        /// <summary>
        /// Gets and sets the start angle, limited to [0..359]
        /// </summary>
        public int StartAngle
        {
            set
            {
                // Both comparisons are needed. The first skips identical input, and the second
                // catches input that clips to the stored value: with 359 stored, assigning 400
                // clips to 359, so no event fires.
                if (startAngle != value)
                {
                    int previousStartAngle = startAngle;
                    startAngle = GetClippedStartAngle(value);

                    if (startAngle != previousStartAngle)
                    {
                        OnRoutedPropertyChanged("StartAngle", this);
                    }
                }
            }

            get { return startAngle; }
        }

        /// <summary>
        /// Clip the given start angle to the range [0..359].
        /// </summary>
        /// <param name="startAngle"></param>
        /// <returns></returns>
        public static int GetClippedStartAngle(int startAngle)
        {
            if (startAngle < 0)
            {
                return 0;
            }
            if (startAngle > 359)
            {
                return 359;
            }

            return startAngle;
        }

        /// <summary>
        /// Returns a copy of this setup.
        /// </summary>
        /// <returns>The copy of this setup.</returns>
        public override object Clone()
        {
            HalfPupilSetup clone = new HalfPupilSetup();

            SetClone(clone, this);

            // Written to the field, so the clone raises no routed property change.
            clone.startAngle = StartAngle;

            return clone;
        }

        public override ImageDimensionRange GetExpectedRange()
        {
            // This ImageDimensionRange is inclusive.
            var imageDimensionRange = new ImageDimensionRange(ImageDimension.HalfPupil, 0, 2);
            // The range 0 to 2 covers three index values.
            return imageDimensionRange;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // After base loading, the angle is read through the property, so a stored -10 becomes
            // 0, and a missing element yields 0.
            base.LoadFromXmlCore(st);

            //the StartAngle have to be limited!
            StartAngle = st.GetElementValue<int>("StartAngle", DefaultStartAngle);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetElementValue("StartAngle", startAngle);

            base.SaveToXmlCore(st);
        }
    }
}
