/*
 * Holds a process-wide, static catalogue of metadata data sources in two
 * MetadataListItemCollection objects. One is a fixed "frequent" list; the other is a main list
 * that starts with the same six entries and can grow through MergeDataSourceItems. Lookups scan
 * only the main list, matching either the display value or the value by its string form. Both
 * collections are built once by the static constructor, and all callers share the same instances.
 */
namespace Zenlelio.Micro.Metadata {
    //-------------------------------------------------------------------------
    public static class MetadataPathPool {
        /// <summary>
        /// C# runs the static field initializers at the bottom of the class before this constructor
        /// body, so both collections exist when entries are added here. Each list gets its own
        /// MetadataListItem objects, so changing an item in one list does not touch the other.
        /// </summary>
        static MetadataPathPool() {
            frequentDataSourceItems.Add(new MetadataListItem("ImageRelativeTime",       "Relative Time",     "DataSource_ImageRelativeTime",   "ImageRelativeTime",       "TimeSpan"));
            frequentDataSourceItems.Add(new MetadataListItem("AcquisitionTime",         "Acquisition Time",  "DataSource_AcquisitionTime",     "AcquisitionTime"));
            frequentDataSourceItems.Add(new MetadataListItem("ImageRelFocusPosition",   "Relative Focus",    "DataSource_ImageRelFocusPosition", "ImageRelFocusPosition",  "Distance"));
            frequentDataSourceItems.Add(new MetadataListItem("FocusPosition",           "Focus Position",    "DataSource_FocusPosition",       "FocusPosition",           "Distance"));
            frequentDataSourceItems.Add(new MetadataListItem("ExposureTime",            "Exposure Time",     "DataSource_ExposureTime",        "ExposureTime",            "TimeSpan"));
            frequentDataSourceItems.Add(new MetadataListItem("MultiChannelName",        "Multichannel Name", "DataSource_MultiChannelName",    "MultiChannelName"));

            dataSourceItems.Add(new MetadataListItem("ImageRelativeTime",     "Relative Time",     "DataSource_ImageRelativeTime",     "ImageRelativeTime", "TimeSpan"));
            dataSourceItems.Add(new MetadataListItem("AcquisitionTime",       "Acquisition Time",  "DataSource_AcquisitionTime",       "AcquisitionTime"));
            dataSourceItems.Add(new MetadataListItem("ImageRelFocusPosition", "Relative Focus",    "DataSource_ImageRelFocusPosition", "ImageRelFocusPosition", "Distance"));
            dataSourceItems.Add(new MetadataListItem("FocusPosition",         "Focus Position",    "DataSource_FocusPosition",         "FocusPosition",         "Distance"));
            dataSourceItems.Add(new MetadataListItem("ExposureTime",          "Exposure Time",     "DataSource_ExposureTime",          "ExposureTime", "TimeSpan"));
            dataSourceItems.Add(new MetadataListItem("MultiChannelName",      "Multichannel Name", "DataSource_MultiChannelName",      "MultiChannelName"));
        }

        public static string AdditionalMetadataPathFileName {
            get { return additionalMetadataPathFileName; }
        }

        public static MetadataListItemCollection DataSourceItems {
            get { return dataSourceItems; }
        }

        public static MetadataListItemCollection FrequentDataSourceItems {
            get { return frequentDataSourceItems; }
        }

        /// <summary>
        /// Only the main list is extended; the frequent list never changes here. An incoming item
        /// is skipped when GetAtValue already finds an entry for its Value, so existing entries,
        /// including the six built-in ones, keep precedence over later items with the same Value.
        /// </summary>
        public static void MergeDataSourceItems(MetadataListItemCollection newDataSources) {
            foreach (var dataSource in newDataSources) {
                if (dataSourceItems.GetAtValue(dataSource.Value) == null) {
                    dataSourceItems.Add(dataSource);
                }
            }
        }

        /// <summary>
        /// Returns the first item whose DisplayValue, converted to a string, equals displayValue
        /// under ordinal, case-sensitive comparison. Items with a null DisplayValue are skipped,
        /// and null is returned when nothing matches.
        /// </summary>
        public static MetadataListItem GetMetadataListItemWithDisplayValue(string displayValue) {
            foreach (var source in dataSourceItems) {
                if (source.DisplayValue != null && source.DisplayValue.ToString() == displayValue) {
                    return source;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first item whose Value string equals value and returns its DisplayValue text,
        /// falling back to Text when DisplayValue is null. An unknown value yields string.Empty
        /// rather than null.
        /// </summary>
        public static string GetDisplayValueWithValue(string value) {
            foreach (var source in dataSourceItems) {
                if (source.Value != null && source.Value.ToString() == value) {
                    return source.DisplayValue != null ? source.DisplayValue.ToString() : source.Text;
                }
            }

            return string.Empty;
        }


        static string additionalMetadataPathFileName = "MetadataPathPool.xml";
        static MetadataListItemCollection dataSourceItems = new MetadataListItemCollection();
        static MetadataListItemCollection frequentDataSourceItems = new MetadataListItemCollection();
    }
}
