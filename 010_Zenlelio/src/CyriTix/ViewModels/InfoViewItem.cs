/*
 * Represents one labelled entry of image information with a text value, an optional list of values
 * and a visibility flag that is written to initialization settings. A collection looks entries up
 * by id. The label is resolved once at construction through the localizer. A change of visibility
 * raises change notification and, when an application context exists, is stored under the entry's
 * id.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;
using System.Collections.Generic;

namespace CyriTix.ViewModels
{
    public class InfoViewItem : BindableObject
    {
        private string localizedText = null;
        private string value = null;
        private List<string> values = null;
        private string uid = null;
        private bool isVisible;

        public InfoViewItem(string value, string locId, string locDefault = null, bool isVisible = true)
        {
            this.value = value;
            this.uid = locId;
            // uid is assigned first because the setter uses Uid as the settings key. The field
            // starts false, so only a true argument passes the change check and can reach the
            // settings store here.
            this.IsVisible = isVisible;

            // The default text falls back to the id, and the prefix is added only for the
            // localizer lookup, so Uid keeps the bare id. Example: locId "Size" with no default
            // asks for "ImageInfoViewModel_Size" with fallback "Size".
            locDefault = locDefault ?? locId;
            locId = "ImageInfoViewModel_" + locId;
            this.localizedText = Localizer.Instance.GetString(locId, locDefault);
        }

        public string Uid
        {
            get
            {
                return this.uid;
            }
        }

        public string LocalizedText
        {
            get
            {
                return this.localizedText;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public List<string> Values
        {
            get
            {
                // Created on first access, so callers never get null and can add to it directly.
                if (this.values == null) this.values = new List<string>();
                return this.values;
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                if(this.isVisible != value)
                {
                    this.isVisible = value;
                    OnPropertyChanged("IsVisible");

                    // Without an application context, only the field and the notification change
                    // and the settings store is left untouched.
                    if (Zenlelio.Micro.Application.ApplicationContext.Current != null)
                    {
                        // Writes only when the stored value differs. The read uses true as its
                        // default, so a missing entry counts as visible.
                        if (InitializationSettings.Instance.GetValue("InfoViewItems", this.Uid, true) != value)
                            InitializationSettings.Instance.SetValue("InfoViewItems", this.Uid, value);
                    }
                }
            }
        }
    }

    public class InfoViewItemCollection : System.Collections.ObjectModel.Collection<InfoViewItem>
    {
        public InfoViewItem this[string id]
        {
            get
            {
                // Linear search that returns the first item with a matching Uid, or null when none
                // matches. With duplicate ids, later items are never returned.
                foreach (InfoViewItem item in this)
                {
                    if(item.Uid == id)
                    {
                        return item;
                    }
                }

                return null;
            }
        }
    }
}
