using System.Diagnostics;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains the recommended settings for the ratio chart.
    /// </summary>
    public class PhysiologyChartSettings : MetadataStore
    {
        /// <summary>
        /// Gets whether there is a set value for <see cref="SampleValue "/>.
        /// </summary>
        /// <seealso cref="SampleValue "/>
        public bool HasSampleValue
        {
            get { return this.HasValue("SampleValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="XAxisUnit "/>.
        /// </summary>
        /// <seealso cref="XAxisUnit "/>
        public bool HasXAxisUnit
        {
            get { return this.HasValue("XAxisUnit"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="XAxisUnitType"/>.
        /// </summary>
        /// <seealso cref="XAxisUnitType"/>
        public bool HasXAxisUnitType
        {
            get { return this.HasValue("XAxisUnitType"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="XAxisScalingType"/>.
        /// </summary>
        /// <seealso cref="XAxisScalingType"/>
        public bool HasXAxisScalingType
        {
            get { return this.HasValue("XAxisScalingType"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="YAxisScalingType"/>.
        /// </summary>
        /// <seealso cref="YAxisScalingType"/>
        public bool HasYAxisScalingType
        {
            get { return this.HasValue("YAxisScalingType"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="TickSettingType"/>.
        /// </summary>
        /// <seealso cref="TickSettingType"/>
        public bool HasTickSettingType
        {
            get { return this.HasValue("TickSettingType"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="XAxisMinValue"/>.
        /// </summary>
        /// <seealso cref="XAxisMinValue"/>
        public bool HasXAxisMinValue
        {
            get { return this.HasValue("XAxisMinValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="MaxXAxisMinValue"/>.
        /// </summary>
        /// <seealso cref="MaxXAxisMinValue"/>
        public bool HasMaxXAxisMinValue
        {
            get { return this.HasValue("MaxXAxisMinValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="XAxisMaxValue"/>.
        /// </summary>
        /// <seealso cref="XAxisMaxValue"/>
        public bool HasXAxisMaxValue
        {
            get { return this.HasValue("XAxisMaxValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="MinXAxisMaxValue"/>.
        /// </summary>
        /// <seealso cref="MinXAxisMaxValue"/>
        public bool HasMinXAxisMaxValue
        {
            get { return this.HasValue("MinXAxisMaxValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="YAxisMinValue"/>.
        /// </summary>
        /// <seealso cref="YAxisMinValue"/>
        public bool HasYAxisMinValue
        {
            get { return this.HasValue("YAxisMinValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="MaxYAxisMinValue"/>.
        /// </summary>
        /// <seealso cref="MaxYAxisMinValue"/>
        public bool HasMaxYAxisMinValue
        {
            get { return this.HasValue("MaxYAxisMinValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="YAxisMaxValue"/>.
        /// </summary>
        /// <seealso cref="YAxisMaxValue"/>
        public bool HasYAxisMaxValue
        {
            get { return this.HasValue("YAxisMaxValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="MinYAxisMaxValue"/>.
        /// </summary>
        /// <seealso cref="MinYAxisMaxValue"/>
        public bool HasMinYAxisMaxValue
        {
            get { return this.HasValue("MinYAxisMaxValue"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="TickSettingMinimum"/>.
        /// </summary>
        /// <seealso cref="TickSettingMinimum"/>
        public bool HasTickSettingMinimum
        {
            get { return this.HasValue("TickSettingMinimum"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="TickSettingMinimumMax"/>.
        /// </summary>
        /// <seealso cref="TickSettingMinimumMax"/>
        public bool HasTickSettingMinimumMax
        {
            get { return this.HasValue("TickSettingMinimumMax"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="TickSettingMajor"/>.
        /// </summary>
        /// <seealso cref="TickSettingMajor"/>
        public bool HasTickSettingMajor
        {
            get { return this.HasValue("TickSettingMajor"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="TickSettingMajorMin"/>.
        /// </summary>
        /// <seealso cref="TickSettingMajorMin"/>
        public bool HasTickSettingMajorMin
        {
            get { return this.HasValue("TickSettingMajorMin"); }
        }

        /// <summary>
        /// Gets or sets the sampling of the chart.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasSampleValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int SampleValue
        {
            // -1 is returned when no sampling is stored; HasSampleValue tells this apart from a
            // stored -1.
            get { return this.GetValue("SampleValue", -1); }
            set { this.SetValue("SampleValue", value); }
        }

        /// <summary>
        /// Gets or sets the unit of the x-axis (probably seconds).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasXAxisUnit"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string XAxisUnit
        {
            // An empty string is the fallback; use HasXAxisUnit to tell a missing value from a
            // stored empty one.
            get { return this.GetValue("XAxisUnit", string.Empty); }
            set { this.SetValue("XAxisUnit", value); }
        }

        /// <summary>
        /// Gets or sets the unit time of the x-axis (probably TimePoint).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasXAxisUnitType"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string XAxisUnitType
        {
            get { return this.GetValue("XAxisUnitType", string.Empty); }
            set { this.SetValue("XAxisUnitType", value); }
        }

        /// <summary>
        /// Gets or sets the type of scaling of the x-axis (probably manual).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasXAxisScalingType"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string XAxisScalingType
        {
            get { return this.GetValue("XAxisScalingType", string.Empty); }
            set { this.SetValue("XAxisScalingType", value); }
        }

        /// <summary>
        /// Gets or sets the type of scaling of the y-axis (probably manual).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasYAxisScalingType"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string YAxisScalingType
        {
            get { return this.GetValue("YAxisScalingType", string.Empty); }
            set { this.SetValue("YAxisScalingType", value); }
        }

        /// <summary>
        /// Gets or sets the type of setting of ticks (probably manual).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasTickSettingType"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string TickSettingType
        {
            get { return this.GetValue("TickSettingType", string.Empty); }
            set { this.SetValue("TickSettingType", value); }
        }

        /// <summary>
        /// Gets or sets the minimum x-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasXAxisMinValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double XAxisMinValue
        {
            // 0.0 is returned both when the value is unset and when 0.0 is stored, so use
            // HasXAxisMinValue to tell them apart.
            get { return this.GetValue("XAxisMinValue", 0.0); }
            set { this.SetValue("XAxisMinValue", value); }
        }

        /// <summary>
        /// Gets or sets the maximum minimum x-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasMaxXAxisMinValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double MaxXAxisMinValue
        {
            // The same 0.0 fallback applies here; HasMaxXAxisMinValue tells whether a value was
            // stored.
            get { return this.GetValue("MaxXAxisMinValue", 0.0); }
            set { this.SetValue("MaxXAxisMinValue", value); }
        }

        /// <summary>
        /// Gets or sets the maximum x-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasXAxisMaxValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double XAxisMaxValue
        {
            // A missing maximum also reads as 0.0, so an unset range reads as 0 to 0.
            get { return this.GetValue("XAxisMaxValue", 0.0); }
            set { this.SetValue("XAxisMaxValue", value); }
        }

        /// <summary>
        /// Gets or sets the minimum maximum x-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasMinXAxisMaxValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double MinXAxisMaxValue
        {
            // The fallback is 0.0; check HasMinXAxisMaxValue before relying on it.
            get { return this.GetValue("MinXAxisMaxValue", 0.0); }
            set { this.SetValue("MinXAxisMaxValue", value); }
        }

        /// <summary>
        /// Gets or sets the minimum y-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasYAxisMinValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double YAxisMinValue
        {
            // The fallback is 0.0; HasYAxisMinValue tells whether a value was stored.
            get { return this.GetValue("YAxisMinValue", 0.0); }
            set { this.SetValue("YAxisMinValue", value); }
        }

        /// <summary>
        /// Gets or sets the maximum minimum y-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasMaxYAxisMinValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double MaxYAxisMinValue
        {
            // The fallback is 0.0; HasMaxYAxisMinValue tells whether a value was stored.
            get { return this.GetValue("MaxYAxisMinValue", 0.0); }
            set { this.SetValue("MaxYAxisMinValue", value); }
        }

        /// <summary>
        /// Gets or sets the maximum y-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasYAxisMaxValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double YAxisMaxValue
        {
            // A missing y maximum reads as 0.0, so an unset y range reads as 0 to 0.
            get { return this.GetValue("YAxisMaxValue", 0.0); }
            set { this.SetValue("YAxisMaxValue", value); }
        }

        /// <summary>
        /// Gets or sets the minimum maximum y-axis value.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasMinYAxisMaxValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double MinYAxisMaxValue
        {
            // The fallback is 0.0; HasMinYAxisMaxValue tells whether a value was stored.
            get { return this.GetValue("MinYAxisMaxValue", 0.0); }
            set { this.SetValue("MinYAxisMaxValue", value); }
        }

        /// <summary>
        /// Gets or sets the x-axis tick settings minimum.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasTickSettingMinimum"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int TickSettingMinimum
        {
            // 0 is the fallback when the tick minimum is unset.
            get { return this.GetValue("TickSettingMinimum", 0); }
            set { this.SetValue("TickSettingMinimum", value); }
        }

        /// <summary>
        /// Gets or sets the x-axis tick settings minimum minimum.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int TickSettingMinimumMin
        {
            // This value has no matching Has property, so an unset value cannot be told apart from
            // a stored 0.
            get { return this.GetValue("TickSettingMinimumMin", 0); }
            set { this.SetValue("TickSettingMinimumMin", value); }
        }

        /// <summary>
        /// Gets or sets the x-axis tick settings minimum maximum.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasTickSettingMinimumMax"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int TickSettingMinimumMax
        {
            // 0 is the fallback when this value is unset.
            get { return this.GetValue("TickSettingMinimumMax", 0); }
            set { this.SetValue("TickSettingMinimumMax", value); }
        }

        /// <summary>
        /// Gets or sets the x-axis tick settings major.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasTickSettingMajor"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int TickSettingMajor
        {
            // 0 is the fallback when the major tick setting is unset.
            get { return this.GetValue("TickSettingMajor", 0); }
            set { this.SetValue("TickSettingMajor", value); }
        }

        /// <summary>
        /// Gets or sets the x-axis tick settings major minimum.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasTickSettingMajorMin"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int TickSettingMajorMin
        {
            // 0 is the fallback when this value is unset.
            get { return this.GetValue("TickSettingMajorMin", 0); }
            set { this.SetValue("TickSettingMajorMin", value); }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public PhysiologyChartSettings Clone()
        {
            // No extra fields exist here, so the base AddClonedItems copies every setting.
            PhysiologyChartSettings clone = new PhysiologyChartSettings();
            this.AddClonedItems(clone);
            return clone;
        }
    }
}
