/*
 * Lists colour palettes for selection: a short standard list, a full list and the recently used
 * ones, each an observable collection of palettes opened by name through ImagePaletteManager. The
 * class is a lazily created singleton. The constructor fills the standard and full lists once,
 * while RecentlyUsedItems rebuilds its list on every read. Names the manager cannot open are left
 * out of a list instead of causing an error.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Reflection;
using CyriTix;

namespace Zenlelio.Micro.ViewModels
{
    [DataContextEntry("PaletteViewModel")]
    public class PaletteViewModel : ViewModelBase
    {
        #region Data Members

        ObservableCollection<ImagePalette> _standardItems;
        ObservableCollection<ImagePalette> _allItems;
        ObservableCollection<ImagePalette> _recentlyUsedItems;

        #endregion

        #region Construction, Destruction

        /// <summary>
        /// Default constructor
        /// </summary>
        private PaletteViewModel()
        {
            PopulateItems();

            _recentlyUsedItems = new ObservableCollection<ImagePalette>();
        }

        #endregion

        #region Singleton Support

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance only on first access to Instance
        /// and only once, even when several threads ask at the same time.
        /// </summary>
        static readonly Lazy<PaletteViewModel> lazy = new Lazy<PaletteViewModel>(() => { return new PaletteViewModel(); });

        /// <summary>
        /// This class is a signleton.
        /// </summary>
        public static PaletteViewModel Instance
        {
            get { return lazy.Value; }
        }
        #endregion

        #region Public Properties

        public ObservableCollection<ImagePalette> StandardItems
        {
            get
            {
                return _standardItems;
            }
        }

        public ObservableCollection<ImagePalette> AllItems
        {
            get
            {
                return _allItems;
            }
        }

        /// <summary>
        /// Get the palette that have been used recently
        /// </summary>
        public ObservableCollection<ImagePalette> RecentlyUsedItems
        {
            get
            {
                // Each read asks the manager again and reopens every palette by name, then refills
                // the same collection instance, so a bound list keeps its reference and sees the
                // new contents.
                ImagePalette[] items = ImagePaletteManager.Instance.GetRecentlyUsedItems();
                string[] names = new string[items.Length];
                for (int index = 0; index < items.Length; index++)
                {
                    names[index] = items[index].Name;
                }
                // Clearing before refilling keeps entries from piling up when the getter runs
                // again.
                _recentlyUsedItems.Clear();
                PopulateCollection(_recentlyUsedItems, names);
                return _recentlyUsedItems;
            }
        }

        #endregion

        #region Helper Functions

        private static void PopulateCollection(ObservableCollection<ImagePalette> items, string[] names)
        {
            foreach (string name in names)
            {
                // A null from TryOpen skips that name, so a list can hold fewer palettes than
                // names.
                ImagePalette palette = ImagePaletteManager.Instance.TryOpen(name);
                if (palette != null)
                {
                    items.Add(palette);
                }
            }
        }

        private void PopulateItems()
        {
            _standardItems = new ObservableCollection<ImagePalette>();
            _allItems = new ObservableCollection<ImagePalette>();
            // Palettes are added in array order, so the order of these names is the order of the
            // lists.
            string[] standardItems = new string[] { "Lsm", "Rainbow", "GreenToRed", "BlueToRed", "Gold" };
            string[] allItems = new string[] {
                    "BlueBlackRed", 
                    "BlueToRed", 
                    "BlueWhiteRed", 
                    "Dawn",
                    "Gold",
                    "Green_sat",
                    "GreenToRed",
                    "Grey",
                    "HeatMap",
                    "Huen",
                    "Ident",     
                    "Invers",
                    "Lsm",     
                    "Rainbow",
                    "Red_sat",
                    "Spectra",
                    "Stair",
                    "Sun"
                    };

            PopulateCollection(_standardItems, standardItems);
            PopulateCollection(_allItems, allItems);
        }
        #endregion
    }
}
