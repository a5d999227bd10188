/*
 * Holds a depth-stack setup in micrometres: the first and last slice positions, the slice
 * interval, an offset, and the center-mode and keep-interval flags. GetExpectedRange turns first,
 * last and interval into a slice count through ZStackCalculations and reports it as a ZSlice range
 * starting at 0. Positions are saved as Distance elements tagged with the unit "um", and loading
 * accepts only distances carrying that tag, so a saved setup reads back into the same fields.
 * Clone copies every value through the public setters, each of which raises a routed property
 * change.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// ZStack setup. Holds data for the z stack acquisition.
    /// </summary>
    [CLSCompliant(false)]
    public class ZStackSetup : DimensionSetup
    {
        #region Fields

        /// <summary>
        /// First Z stack slice position.
        /// </summary>
        private double first = -2.0;

        /// <summary>
        /// Last Z stack slice position.
        /// </summary>
        private double last = 2.0;

        /// <summary>
        /// Z stack slice interval distance.
        /// </summary>
        private double interval = 1.0;

        /// <summary>
        /// Flag determining if Z stack slice interval should be kept during acquisition.
        /// </summary>
        private bool isIntervalKept = true;

        /// <summary>
        /// Flag indicating if this Z stack setup is in center mode.</summary>
        private bool isCenterMode;

        /// <summary>
        /// Z stack offset.
        /// </summary>
        private double offset;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets a value indicating whether the Z stack setup is in center mode..
        /// </summary>
        public bool IsCenterMode
        {
            get { return this.isCenterMode; }
            set
            {
                // The flag properties raise their event only when the value actually changes.
                if (value != this.isCenterMode)
                {
                    this.isCenterMode = value;
                    this.OnRoutedPropertyChanged("IsCenterMode", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets z stack first slice position in micrometers.
        /// </summary>
        /// <value>
        /// The first z stack slice position.
        /// </value>
        public double First
        {
            get
            {
                return this.first;
            }

            set
            {
                // First, Last, Interval and Offset raise their change event on every assignment,
                // even when the value is unchanged, unlike the flag properties.
                this.first = value;
                this.OnRoutedPropertyChanged("First", this);
            }
        }

        /// <summary>
        /// Gets or sets z stack last slice position in micrometer.
        /// </summary>
        /// <value>
        /// The last z stack slice position.
        /// </value>
        public double Last
        {
            get
            {
                return this.last;
            }

            set
            {
                this.last = value;
                this.OnRoutedPropertyChanged("Last", this);
            }
        }

        /// <summary>
        /// Gets or sets the distance between two slices.
        /// </summary>
        /// <value>
        /// The interval between two z stack slices.
        /// </value>
        public double Interval
        {
            get
            {
                return this.interval;
            }

            set
            {
                this.interval = value;
                this.OnRoutedPropertyChanged("Interval", this);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [keeps interval].
        /// </summary>
        /// <value>
        /// <c>true</c> if [keeps interval]; otherwise, <c>false</c>.
        /// </value>
        public bool IsIntervalKept
        {
            get
            {
                return this.isIntervalKept;
            }

            set
            {
                if (value != this.isIntervalKept)
                {
                    this.isIntervalKept = value;
                    this.OnRoutedPropertyChanged("IsIntervalKept", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets z stack offset.
        /// </summary>
        /// <value>
        /// The z stack offset.
        /// </value>
        public double Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
                this.OnRoutedPropertyChanged("Offset", this);
            }
        }
        #endregion


        /// <summary>
        /// Creates a deep copy (clone) of this ZStackSetup instance.
        /// </summary>
        /// <returns>Returns the deep copy.</returns>
        public override object Clone()
        {
            ZStackSetup st = new ZStackSetup();
            // Base data is copied first, then each value through its setter, so the new instance
            // raises one change event per property.
            this.SetClone(st, this);
            st.IsCenterMode = this.IsCenterMode;
            st.IsIntervalKept = this.IsIntervalKept;
            st.Offset = this.Offset;
            st.First = this.First;
            st.Last = this.Last;
            st.Interval = this.Interval;
            return st;
        }

        /// <summary>
        /// Returns the range with which images acquired with this setup will be described.
        /// </summary>
        /// <returns>
        /// The range of the image data acquired with this acquisition setup.
        /// </returns>
        /// <remarks>
        /// <para>Use this method if you want to know in what range subsequent acquired images are distributed over.</para>
        /// </remarks>
        public override ImageDimensionRange GetExpectedRange()
        {
            // The slice count comes entirely from ZStackCalculations; this method only wraps it as
            // a ZSlice range starting at index 0.
            int sliceCount = ZStackCalculations.GetSliceCount(this.First, this.Last, this.Interval);

            return new ImageDimensionRange(ImageDimension.Z, 0, sliceCount);
        }

        #region Load/Save

        /// <summary>
        /// Allows to load the data of this IXPersistable object from an IXStorage object.
        /// </summary>
        /// <param name="st">The IXStorage object from which the data should be loaded.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.IsCenterMode = st.GetElementValue("IsCenterMode", false);
            this.IsIntervalKept = st.GetElementValue("IsIntervalKept", true);
            // Offset is read as a plain number, unlike the three positions below, which are nested
            // Distance elements.
            this.Offset = st.GetElementValue("Offset", 0.0);

            // Load First
            IXStorage stFirst = st.GetElement("First");
            if (stFirst != null)
            {
                if (stFirst.HasElement("Distance"))
                {
                    // A fresh item receives the stored distance; if the stored unit is not "um",
                    // first keeps its previous value, -2 for a new setup.
                    DistanceUnitItem value = DistanceUnitItem.FromMicrometers(0);
                    stFirst.GetElement("Distance").LoadElementData(value);
                    // Only distances tagged "um" are accepted, matching what SaveToXmlCore writes.
                    if (value.DefaultUnitFormat == "um")
                    {
                        // The field is set directly so no event fires yet; the three events are
                        // raised together at the end.
                        this.first = value.TotalMicrometers;
                    }
                }
            }

            // Load Last
            IXStorage stLast = st.GetElement("Last");
            if (stLast != null)
            {
                if (stLast.HasElement("Distance"))
                {
                    // Same rule for the last position: without a "um" distance it keeps its
                    // previous value, 2 for a new setup.
                    DistanceUnitItem value = DistanceUnitItem.FromMicrometers(0.01);
                    stLast.GetElement("Distance").LoadElementData(value);
                    if (value.DefaultUnitFormat == "um")
                    {
                        this.last = value.TotalMicrometers;
                    }
                }
            }

            // Load Interval
            IXStorage stInt = st.GetElement("Interval");
            if (stInt != null)
            {
                if (stInt.HasElement("Distance"))
                {
                    // Same rule for the interval, which keeps 1 for a new setup when no "um"
                    // distance is stored.
                    DistanceUnitItem value = DistanceUnitItem.FromMicrometers(0.01);
                    stInt.GetElement("Distance").LoadElementData(value);
                    if (value.DefaultUnitFormat == "um")
                    {
                        this.interval = value.TotalMicrometers;
                    }
                }
            }

            // Raised even when nothing was loaded, so listeners always re-read all three positions
            // after a load.
            this.OnRoutedPropertyChanged("First", this);
            this.OnRoutedPropertyChanged("Last", this);
            this.OnRoutedPropertyChanged("Interval", this);
        }

        /// <summary>
        /// Allows to save the data of this IXPersistable object to an IXStorage object.
        /// </summary>
        /// <param name="st">An IXStorage object that gets assigned to the IXPersistable object.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetElementValue("IsCenterMode", this.isCenterMode);
            st.SetElementValue("IsIntervalKept", this.isIntervalKept);
            st.SetElementValue("Offset", this.offset);

            // Save First
            IXStorage stFirst = st.AddElement("First");
            // Each position is converted from micrometres and tagged "um", so LoadFromXmlCore
            // accepts it when reading.
            DistanceUnitItem first = DistanceUnitItem.FromMicrometers(this.first);
            first.DefaultUnitFormat = "um";
            stFirst.SaveAddElementData("Distance", first);

            // Save Last
            IXStorage stLast = st.AddElement("Last");
            DistanceUnitItem last = DistanceUnitItem.FromMicrometers(this.last);
            last.DefaultUnitFormat = "um";
            stLast.SaveAddElementData("Distance", last);

            // Save Interval
            IXStorage stInt = st.AddElement("Interval");
            DistanceUnitItem interval = DistanceUnitItem.FromMicrometers(this.interval);
            interval.DefaultUnitFormat = "um";
            stInt.SaveAddElementData("Distance", interval);

            // Unlike loading, which reads the base data first, saving writes the base data after
            // this class's elements.
            base.SaveToXmlCore(st);
        }
        #endregion
    }
}
