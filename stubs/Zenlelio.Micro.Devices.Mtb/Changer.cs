// Stand-in for the device host's changer (objective turret, reflector, filter wheel...): keeps the position it is sent to and reports the element there.
using System;
using System.Linq;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class Changer : LightPathDevice
    {
        public Changer()
        {
        }

        public Changer(ComponentId componentId)
            : base(componentId)
        {
        }

        public new ChangerConfiguration Configuration
        {
            get { return base.Configuration as ChangerConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Target position; reached on Apply.
        /// </summary>
        public int Position
        {
            get { return GetParameterValue(TargetParameters, "Position", ActualPosition); }
            set { SetParameterValue(TargetParameters, "Position", value); }
        }

        /// <summary>
        /// Target position name, the unique name of the element to move to.
        /// </summary>
        public string PositionName
        {
            get { return GetParameterValue(TargetParameters, "PositionName", ActualPositionName); }
            set { SetParameterValue(TargetParameters, "PositionName", value); }
        }

        /// <summary>
        /// Position the changer stands at.
        /// </summary>
        public int ActualPosition
        {
            get { return GetParameterValue(ActualParameters, "Position", 0); }
        }

        public string ActualPositionName
        {
            get { return GetPositionName(ActualPosition); }
        }

        /// <summary>
        /// The element at the actual position, null between elements.
        /// </summary>
        public ChangerElementConfiguration CurrentChangerItem
        {
            get { return GetChangerItemByPosition(ActualPosition); }
        }

        public ChangerElementConfiguration GetChangerItemByPosition(int position)
        {
            ChangerConfiguration configuration = Configuration;
            return configuration == null ? null : configuration.ChangerElements.FirstOrDefault(e => e.Position == position);
        }

        public ChangerElementConfiguration GetChangerItemByName(string uniqueName)
        {
            ChangerConfiguration configuration = Configuration;
            return configuration == null ? null : configuration.ChangerElements.FirstOrDefault(e => string.Equals(e.UniqueName, uniqueName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Unique name of the element at a position, empty where there is none.
        /// </summary>
        public string GetPositionName(int position)
        {
            ChangerElementConfiguration element = GetChangerItemByPosition(position);
            return element != null ? element.UniqueName : string.Empty;
        }

        /// <summary>
        /// A position name sent alone moves the changer to that element.
        /// </summary>
        public override void Apply()
        {
            Parameter name = TargetParameters.Find("PositionName");
            if (name != null && name.IsDirty)
            {
                ChangerElementConfiguration element = GetChangerItemByName(name.Value);
                Parameter position = TargetParameters.Find("Position");
                if (element != null && (position == null || !position.IsDirty))
                {
                    Position = element.Position;
                }
            }

            base.Apply();
        }

        /// <summary>
        /// A new actual position also changes the position name and the current element.
        /// </summary>
        public override string GetPropertyMapping(ComponentId componentId, string parameterName, bool actualParameter)
        {
            if (actualParameter && parameterName == "Position")
            {
                return "ActualPosition,ActualPositionName,CurrentChangerItem";
            }

            return base.GetPropertyMapping(componentId, parameterName, actualParameter);
        }

        /// <summary>
        /// The changer's transmittance toward <paramref name="successorId"/>: none where its actual
        /// element sends the light to another successor (the element at the n-th position, by
        /// position, goes to the n-th successor), else the bands of its actual element.
        /// </summary>
        public override LM.BandSpectrum GetBandSpectrum(string successorId, LightPathType type)
        {
            if (!SendsLightToward(successorId, type))
            {
                return LM.BandSpectrum.Zero;
            }

            SpectralInfluencerConfiguration element = CurrentChangerItem as SpectralInfluencerConfiguration;
            return element != null ? element.TransmissionBandSpectrum : LM.BandSpectrum.One;
        }

        /// <summary>
        /// The sampled form: none toward a successor the light does not go to, else all of it.
        /// </summary>
        public override Purl.Net.Exeml.SpectrumDataCollection GetSampledSpectrum(string successorId, LightPathType type)
        {
            return SendsLightToward(successorId, type) ? LM.TransmittanceDataCollection.One : LM.TransmittanceDataCollection.Zero;
        }

        private bool SendsLightToward(string successorId, LightPathType type)
        {
            var successors = GetLightPath(type).Successors;
            ChangerConfiguration configuration = Configuration;
            if (string.IsNullOrEmpty(successorId) || successors.Count < 2 || configuration == null)
            {
                return true;
            }

            int index = successors.ToList().FindIndex(d => d.ComponentId != null && string.Equals(d.ComponentId.Id, successorId, StringComparison.Ordinal));
            var elements = configuration.ChangerElements.OrderBy(e => e.Position).ToList();
            int selected = elements.FindIndex(e => e.Position == ActualPosition);
            return index < 0 || index == selected;
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new ChangerConfiguration();
        }
    }
}
