/*
 * Builds and serves the lists a channel-picking window offers: all dyes (headed by an empty custom
 * dye), the system's contrasting methods, and a list of at most six recently added items that is
 * saved to and restored from the initialization settings. Reading Dyes creates the dye list and,
 * through SetDyes and InitializeCollections, the three default collection views whose current
 * items decide what AddContrastBase picks, so those views exist only once Dyes has been read.
 * FilterString narrows only the dye view by name. A chosen item goes into the recent list, a clone
 * is handed to the ContrastBaseAdded callback, and the window closes unless told otherwise.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using Zenlelio.Micro.Algorithm;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.LM;
    using Zenlelio.Micro.Utilities;

    using DataSet = Purl.Net.Exeml.ExemlDataSet;

    public class ContrastBaseViewModel : ExtendedViewModelBase
    {
        #region Public Events

        public delegate void ContrastBaseDelegate(ChannelContrastObject contrastObject);

        #endregion

        #region Fields

        private ObservableCollection<ChannelContrastObject> dyes;
       
        /// <summary>
        /// Holds the recent picks oldest first; AddContrastBase keeps it at six entries at most,
        /// and SaveRecentlyAddedCollection writes them in this order.
        /// </summary>
        private ObservableCollection<ChannelContrastObject> recentlyAdded;
        
        /// <summary>
        /// Default WPF views over the three lists, assigned only in InitializeCollections; their
        /// CurrentItem values choose the item AddContrastBase adds.
        /// </summary>
        private System.Windows.Data.CollectionView recentlyAddedCollectionView;
        private System.Windows.Data.CollectionView dyesCollectionView;
        private System.Windows.Data.ListCollectionView contrastingMethodsCollectionView;

        private string filterString;
        /// <summary>
        /// Callback that receives a clone of each added item; when null, adding still updates the
        /// recent list but notifies nobody.
        /// </summary>
        private ContrastBaseDelegate contrastBaseAdded;

        #endregion

        #region Ctors

        public ContrastBaseViewModel()
        {
            // The dye list is rebuilt whenever the user dye set changes, so the list follows added
            // or removed user dyes.
            DyeManager.Instance.UserDyesChanged += this.FluorescenceDyeManager_UserDyesChanged;           
        }
        #endregion

        #region Properties

       
        /// <summary>
        /// Gets the contrasting methods available in the system (as final compilation).
        /// The variable does not need to get reset - when the device is selected via
        /// HardwareSetting selection, then the available contrasting methods will be
        /// discerned at that point. Users should access the available contrasting 
        /// methods through this property only.
        /// </summary>
        public static ObservableCollection<ChannelContrastObject> ContrastingMethods
        {
            get
            {
                return DyeManager.Instance.ContrastingMethods;
            }
        }

        public ObservableCollection<ChannelContrastObject> Dyes
        {
            get
            {
                // An empty list is treated like a missing one and rebuilt; after SetDyes the list
                // always holds at least the empty custom dye.
                if (this.dyes == null || this.dyes.Count == 0)
                {
                    SetDyes();
                }

                return this.dyes;
            }           
        }

        public ObservableCollection<ChannelContrastObject> RecentlyAdded
        {
            get
            {
                if (this.recentlyAdded == null)
                {
                    this.recentlyAdded = new ObservableCollection<ChannelContrastObject>();
                }

                return this.recentlyAdded;
            }          
        }

        public ContrastBaseDelegate ContrastBaseAdded
        {
            get
            {
                return this.contrastBaseAdded;
            }
            set
            {
                this.contrastBaseAdded = value;
            }
        }

        public string FilterString
        {
            get
            {
                return this.filterString;
            }
            set
            {
                this.filterString = value;
                this.OnPropertyChanged("FilterString");

                // Each change reassigns the predicate, which makes the dye view evaluate every
                // item against the new text.
                FilterCollections();
            }
        }

        #endregion

        #region Public Methods

        public void CloseContrastBaseWindow()
        {
            WindowManager.GetWindow("ContrastBaseWindow").Close();
        }

        public void AddContrastBase(object parameter)
        {
            ChannelContrastObject contrastObject = null;
            
            // An item is taken only when exactly one of the three views has a current item; if
            // none or several do, contrastObject stays null and the method returns without adding,
            // notifying or closing.
            if (recentlyAddedCollectionView.CurrentItem != null &&  dyesCollectionView.CurrentItem == null && contrastingMethodsCollectionView.CurrentItem == null)
            {
                contrastObject = recentlyAddedCollectionView.CurrentItem as ChannelContrastObject;
            }
            else if (recentlyAddedCollectionView.CurrentItem == null && dyesCollectionView.CurrentItem != null && contrastingMethodsCollectionView.CurrentItem == null)
            {
                contrastObject = dyesCollectionView.CurrentItem as ChannelContrastObject;
            }
            else if (recentlyAddedCollectionView.CurrentItem == null && dyesCollectionView.CurrentItem == null && contrastingMethodsCollectionView.CurrentItem != null)
            {
                contrastObject = contrastingMethodsCollectionView.CurrentItem as ChannelContrastObject;
            }
            
            if (contrastObject == null)
            {
                return;
            }

            // add the contrast base to the recently added collection (if it is not already in there)
            if (!this.recentlyAdded.Contains(contrastObject))
            {
                // According to the spec, there will be a range of boxes.
                // When the highest (closest to zero) is full, the highest gets deleted.
                // When the lowest gets full, the whole range is shifted towards zero.
                if (this.RecentlyAdded.Count >= 6)
                {
                    // A full list drops its oldest entry at index 0, so the newest always lands at
                    // the end.
                    this.RecentlyAdded.RemoveAt(0);
                }

                // if there were multiple adds during the last acquisition or if
                // the items were loaded but too many: remove only those beyond the end that are too many
                for (int i = this.RecentlyAdded.Count - 1; i >= 5; i--)
                {
                    // Trims entries past index 4 so at most five remain before the append; for
                    // example eight loaded entries become seven after the removal above, then
                    // indices 6 and 5 go, leaving five, and the append makes six.
                    this.RecentlyAdded.RemoveAt(i);
                }

                // now append the contrast base
                this.RecentlyAdded.Add(contrastObject);
            }

            // fire notification event with clone of contrast base object
            if (this.contrastBaseAdded != null)
            {
                // The callback gets a clone, so changes it makes don't touch the instance held in
                // the recent list or the dye list.
                this.ContrastBaseAdded(contrastObject.Clone() as ChannelContrastObject);
            }

            // if the close window parameter is true
            bool boolean;
            // Only an explicit false keeps the window open; null or any non-bool parameter closes
            // it.
            if (parameter is bool)
            {
                boolean = (bool)parameter;
            }
            else
            {
                boolean = true;
            }
            if (boolean)
            {
                // close the window
                this.CloseContrastBaseWindow();
            }
        }

        /// <summary>
        /// Rebuilds the recent list from the settings section RecentlyAddedChannels, reading keys
        /// Channel0, Channel1 and so on in order until six items are restored or a key is empty or
        /// malformed.
        /// </summary>
        public void LoadRecentlyAddedCollection()
        {
            int i = 0;

            this.RecentlyAdded.Clear();

            while (this.RecentlyAdded.Count < 6)
            {
                // The index advances even when an entry matches nothing, so an unknown dye id or
                // method name is skipped and the next key is read.
                string channelDescription = InitializationSettings.Instance.GetValue("RecentlyAddedChannels", "Channel" + PropertyConverter.GetInvariantStringFromInt32(i++), string.Empty);
                if (string.IsNullOrEmpty(channelDescription))
                {
                    // if the first entry is not present, then nothing has been saved so far
                    return;
                }
                string[] splitValues = channelDescription.Split(new string[] { "|" }, StringSplitOptions.None);
                // Each entry has the form kind|key, as written by SaveRecentlyAddedCollection;
                // empty parts are kept, so "Dye|" still yields two values.
                if (splitValues.Length < 2)
                {
                    // if the second value was not added, then the channel info does not save properly
                    return;
                }
                // Dye entries match on the dye's Id, which passes over the empty custom dye when
                // its Dye is null; contrasting-method entries match on Name.
                if (splitValues[0].Equals("Dye", StringComparison.OrdinalIgnoreCase))
                {
                    // Every item SetDyes puts into the list is a FluorescenceContrastObject, which
                    // is what this typed loop relies on.
                    foreach (FluorescenceContrastObject fco in this.Dyes)
                    {
                        if (fco.Dye != null && splitValues[1].Equals(fco.Dye.Id))
                        {
                            this.recentlyAdded.Add(fco);
                            break;
                        }
                    }
                }
                else if (splitValues[0].Equals("CM", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (ChannelContrastObject cco in ContrastingMethods)
                    {
                        if (splitValues[1].Equals(cco.Name))
                        {
                            this.recentlyAdded.Add(cco);
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes the recent list in the format LoadRecentlyAddedCollection reads: keys from
        /// Channel0 upward, each holding "Dye|" plus the dye id or "CM|" plus the method name.
        /// Count is passed as the first index to clear, and the loop below rewrites indices 0 to
        /// Count-1.
        /// </summary>
        public void SaveRecentlyAddedCollection()
        {
            // first clear all old entries
            InitializationSettings.Instance.ClearAllValuesStartingFromIndex("RecentlyAddedChannels", this.RecentlyAdded.Count);

            // Never writes more than six entries, even if the list holds more.
            for (int i = 0; i < System.Math.Min(this.RecentlyAdded.Count, 6); i++)
            {
                ChannelContrastObject cco = this.RecentlyAdded[i];
                string value = string.Empty;

                FluorescenceContrastObject fco = cco as FluorescenceContrastObject;
                if (fco != null)
                {
                    // Any FluorescenceContrastObject is saved by dye id; every other object is
                    // saved by name as a contrasting method.
                    value = "Dye|" + fco.Dye.Id;
                }
                else
                {
                    value = "CM|" + cco.Name;
                }

                if (!string.IsNullOrEmpty(value))
                {
                    InitializationSettings.Instance.SetValue("RecentlyAddedChannels", "Channel" + PropertyConverter.GetInvariantStringFromInt32(i), value);
                }
            }
        }
        #endregion

        #region Private Methods
        private void FilterCollections()
        {
            // Only the dye view is filtered; the recent and contrasting-method lists always show
            // everything.
            this.dyesCollectionView.Filter = new Predicate<object>(this.FilterContrastCollectionByString);          
        }

        /// <summary>
        /// Keeps an item when no filter text is set, or when its Name contains the text regardless
        /// of case; for example the text "blue" keeps an item named "Dye Blue". Objects that are
        /// not ChannelContrastObject are hidden.
        /// </summary>
        private bool FilterContrastCollectionByString(object item)
        {
            // if filter string is not set, skip filtering
            if (string.IsNullOrEmpty(this.filterString))
            {
                return true;
            }

            // get item
            ChannelContrastObject contrastObject = item as ChannelContrastObject;
            if (contrastObject == null)
            {
                return false;
            }

            // check if contrast Object name contains the filter string
            if (contrastObject.Name.IndexOf(this.filterString, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        #region DyeManager dyes

        private void FluorescenceDyeManager_UserDyesChanged(object sender, EventArgs e)
        {
            SetDyes();
        }

        /// <summary>
        /// Rebuilds the dye list in place, keeping the same collection instance so views created
        /// over it stay attached.
        /// </summary>
        private void SetDyes()
        {
            if (this.dyes == null)
            {
                this.dyes = new ObservableCollection<ChannelContrastObject>();
            }
            else
            {
                this.dyes.Clear();
            }

            // create the empty exeml data set
            DataSet emptyDyeExeml = new DataSet("UsrCo");
   
            // The data set gets a long name at index 0 and a short name at index 1 before it is
            // wrapped as the empty custom dye.
            emptyDyeExeml.Emitter.Names.Insert(0, new Purl.Net.Exeml.Name("Empty Custom Unnamed"));
            emptyDyeExeml.Emitter.Names.Insert(1, new Purl.Net.Exeml.Name("short", "UsrCo"));

            FluorescenceContrastObject emptyDye = new FluorescenceContrastObject(emptyDyeExeml);
            // Reflected illumination sends this dye through the reflected branch of
            // ContrastObjectViewModel.SetData, which reads its sampled spectra.
            emptyDye.IlluminationType = IlluminationType.Reflected;
            this.dyes.Add(emptyDye);


            // add all the normal dyes
            foreach (DataSet ds in DyeManager.Instance.AllDyes)
            {
                this.dyes.Add(new FluorescenceContrastObject(ds));
            }

            // set the views after the empty dye has been added
            InitializeCollections();
        }

        /// <summary>
        /// Reading Dyes here does not recurse into SetDyes, because the list already holds the
        /// empty dye.
        /// </summary>
        private void InitializeCollections()
        {            
            this.recentlyAddedCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.RecentlyAdded) as System.Windows.Data.CollectionView;           
            // Recent items and dyes are shown sorted by Name ascending, regardless of their stored
            // order.
            this.recentlyAddedCollectionView.SortDescriptions.Add(new SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

            this.dyesCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.Dyes) as System.Windows.Data.CollectionView;           
            this.dyesCollectionView.SortDescriptions.Add(new SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));            

            this.contrastingMethodsCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(ContrastingMethods) as System.Windows.Data.ListCollectionView;
            // CustomSort exists only on ListCollectionView, hence the different field type for
            // this view.
            this.contrastingMethodsCollectionView.CustomSort = new SortContrastingMethods();
        }


        /// <summary>
        /// Orders contrasting methods by their ToString text: all TL entries before all RL entries,
        /// each group in ordinal order. For example "RL A" against "TL B" gives 1, so the TL entry
        /// comes first.
        /// </summary>
        private class SortContrastingMethods : IComparer
        {
            public int Compare(object x, object y)
            {
                string stringX = x.ToString();
                string stringY = y.ToString();

                if (stringX.StartsWith("TL") && stringY.StartsWith("TL"))
                {
                    return string.CompareOrdinal(stringX, stringY);
                }

                if (stringX.StartsWith("RL") && stringY.StartsWith("RL"))
                {
                    return string.CompareOrdinal(stringX, stringY);
                }

                if (stringX.StartsWith("TL") && stringY.StartsWith("RL"))
                {
                    return -1;
                }

                if (stringX.StartsWith("RL") && stringY.StartsWith("TL"))
                {
                    return 1;
                }

                // Any pair not covered by the four prefix cases, such as a TL entry against one
                // with neither prefix, falls back to culture-sensitive CompareTo.
                return stringX.CompareTo(stringY);
            }
        }

        #endregion
        #endregion
    }
}
