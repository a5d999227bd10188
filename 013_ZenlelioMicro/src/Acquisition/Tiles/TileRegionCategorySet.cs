/*
 * The tile region categories the user has defined, shared by all tiles experiments: kept in the
 * initialization settings (section "TileRegionCategories": their count, then name and description
 * of each), read when first used and written by Save.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Acquisition
{
    public class TileRegionCategorySet
    {
        private const string SectionName = "TileRegionCategories";
        private static TileRegionCategorySet instance;

        private TileRegionCategorySet()
        {
            Categories = new ObservableCollection<TileRegionCategory>();
            IInitializationSettingsService settings = InitializationSettings.Instance;
            int count;
            int.TryParse(settings.GetValue(SectionName, "Count", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out count);
            for (int i = 0; i < count; i++)
            {
                Categories.Add(new TileRegionCategory
                {
                    Name = settings.GetValue(SectionName, "Name" + i.ToString(CultureInfo.InvariantCulture), string.Empty),
                    Description = settings.GetValue(SectionName, "Description" + i.ToString(CultureInfo.InvariantCulture), string.Empty),
                });
            }
        }

        public static TileRegionCategorySet Instance
        {
            get { return instance ?? (instance = new TileRegionCategorySet()); }
        }

        public ObservableCollection<TileRegionCategory> Categories { get; private set; }

        /// <summary>
        /// Writes the categories to the initialization settings (those of a longer earlier list are cleared).
        /// </summary>
        public void Save()
        {
            IInitializationSettingsService settings = InitializationSettings.Instance;
            int oldCount;
            int.TryParse(settings.GetValue(SectionName, "Count", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out oldCount);
            settings.SetValue(SectionName, "Count", Categories.Count.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < Categories.Count; i++)
            {
                settings.SetValue(SectionName, "Name" + i.ToString(CultureInfo.InvariantCulture), Categories[i].Name);
                settings.SetValue(SectionName, "Description" + i.ToString(CultureInfo.InvariantCulture), Categories[i].Description);
            }

            for (int i = Categories.Count; i < oldCount; i++)
            {
                settings.ClearValue(SectionName, "Name" + i.ToString(CultureInfo.InvariantCulture));
                settings.ClearValue(SectionName, "Description" + i.ToString(CultureInfo.InvariantCulture));
            }

            settings.Save();
        }
    }
}
