/*
 * Supplies no-op Close, Write and NextRow defaults and a RegionInstance slot, so each writer
 * overrides only the calls it needs; writers that store into an instance read RegionInstance,
 * which the caller must set beforehand.
 */
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Expression;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public abstract class FeatureWriterBase : IFeatureWriter
    {
        protected Region2dInstance regionInstance;
        public Region2dInstance RegionInstance
        {
            get { return regionInstance; }
            set { regionInstance = value; }
        }

        public virtual void Close()
        {
        }

        public virtual void Write(int icolumn, object val)
        {
        }

        public virtual void NextRow()
        {
        }
    }

}
