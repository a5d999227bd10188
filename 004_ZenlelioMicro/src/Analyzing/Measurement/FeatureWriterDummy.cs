/*
 * Writer that discards every value and only counts rows; it fills a writer slot where nothing
 * should be stored.
 */
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterDummy : FeatureWriterBase
    {
        private int irow;

        public FeatureWriterDummy()
        {
            this.irow = 0;
        }

        public override void Close()
        {
        }

        public override void Write(int icolumn, object val)
        {
        }

        public override void NextRow()
        {
            irow++;
        }

    }
}
