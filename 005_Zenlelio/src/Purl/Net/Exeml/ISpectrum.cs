/*
 * Contract for an XML-writable spectrum element that exposes an experiment and a data collection.
 */
namespace Purl.Net.Exeml
{
    /// <seealso cref="IXmlSerializableElement" />
    public interface ISpectrum : IXmlSerializableElement
    {
        Experiment Experiment { get; }
        SpectrumDataCollection Data { get; }

        void AddExperiment();
    }
}
