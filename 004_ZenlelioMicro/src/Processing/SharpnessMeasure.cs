/*
 * Holds one sharpness scoring setting: a score type, a decision weight, an inversion flag and a
 * list of type-specific numbers. It can copy itself and be stored as XML. SaveToXml writes the
 * scalars as attributes plus a Parameters element with one Parameter child per value. LoadFromXml
 * reads that form and also an attribute form with Parameter_0, Parameter_1 and so on. The
 * Parameters list is one fixed instance that loading clears and refills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;



namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The sharpness measurement.
    /// </summary>
    public sealed class SharpnessMeasure : IXPersistable, ICloneable
    {

        /// <summary>
        /// Readonly, so callers change the list in place and never replace it.
        /// </summary>
        private readonly IList<double> parameters = new List<double>();

        public SharpnessMeasure()
        {
            // Defaults to 1, the same default used when loading.
            DecisionWeight = 1d;
        }

        /// <summary>
        /// Gets or sets the decision weight.
        /// </summary>
        public double DecisionWeight { get; set; }

        /// <summary>
        /// Gets or sets the score type.
        /// </summary>
        public ScoreType ScoreType { get; set; }

        public bool IsInverted { get; set; }

        /// <summary>
        /// Gets the parameters of sharpness measure.
        /// 
        /// <para>The parameters are specific to <see cref="ScoreType"/>.</para>
        /// </summary>
        [NotNull]
        public IList<double> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Create a clone
        /// </summary>
        public object Clone()
        {
            // The copy gets its own parameter list filled with the same values, so changing one
            // list never affects the other.
            SharpnessMeasure sm = new SharpnessMeasure
            {
                DecisionWeight = DecisionWeight,
                ScoreType = ScoreType,
                IsInverted = IsInverted
            };

            double param;
            foreach (double parameter in Parameters)
            {
                param = parameter;
                sm.Parameters.Add(param);
            }
            return sm;
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Missing attributes fall back to a weight of 1, ScoreType Mean and IsInverted false.
            DecisionWeight = st.GetAttributeValue("DecisionWeight", 1d);
            ScoreType = PropertyConverter.GetEnumFromString(st.GetAttributeValue("ScoreType", string.Empty), ScoreType.Mean);
            IsInverted = st.GetAttributeValue("IsInverted", false);

            // A missing Parameters element leaves the current list untouched rather than clearing
            // it.
            IXStorage parameterElement = st.GetElement("Parameters");
            if (parameterElement != null)
            {
                // Any attribute on the element selects the attribute-based form.
                if (parameterElement.HasAttributes)
                {
                    ReadOldParameters(parameterElement);
                }
                else
                {
                    IXStorage[] parameters = parameterElement.GetElements("Parameter");
                    IList<double> values = Parameters;
                    values.Clear();
                    double value;
                    foreach (IXStorage storageElement in parameters)
                    {
                        // A value that fails to parse becomes 0 instead of being skipped, so the
                        // number of parameters is kept.
                        values.Add(double.TryParse(storageElement.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) ? value : 0d);
                    }
                }
            }
        }

        /// <summary>
        /// Counts every attribute on the element and then reads keys Parameter_0 up to count minus
        /// one. For example, three attributes give Parameter_0, Parameter_1 and Parameter_2, and a
        /// missing key reads as 1.
        /// </summary>
        private void ReadOldParameters(IXStorage parametersElement)
        {
            int parameterCount = 0;
            foreach (XAttribute attr in ((XElement)parametersElement.StorageElement).Attributes())
            {
                parameterCount++;
            }
            Parameters.Clear();

            for (int i = 0; i < parameterCount; i++)
            {
                string key = "Parameter_" + PropertyConverter.GetInvariantStringFromInt32(i);
                Parameters.Add(parametersElement.GetAttributeValue(key, 1d)); ;
            }
        }

        void IXPersistable.SaveToXml([NotNull] IXStorage st)
        {
            // A null storage throws ArgumentNullException.
            if (st == null) throw new ArgumentNullException("st");

            st.SetAttributeValue("DecisionWeight", DecisionWeight);
            // IsInverted is written only when true, which matches the loader's default of false.
            if (IsInverted) st.SetAttributeValue("IsInverted", IsInverted);
            st.SetAttributeValue("ScoreType", PropertyConverter.GetInvariantStringFromEnum(ScoreType));

            // The Parameters element is always written. When empty, it has no attributes, so it
            // loads back as an empty list.
            IXStorage parameterElement = st.AddElement("Parameters");

            double parameter;
            foreach (double param in Parameters)
            {
                parameter = param;
                parameterElement.AddElementValue("Parameter", parameter);
            }
        }

    }
}
