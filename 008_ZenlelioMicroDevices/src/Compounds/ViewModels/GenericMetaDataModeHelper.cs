/*
 * Pairs a MetadataListItem with a value of type T: both are stored only in the constructor,
 * without checks, and are read back through get-only properties.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels {
    public class GenericMetaDataModeHelper<T>
    {
        public GenericMetaDataModeHelper(MetadataListItem metaData, T value)
        {
            this.metaData = metaData;
            this.value = value;
        }

        private MetadataListItem metaData;
        public MetadataListItem MetaData
        {
            get
            {
                return this.metaData;
            }
        }

        private T value;
        public T Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
