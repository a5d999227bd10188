// Stand-in for the device host's light path link of one device: the device before it and the devices after it on one path, and the spectrum the path passes up to it.
using System.Collections.ObjectModel;
using Purl.Net.Exeml;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Devices
{
    public class LightPathInformation
    {
        public LightPathInformation(LightPathType type)
        {
            LightPathType = type;
            Successors = new ObservableCollection<LightPathDevice>();
        }

        public LightPathType LightPathType { get; private set; }

        public LightPathDevice Predecessor { get; internal set; }

        public ObservableCollection<LightPathDevice> Successors { get; private set; }

        /// <summary>
        /// The device this link belongs to.
        /// </summary>
        public LightPathDevice Owner { get; internal set; }

        /// <summary>
        /// The cumulated transmittance of the path from its start up to the owner: the product of
        /// the transmittances of the devices before it (the whole spectrum at the path's start).
        /// <paramref name="targetSettings"/> is taken in the host's form; the stand-in's devices are
        /// always at their actual settings.
        /// </summary>
        public BandSpectrum GetBandSpectrumFromPredecessor(bool targetSettings)
        {
            if (Predecessor == null || Owner == null || Owner.ComponentId == null)
            {
                return BandSpectrum.One;
            }

            return Predecessor.GetLightPath(LightPathType).GetBandSpectrumTowardSuccessor(Owner.ComponentId.Id, targetSettings);
        }

        /// <summary>
        /// The cumulated transmittance of the path up to and through the owner toward
        /// <paramref name="successorId"/> (empty: the owner's output as a whole).
        /// </summary>
        public BandSpectrum GetBandSpectrumTowardSuccessor(string successorId, bool targetSettings)
        {
            BandSpectrum input = GetBandSpectrumFromPredecessor(targetSettings);
            return Owner == null ? input : input * Owner.GetBandSpectrum(successorId, LightPathType);
        }

        /// <summary>
        /// The sampled form of <see cref="GetBandSpectrumFromPredecessor"/>.
        /// </summary>
        public SpectrumDataCollection GetSampledSpectrumFromPredecessor(bool targetSettings)
        {
            if (Predecessor == null || Owner == null || Owner.ComponentId == null)
            {
                return TransmittanceDataCollection.One;
            }

            return Predecessor.GetLightPath(LightPathType).GetSampledSpectrumTowardSuccessor(Owner.ComponentId.Id, targetSettings);
        }

        /// <summary>
        /// The sampled form of <see cref="GetBandSpectrumTowardSuccessor"/>.
        /// </summary>
        public SpectrumDataCollection GetSampledSpectrumTowardSuccessor(string successorId, bool targetSettings)
        {
            SpectrumDataCollection input = GetSampledSpectrumFromPredecessor(targetSettings);
            return Owner == null ? input : SpectrumDataCollection.Product(input, Owner.GetSampledSpectrum(successorId, LightPathType));
        }
    }
}
