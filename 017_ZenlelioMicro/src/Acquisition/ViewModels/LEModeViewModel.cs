/*
 * Builds four pick lists for camera adapter, objective, filter set and zoom, and restores each
 * choice from the "LEModeLightPathSettings" section of InitializationSettings, using a fixed
 * default when the stored value is missing or not in its list. Every selection setter writes its
 * value back to the store at once. The three numeric setters also recompute TotalMagnification as
 * their product and pass the factors to LiMiScalingManager. Objective and zoom lists can be
 * edited: Open…Window must run before Add…Entry, which reads the value from that window, and each
 * edit rewrites the whole list as keys Set0, Set1, …
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Selections are plain values (doubles, or a string for the filter set) rather than list
    /// items, so restoring and persisting compare values, not object references.
    /// </summary>
    public class LEModeViewModel : ViewModelBase
    {
        #region Fields
        private MetadataListItemCollection cameraAdapters = new MetadataListItemCollection();
        private MetadataListItemCollection objectives = new MetadataListItemCollection();
        private MetadataListItemCollection reflectors = new MetadataListItemCollection();
        private MetadataListItemCollection optovarMagnifications = new MetadataListItemCollection();
        /// <summary>
        /// Default view of objectives, assigned in FillObjectivesCollection and null before it; its
        /// CurrentItem is what RemoveObjective deletes and what AddObjectiveEntry moves to.
        /// </summary>
        private CollectionView objectivesView;
        private CollectionView optovarMagnificationsView;
        /// <summary>
        /// Set by the last OpenAddObjectiveWindow call and kept after the window is closed;
        /// AddObjectiveEntry reads the entered value from it.
        /// </summary>
        private NewObjectiveEntryWindow newObjectiveEntryWindow;
        private NewZoomEntryWindow newZoomEntryWindow;
        /// <summary>
        /// Magnification factor of the chosen adapter; this, selectedObjective and
        /// selectedOptovarMagnification are multiplied into totalMagnification.
        /// </summary>
        private double selectedCameraAdapter;
        private double selectedObjective;
        private string selectedReflector;
        private double selectedOptovarMagnification;
        private double totalMagnification;
        #endregion

        /// <summary>
        /// Each Fill call assigns its Selected property, so the setters run during construction and
        /// write the restored or default values back to the store.
        /// </summary>
        public LEModeViewModel()
        {
            // Order matters: until all three numeric lists are filled, the fields still unset are
            // 0, so TotalMagnification stays 0 and ResetLE receives those zeros; the product
            // becomes real after the zoom list is filled.
            this.FillCameraAdaptersCollection();
            this.FillObjectivesCollection();
            this.FillReflectorsCollection();
            this.FillOptovarMagnificationsCollection();

            // Runs after the ResetLE calls made by the setters above, with the same argument order
            // used by SetScaling, Double.NaN included.
            LiMiScalingManager.Instance.InitializeLE(selectedObjective, selectedCameraAdapter, Double.NaN, selectedOptovarMagnification);
        }

        #region Public Properties
        public MetadataListItemCollection CameraAdapters
        {
            get { return this.cameraAdapters; }
        }
        
        public double SelectedCameraAdapter
        {
            get { return this.selectedCameraAdapter; }
            set
            {
                this.selectedCameraAdapter = value;
                OnPropertyChanged("SelectedCameraAdapter");
                // Persisted on every assignment, including the fallback in
                // FillCameraAdaptersCollection, so a default replaces a stored value that was not
                // found in the list.
                InitializationSettings.Instance.SetValue("LEModeLightPathSettings", "CameraAdapter", selectedCameraAdapter);

                SetTotalMagnificationAndScaling();
            }
        }

        public MetadataListItemCollection Objectives
        {
            get { return this.objectives; }
        }

        public double SelectedObjective
        {
            get { return this.selectedObjective; }
            set
            {
                this.selectedObjective = value;
                OnPropertyChanged("SelectedObjective");
                InitializationSettings.Instance.SetValue("LEModeLightPathSettings", "Objective", selectedObjective);

                SetTotalMagnificationAndScaling();
            }
        }

        public MetadataListItemCollection Reflectors
        {
            get { return this.reflectors; }
        }

        public string SelectedReflector
        {
            get { return this.selectedReflector; }
            set
            {
                this.selectedReflector = value;
                OnPropertyChanged("SelectedReflector");
                InitializationSettings.Instance.SetValue("LEModeLightPathSettings", "Reflector", selectedReflector);
            }
        }

        public MetadataListItemCollection OptovarMagnifications
        {
            get { return this.optovarMagnifications; }
        }

        public double SelectedOptovarMagnification
        {
            get { return this.selectedOptovarMagnification; }
            set
            {
                this.selectedOptovarMagnification = value;
                OnPropertyChanged("SelectedOptovarMagnification");
                InitializationSettings.Instance.SetValue("LEModeLightPathSettings", "OptovarMagnification", selectedOptovarMagnification);

                SetTotalMagnificationAndScaling();
            }
        }

        /// <summary>
        /// The private setter raises both notifications because TotalMagnificationText is derived
        /// from this value and has no setter of its own.
        /// </summary>
        public double TotalMagnification
        {
            get { return this.totalMagnification; }
            private set
            {
                this.totalMagnification = value;
                OnPropertyChanged("TotalMagnification");
                OnPropertyChanged("TotalMagnificationText");
            }
        }

        public string TotalMagnificationText
        {
            // The product is not rounded and uses the default double-to-string conversion, which
            // follows the current culture; 10 gives "10x".
            get { return (this.totalMagnification + "x"); }
        }
        #endregion

        #region Public Methods

        #region Objective
        public void OpenAddObjectiveWindow()
        {
            // The cast uses "as", so a missing window or one of another type leaves the field null
            // and AddObjectiveEntry then does nothing.
            newObjectiveEntryWindow = WindowManager.GetWindow("NewObjectiveEntryWindow") as NewObjectiveEntryWindow;

            if (newObjectiveEntryWindow != null)
            {
                newObjectiveEntryWindow.Show();
            }
        }
        public void RemoveObjective()
        {
            // Returns early before the view exists, when nothing is current, or when one entry is
            // left, so the list is never emptied by removal.
            if (this.objectivesView == null || this.objectivesView.CurrentItem == null || this.objectives.Count <= 1)
            {
                return;
            }

            this.objectives.Remove((MetadataListItem)this.objectivesView.CurrentItem);

            // The full list is written again, so the removed value disappears from the store as
            // well.
            this.PersistObjectiveEntries();
        }
        public void AddObjectiveEntry()
        {
            if (this.newObjectiveEntryWindow == null)
            {
                return;
            }

            // Rounded to the two decimals the store keeps, so a value compares equal after a
            // reload; 0.125 becomes 0.13 with AwayFromZero.
            double newEntry = Math.Round(newObjectiveEntryWindow.ObjectiveEntry, 2, MidpointRounding.AwayFromZero);
            // The label comes from the default double formatting, so 40 is shown as "40x" and not
            // "40.0x".
            MetadataListItem entry = new MetadataListItem(newEntry, newEntry + "x");

            // A duplicate is never added; the existing item with the same value becomes current in
            // the view.
            if (!IsValueInCollection(this.objectives, newEntry))
            {
                this.objectives.Add(entry);
                this.objectivesView.MoveCurrentTo(entry);
            }
            else
            {
                foreach (MetadataListItem item in this.objectives)
                {
                    if ((double)item.Value == newEntry)
                    {
                        this.objectivesView.MoveCurrentTo(item);
                        break;
                    }
                }
            }

            // The window is closed both for a new value and for a duplicate; the field keeps its
            // reference.
            this.newObjectiveEntryWindow.Close();

            // The store is rewritten even when only an existing entry was selected.
            this.PersistObjectiveEntries();
        }
        #endregion
        #region Zoom

        /// <summary>
        /// Mirrors OpenAddObjectiveWindow for the zoom list; AddZoomEntry depends on the window
        /// stored here.
        /// </summary>
        public void OpenAddZoomWindow()
        {
            newZoomEntryWindow = WindowManager.GetWindow("NewZoomEntryWindow") as NewZoomEntryWindow;

            if (newZoomEntryWindow != null)
            {
                newZoomEntryWindow.Show();
            }
        }
        /// <summary>
        /// Same guards as RemoveObjective: the view must exist, an item must be current, and at
        /// least one zoom value always remains.
        /// </summary>
        public void RemoveZoom()
        {
            if (this.optovarMagnificationsView == null || this.optovarMagnificationsView.CurrentItem == null || this.optovarMagnifications.Count <= 1)
            {
                return;
            }

            this.optovarMagnifications.Remove((MetadataListItem)this.optovarMagnificationsView.CurrentItem);

            this.PersistZoomEntries();
        }
        /// <summary>
        /// Same flow as AddObjectiveEntry: round to two decimals, add or select the existing value,
        /// close the window, then rewrite the stored list.
        /// </summary>
        public void AddZoomEntry()
        {
            if (this.newZoomEntryWindow == null)
            {
                return;
            }

            // Rounded with AwayFromZero to match the two-decimal text written by
            // PersistZoomEntries.
            double newEntry = Math.Round(newZoomEntryWindow.ZoomEntry, 2, MidpointRounding.AwayFromZero);
            MetadataListItem entry = new MetadataListItem(newEntry, newEntry + "x");

            if (!IsValueInCollection(this.optovarMagnifications, newEntry))
            {
                this.optovarMagnifications.Add(entry);
                this.optovarMagnificationsView.MoveCurrentTo(entry);
            }
            else
            {
                foreach (MetadataListItem item in this.optovarMagnifications)
                {
                    if ((double)item.Value == newEntry)
                    {
                        this.optovarMagnificationsView.MoveCurrentTo(item);
                        break;
                    }
                }
            }

            this.newZoomEntryWindow.Close();

            this.PersistZoomEntries();
        }

        #endregion

        #endregion

        #region Helpers
        /// <summary>
        /// Uses exact double equality, so 1.0 and 1.00001 are different values; the cast throws
        /// when an item holds something other than a double, so this overload suits only the
        /// numeric lists.
        /// </summary>
        private static bool IsValueInCollection(MetadataListItemCollection collection, double value)
        {
            foreach (MetadataListItem item in collection)
            {
                if ((double)item.Value == value)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Ordinal, case-sensitive string match; "bf" would not find "BF". Used for the filter-set
        /// list, whose values are strings.
        /// </summary>
        private static bool IsValueInCollection(MetadataListItemCollection collection, string value)
        {
            foreach (MetadataListItem item in collection)
            {
                if ((string)item.Value == value)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Implementation

        #region Camera Adapters
        private void FillCameraAdaptersCollection()
        {
            this.cameraAdapters.Clear();
            this.cameraAdapters.Add(new MetadataListItem(0.4, "0.4x"));
            this.cameraAdapters.Add(new MetadataListItem(0.5, "0.5x"));
            this.cameraAdapters.Add(new MetadataListItem(0.63, "0.63x"));
            this.cameraAdapters.Add(new MetadataListItem(1.0, "1.0x"));
            this.cameraAdapters.Add(new MetadataListItem(1.6, "1.6x"));
            this.cameraAdapters.Add(new MetadataListItem(2.5, "2.5x"));

            // -1.0 is returned when the key is absent; the "> 0" check treats that, and any
            // non-positive value, as not stored.
            double persistedCameraAdapter = InitializationSettings.Instance.GetValue("LEModeLightPathSettings", "CameraAdapter", -1.0);

            if (persistedCameraAdapter > 0 && IsValueInCollection(this.cameraAdapters, persistedCameraAdapter))
            {
                this.SelectedCameraAdapter = persistedCameraAdapter;
            }
            else
            {
                // Fallback when the stored adapter is absent or not among the six fixed values.
                this.SelectedCameraAdapter = 1.0;
            }
        }
        #endregion

        #region Objectives
        private void FillObjectivesCollection()
        {
            this.objectives.Clear();

            int index = 0;

            // Reads Set0, Set1, … until the first empty or absent key; the postfix increment
            // builds each key from the current index, then advances it.
            while(true)
            {
                string stringFromStore = InitializationSettings.Instance.GetValue("LEModeLightPathSettingsObjectives", "Set" + PropertyConverter.GetInvariantStringFromInt32(index++), string.Empty);

                // An empty value ends the loop, so any entries stored after a gap are never read.
                if (string.IsNullOrEmpty(stringFromStore))
                {
                    break;
                }

                // Text that can't be parsed yields -1.0.
                double valueFromStore = PropertyConverter.GetDoubleFromInvariantString(stringFromStore, -1.0);

                // Non-positive or unparsable values are skipped, but reading goes on with the next
                // key, unlike an empty one.
                if (valueFromStore <= 0)
                {
                    continue;
                }

                // Duplicate stored values are dropped, keeping the first occurrence and its
                // position.
                if (!IsValueInCollection(this.objectives, valueFromStore))
                {
                    MetadataListItem entry = new MetadataListItem(valueFromStore, valueFromStore + "x");
                    this.objectives.Add(entry);
                }
            }

            // Defaults are used only when no valid entry was stored; they reach the store only
            // after the next add or remove.
            if (this.objectives.Count == 0)
            {
                FillDefaultObjectiveEntries();
            }

            // The view is fetched after the list is filled; if it is not a CollectionView, the
            // field is null and RemoveObjective returns early.
            this.objectivesView = CollectionViewSource.GetDefaultView(this.objectives) as CollectionView;

            double persistedObjective = InitializationSettings.Instance.GetValue("LEModeLightPathSettings", "Objective", -1.0);

            if (persistedObjective > 0 && IsValueInCollection(this.objectives, persistedObjective))
            {
                this.SelectedObjective = persistedObjective;
            }
            else
            {
                // Fallback of 10; if a custom stored list lacks 10, the selection holds a value
                // that the list does not contain.
                this.SelectedObjective = 10.0;
            }
        }

        /// <summary>
        /// Labels here mix "1.0x" and "4x"; after a save and reload they are rebuilt from the
        /// value, so "1.0x" becomes "1x".
        /// </summary>
        private void FillDefaultObjectiveEntries()
        {
            this.objectives.Add(new MetadataListItem(1.0, "1.0x"));
            this.objectives.Add(new MetadataListItem(1.25, "1.25x"));
            this.objectives.Add(new MetadataListItem(2.5, "2.5x"));
            this.objectives.Add(new MetadataListItem(4.0, "4x"));
            this.objectives.Add(new MetadataListItem(5.0, "5x"));
            this.objectives.Add(new MetadataListItem(10.0, "10x"));
            this.objectives.Add(new MetadataListItem(16.0, "16x"));
            this.objectives.Add(new MetadataListItem(20.0, "20x"));
            this.objectives.Add(new MetadataListItem(25.0, "25x"));
            this.objectives.Add(new MetadataListItem(32.0, "32x"));
            this.objectives.Add(new MetadataListItem(40.0, "40x"));
            this.objectives.Add(new MetadataListItem(50.0, "50x"));
            this.objectives.Add(new MetadataListItem(63.0, "63x"));
            this.objectives.Add(new MetadataListItem(100.0, "100x"));
            this.objectives.Add(new MetadataListItem(150.0, "150x"));
        }

        private void PersistObjectiveEntries()
        {
            // All keys from index 0 are cleared first, so entries from a longer earlier list do
            // not remain after the keys the loop writes.
            InitializationSettings.Instance.ClearAllValuesStartingFromIndex("LEModeLightPathSettingsObjectives", 0);

            // Writes keys without gaps in list order, which the reading loop in
            // FillObjectivesCollection needs in order to find every entry.
            for (int index = 0; index < this.objectives.Count; index++)
            {
                // Two decimals, matching the rounding in AddObjectiveEntry.
                string stringValue = PropertyConverter.GetInvariantStringFromDouble((double)this.objectives[index].Value, 2);
                InitializationSettings.Instance.SetValue("LEModeLightPathSettingsObjectives", "Set" + PropertyConverter.GetInvariantStringFromInt32(index), stringValue);
            }
        }
        #endregion

        #region Reflectors
        /// <summary>
        /// Fixed list with string values; the display text equals the value.
        /// </summary>
        private void FillReflectorsCollection()
        {
            this.reflectors.Clear();

            this.reflectors.Add(new MetadataListItem("Acridine Orange", "Acridine Orange"));
            this.reflectors.Add(new MetadataListItem("Alexa 430", "Alexa 430"));
            this.reflectors.Add(new MetadataListItem("Alexa 488", "Alexa 488"));
            this.reflectors.Add(new MetadataListItem("Alexa 566", "Alexa 566"));
            this.reflectors.Add(new MetadataListItem("Alexa 660", "Alexa 660"));
            this.reflectors.Add(new MetadataListItem("BF", "BF"));
            this.reflectors.Add(new MetadataListItem("BFP", "BFP"));
            this.reflectors.Add(new MetadataListItem("Calcein", "Calcein"));
            this.reflectors.Add(new MetadataListItem("CFP", "CFP"));
            this.reflectors.Add(new MetadataListItem("Cy3", "Cy3"));
            this.reflectors.Add(new MetadataListItem("Cy3.5", "Cy3.5"));
            this.reflectors.Add(new MetadataListItem("Cy5", "Cy5"));
            this.reflectors.Add(new MetadataListItem("Cy7", "Cy7"));
            this.reflectors.Add(new MetadataListItem("DAPI", "DAPI"));
            this.reflectors.Add(new MetadataListItem("DF", "DF"));
            this.reflectors.Add(new MetadataListItem("DIC", "DIC"));
            this.reflectors.Add(new MetadataListItem("DsRed", "DsRed"));
            this.reflectors.Add(new MetadataListItem("FITC", "FITC"));
            this.reflectors.Add(new MetadataListItem("Fura", "Fura"));
            this.reflectors.Add(new MetadataListItem("GFP", "GFP"));
            this.reflectors.Add(new MetadataListItem("PI", "PI"));
            this.reflectors.Add(new MetadataListItem("Pol", "Pol"));
            this.reflectors.Add(new MetadataListItem("RFP", "RFP"));
            this.reflectors.Add(new MetadataListItem("Rhodamin", "Rhodamin"));
            this.reflectors.Add(new MetadataListItem("Texasred", "Texasred"));
            this.reflectors.Add(new MetadataListItem("TRITC", "TRITC"));
            this.reflectors.Add(new MetadataListItem("YFP", "YFP"));

            // Holds the stored filter-set name despite the variable name; an empty string means
            // nothing was stored.
            string persistedObjective = InitializationSettings.Instance.GetValue("LEModeLightPathSettings", "Reflector", string.Empty);

            if (!string.IsNullOrEmpty(persistedObjective) && IsValueInCollection(this.reflectors, persistedObjective))
            {
                this.SelectedReflector = persistedObjective;
            }
            else
            {
                // Fallback when the stored name is absent or does not match exactly.
                this.SelectedReflector = "BF";
            }
        }
        #endregion

        #region Zoom

        #region Optovar
        private void FillOptovarMagnificationsCollection()
        {
            this.optovarMagnifications.Clear();

            int index = 0;

            while (true)
            {
                // Same Set0, Set1, … scheme as the objectives, under its own section; reading
                // stops at the first empty key.
                string stringFromStore = InitializationSettings.Instance.GetValue("LEModeLightPathSettingsOptovarMagnifications", "Set" + PropertyConverter.GetInvariantStringFromInt32(index++), string.Empty);

                if (string.IsNullOrEmpty(stringFromStore))
                {
                    break;
                }

                // Unparsable text becomes -1.0 and is skipped by the check below.
                double valueFromStore = PropertyConverter.GetDoubleFromInvariantString(stringFromStore, -1.0);

                if (valueFromStore <= 0)
                {
                    continue;
                }

                if (!IsValueInCollection(this.optovarMagnifications, valueFromStore))
                {
                    MetadataListItem entry = new MetadataListItem(valueFromStore, valueFromStore + "x");
                    this.optovarMagnifications.Add(entry);
                }
            }

            // Default zoom values are used only when none were read from the store.
            if (this.optovarMagnifications.Count == 0)
            {
                FillDefaultOptovarMagnificationEntries();
            }

            // Fetched after filling; RemoveZoom returns early if this is null.
            this.optovarMagnificationsView = CollectionViewSource.GetDefaultView(this.optovarMagnifications) as CollectionView;

            double persistedOptovarMagnification = InitializationSettings.Instance.GetValue("LEModeLightPathSettings", "OptovarMagnification", -1.0);

            if (persistedOptovarMagnification > 0 && IsValueInCollection(this.optovarMagnifications, persistedOptovarMagnification))
            {
                this.SelectedOptovarMagnification = persistedOptovarMagnification;
            }
            else
            {
                // Fallback of 1.0, which the default list contains and a custom list might not.
                this.SelectedOptovarMagnification = 1.0;
            }
        }

        /// <summary>
        /// These labels keep one decimal ("2.0x"); after a reload they are rebuilt as "2x".
        /// </summary>
        private void FillDefaultOptovarMagnificationEntries()
        {
            this.optovarMagnifications.Add(new MetadataListItem(0.65, "0.65x"));
            this.optovarMagnifications.Add(new MetadataListItem(0.7, "0.7x"));
            this.optovarMagnifications.Add(new MetadataListItem(0.75, "0.75x"));
            this.optovarMagnifications.Add(new MetadataListItem(0.8, "0.8x"));
            this.optovarMagnifications.Add(new MetadataListItem(1.0, "1.0x"));
            this.optovarMagnifications.Add(new MetadataListItem(1.2, "1.2x"));
            this.optovarMagnifications.Add(new MetadataListItem(1.25, "1.25x"));
            this.optovarMagnifications.Add(new MetadataListItem(1.6, "1.6x"));
            this.optovarMagnifications.Add(new MetadataListItem(2.0, "2.0x"));
            this.optovarMagnifications.Add(new MetadataListItem(2.5, "2.5x"));
            this.optovarMagnifications.Add(new MetadataListItem(3.2, "3.2x"));
            this.optovarMagnifications.Add(new MetadataListItem(4.0, "4.0x"));
            this.optovarMagnifications.Add(new MetadataListItem(5.0, "5.0x"));
            this.optovarMagnifications.Add(new MetadataListItem(6.3, "6.3x"));
            this.optovarMagnifications.Add(new MetadataListItem(8.0, "8.0x"));
            this.optovarMagnifications.Add(new MetadataListItem(10.0, "10.0x"));
            this.optovarMagnifications.Add(new MetadataListItem(11.2, "11.2x"));
            this.optovarMagnifications.Add(new MetadataListItem(12.5, "12.5x"));
            this.optovarMagnifications.Add(new MetadataListItem(15.0, "15.0x"));
        }

        /// <summary>
        /// Same clear-then-write pattern as PersistObjectiveEntries, keeping the keys contiguous
        /// for the reading loop.
        /// </summary>
        private void PersistZoomEntries()
        {
            InitializationSettings.Instance.ClearAllValuesStartingFromIndex("LEModeLightPathSettingsOptovarMagnifications", 0);

            for (int index = 0; index < this.optovarMagnifications.Count; index++)
            {
                string stringValue = PropertyConverter.GetInvariantStringFromDouble((double)this.optovarMagnifications[index].Value, 2);
                InitializationSettings.Instance.SetValue("LEModeLightPathSettingsOptovarMagnifications", "Set" + PropertyConverter.GetInvariantStringFromInt32(index), stringValue);
            }
        }
        #endregion
        #endregion

        #region Scaling
        private void SetTotalMagnificationAndScaling()
        {
            // Product of the three factors; objective 10, zoom 2.0 and adapter 0.5 give 10. Any
            // factor still 0 makes the result 0.
            TotalMagnification = selectedObjective * selectedOptovarMagnification * selectedCameraAdapter;

            SetScaling();
        }
        private void SetScaling()
        {
            // Called on every change of objective, adapter or zoom, with the same argument order
            // as InitializeLE in the constructor.
            LiMiScalingManager.Instance.ResetLE(selectedObjective, selectedCameraAdapter, Double.NaN, selectedOptovarMagnification);
        }
        #endregion
        #endregion
    }
}
