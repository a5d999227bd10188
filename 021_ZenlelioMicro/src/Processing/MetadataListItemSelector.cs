/*
 * Adds selected, visible and enabled flags to metadata list items; each flag starts true and
 * raises a property change only when its value actually changes. An event-args type carries one
 * selector, and an observable collection type holds selectors so bound views are notified when
 * items are added or removed.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Processing {
    
    internal class MetadataListItemSelectionEventArgs : EventArgs {
        public MetadataListItemSelectionEventArgs(MetadataListItemSelector selectorItem) {
            SelectorItem = selectorItem;
        }

        public MetadataListItemSelector SelectorItem {
            get;
            set;
        }
    }

    public class MetadataListItemSelector : MetadataListItem {
        #region fields
        /// <summary>
        /// All flags start true, so a new selector is selected, shown and usable until told
        /// otherwise.
        /// </summary>
        private bool isSelected = true;
        private bool isVisible = true;
        private bool isEnabled = true;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the identifier of the source the selector stands for (its Value is the index
        /// of the channel or item within that source).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Raises IsSelected only on a real change, so setting the same value again sends no
        /// notification.
        /// </summary>
        public bool IsSelected {
            get {
                return isSelected;
            }
            set {
                if (isSelected != value) {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsVisible {
            get {
                return isVisible;
            }
            set {
                if (isVisible != value) {
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public bool IsEnabled {
            get {
                return isEnabled;
            }
            set {
                if (isEnabled != value) {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        #endregion
    }

    public class MetadataListItemSelectorCollection : ObservableCollection<MetadataListItemSelector> {
    }
}
