/*
 * Stores one interactive measurement result and turns its unscaled value into the user's unit. A
 * result built from DefaultValue and MeasureUnitType gets its Value and Unit only when
 * SetFormattedValue runs. That method scales through MeasurementFormat according to MeasureUnit
 * and builds the unit text. SaveToXml and LoadFromXml persist the names, the formatted value with
 * its type name, the unit text and both flags. DefaultValue, MeasureUnit and MeasureUnitType are
 * not persisted.
 */
using System;
using System.ComponentModel;

using Zenlelio.Micro.Utilities; 

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    /// <summary>
    /// This class represents a result of a interactive measurement.
    /// It holds the name, pixel values etc.
    /// </summary>
    [Serializable]
    public class MeasureResult : IXPersistable
    {
        /// <summary>
        /// Default-Konstruktor
        /// </summary>
        public MeasureResult()
        {
        }

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="name">The name of the measurement value.</param>
        /// <param name="value">The measurement value in pixel.</param>
        /// <param name="unit">The unit of the value.</param>
        public MeasureResult(string name, object value, string unit)
        {
            Name = name;
            LocalizedName = name;
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="name">The name of the measurement value.</param>
        /// <param name="localizedName">The localized name of the measurement value.</param>
        /// <param name="value">The measurement value in pixel.</param>
        /// <param name="unit">The unit of the value.</param>
        public MeasureResult(string name, string localizedName, object value, string unit)
        {
            Name = name;
            LocalizedName = localizedName;
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// Construktor
        /// </summary>
        /// <param name="name">The name of the measurement value.</param>
        /// <param name="localizedName">The localized name of the measurement value.</param>
        /// <param name="defaultValue">The unscaled measurement value.</param>
        /// <param name="unitType">The unit type of the value.</param>
        public MeasureResult(string name, string localizedName, object defaultValue, MeasureUnitType unitType)
        {
            // This form leaves Value and Unit null until SetFormattedValue is called.
            Name = name;
            LocalizedName = localizedName;
            DefaultValue = defaultValue;
            MeasureUnitType = unitType;
        }

        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public object DefaultValue { get; set; }
        public MeasureUnit MeasureUnit { get; set; }

        public object Value { get; set; }

        public string Unit { get; set; }

        public MeasureUnitType MeasureUnitType { get; set; }

        public bool IsDisplayEnabled { get; set; }

        public bool IsUserDefined { get; set; }

        /// <summary>
        /// MeasureUnit picks the source: px scales DefaultValue from pixels, m scales it from
        /// meters, and any other unit returns DefaultValue unchanged. No constructor sets
        /// MeasureUnit, so it holds the enum's default until assigned.
        /// </summary>
        public object GetFormattedValue(UnitItem unitItem)
        {
            if (MeasureUnit == MeasureUnit.pixel)
            {
                return MeasurementFormat.GetScaledValueFromPixel(DefaultValue, MeasureUnitType, unitItem); 
            }
            else if (MeasureUnit == MeasureUnit.m)
            {
                return MeasurementFormat.GetScaledValueFromMeter(DefaultValue, MeasureUnitType, unitItem); 
            }

            return DefaultValue; 
        }

        /// <summary>
        /// unitItem must not be null, because its FormattedValue is read for the unit text even
        /// when no scaling applies.
        /// </summary>
        public void SetFormattedValue(UnitItem unitItem)
        {
            Value = GetFormattedValue(unitItem); 
            Unit = MeasurementFormat.GetUnitText(MeasureUnitType, unitItem.FormattedValue.UnitText);
        }

        public MeasureResult Clone()
        {
            // MemberwiseClone copies fields shallowly, so a reference-type Value or DefaultValue
            // is shared with the original.
            return this.MemberwiseClone() as MeasureResult;
        }

        #region IPersistable

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Name", Name);
            st.SetAttributeValue("LocalizedName", LocalizedName);

            // The type name lets LoadFromXml pick the same TypeConverter. Both attributes are
            // written only for a non-null Value.
            if (Value != null)
            {
                st.SetAttributeValue("ValueType", PropertyConverter.GetInvariantStringFromType(Value.GetType()));
            }

            if (Value != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(Value);
                if (converter != null)
                {
                    // Invariant culture keeps the number format fixed, so a file written under one
                    // culture reads back under another.
                    st.SetAttributeValue("Value", converter.ConvertToInvariantString(Value));
                }
            }

            st.SetAttributeValue("Unit", Unit);
            st.SetAttributeValue("IsDisplayEnabled", PropertyConverter.GetInvariantStringFromBoolean(IsDisplayEnabled));
            st.SetAttributeValue("IsUserDefined", PropertyConverter.GetInvariantStringFromBoolean(IsUserDefined));
        }

        public void LoadFromXml(IXStorage st)
        {
            Name = st.GetAttributeValue("Name", Name);
            LocalizedName = st.GetAttributeValue("LocalizedName", LocalizedName);

            // A missing ValueType falls back to the name of System.Double. A name that
            // Type.GetType cannot resolve gives null, which leaves Value unchanged.
            Type type = Type.GetType(st.GetAttributeValue("ValueType", typeof(double).ToString()));
            string valueText = st.GetAttributeValue("Value", string.Empty);
            if (type != null && (!string.IsNullOrEmpty(valueText) || type == typeof(string)))
            {
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                if (converter != null)
                {
                    Value = converter.ConvertFromInvariantString(valueText);
                }
            }

            // A missing Unit attribute sets the unit to empty text rather than keeping the current
            // value.
            Unit = st.GetAttributeValue("Unit", string.Empty);
            IsDisplayEnabled = PropertyConverter.GetBooleanFromString(st.GetAttributeValue("IsDisplayEnabled", "false"), IsDisplayEnabled);
            IsUserDefined = PropertyConverter.GetBooleanFromString(st.GetAttributeValue("IsUserDefined", "false"), IsUserDefined);
        }

        #endregion
    }
}
