/*
 * A setting that a feature adds to an experiment (e.g. the experiment feedback scripts). Each kind
 * is registered as plug-in of this contract under the name it is stored under.
 */
using System.Text;

namespace Zenlelio.Micro.Acquisition
{
    public interface IExperimentAdditionalSetting : IXPersistable
    {
        /// <summary>
        /// Adds a line for each problem of the setting within the given experiment.
        /// </summary>
        void Validate(HardwareExperiment parentExperiment, StringBuilder errorMessage);

        IExperimentAdditionalSetting Clone();
    }
}
