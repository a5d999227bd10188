/*
 * Base for the image sources that loops run, holding a Track setup and overridable hooks that
 * check and prepare a setup.
 */
namespace Zenlelio.Micro.AcquisitionEngine
{
    using Zenlelio.Micro.Acquisition;

    public abstract class PixelSourceEntity : AcquisitionEntity
    {
        protected PixelSourceEntity()
        {
        }
        public SetupBase Track { get; set; }

        public virtual bool CanPerform(SetupBase setups)
        {
            // The is check also matches subclasses of DimensionSetup; every other setup, null
            // included, is accepted.
            if (setups is DimensionSetup)
            {
                return false;
            }

            return true;
        }

        public virtual void PreparePerform(SetupBase setups)
        {
        }
    }
}
