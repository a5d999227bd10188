namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Search range of the software (image based) autofocus, kept with the focus setup of an experiment.
    /// </summary>
    public class SoftwareAutofocusParameters : AutofocusParameters
    {
        /// <summary> Returns a copy with the same values and no listeners. </summary>
        public new SoftwareAutofocusParameters Clone()
        {
            return (SoftwareAutofocusParameters)CloneCore();
        }
    }
}
