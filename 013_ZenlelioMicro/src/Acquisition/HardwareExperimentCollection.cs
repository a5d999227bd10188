/*
 * The experiment documents (".czexp") of the Experiments folder: the service program opens its
 * file dialog there, and the experiment designer lists and imports them.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition
{
    [Zenlelio.Micro.Reflection.PlugIn(typeof(IDocumentCollection))]
    public class HardwareExperimentCollection : DocumentCollection<HardwareExperiment>
    {
        public static readonly string SubFolder = "Experiments";

        public HardwareExperimentCollection()
            : base("HardwareExperiment", SubFolder)
        {
        }

        protected override HardwareExperiment CreateNewItemCore()
        {
            return new HardwareExperiment();
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            return new[] { HardwareExperiment.FileExtension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new[] { HardwareExperiment.FileExtension };
        }
    }
}
