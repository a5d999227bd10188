/*
 * Runs a WMI query for all instances of the class named in Key and shows each instance's non-null
 * properties as a list of items, one of which is selected. Refresh rebuilds the shared results
 * collection in place and keeps the selection on the item with the same caption when there is one.
 * It records any exception in Error instead of throwing. Copy turns the current results into a
 * tab-separated text block for the clipboard. Nothing is queried until Key is set or Refresh is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// View model for hardware info.
    /// </summary>
    public class HardwareInfoViewModel : LightweightViewModelBase
    {
        /// <summary>
        /// Readonly and cleared in place on each refresh, so bindings to Info keep the same
        /// collection instance; because it is never null, CanCopy is always true.
        /// </summary>
        private readonly ObservableCollection<InfoItem> results = new ObservableCollection<InfoItem>();

        /// <summary>
        /// WMI class name used by Refresh; it is concatenated directly into the query text.
        /// </summary>
        private string key = "Win32_VideoController";

        private Exception error;

        private object selectedItem;

        /// <summary>
        /// Description of last error encountered.
        /// </summary>
        public Exception Error
        {
            get { return error; }
            private set
            {
                if (value != error)
                {
                    error = value;
                    OnPropertyChanged("HasError");
                    OnPropertyChanged("Error");
                    OnPropertyChanged("ErrorVisibility");
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        /// <summary>
        /// Visibility state of error
        /// </summary>
        public Visibility ErrorVisibility { get { return HasError ? Visibility.Visible : Visibility.Collapsed; }}

        /// <summary>
        /// Message of last error encountered.
        /// </summary>
        public string ErrorMessage { get { return HasError ? Error.Message : string.Empty; } }

        /// <summary>
        /// Indicates whether the context is in error state.
        /// </summary>
        public bool HasError { get { return (this.error != null); } }

        /// <summary>
        /// Indicates whether it is possible to copy results to the clipboard.
        /// </summary>
        public bool CanCopy {  get { return (results != null); } }
  
        /// <summary>
        /// Retrieves the most recent query results.
        /// </summary>
        public System.Collections.IList Info { get { return results; } }

        /// <summary>
        /// Gets or sets the currently selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }

            set
            {
                // Anything that is not an InfoItem is stored as null, so the selection is always
                // an InfoItem or null.
                var value2 = value as InfoItem;

                if (value2 != selectedItem)
                {
                    selectedItem = value2;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public HardwareInfoViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the key to enter in the editor box.
        /// </summary>
        public string Key
        {
            get { return key; }
            set
            {
                // Every assignment re-runs the query, even for an unchanged value, and Key
                // listeners are notified only after the new results are in place.
                key = value;
                Refresh();
                OnPropertyChanged("Key");
            }
        }

        public void Refresh()
        {
            var mos = new ManagementObjectSearcher("select * from " + key);

            // Clearing the error first means a successful query takes the view out of the error
            // state.
            Error = null;
            try
            {
                // Keep track of the name of the selected item, so we can restore
                // it after the data is restored.
                var selectedItemCaption = (SelectedItem as InfoItem)?.Caption;

                using (var objectCollection = mos.Get())
                {
                    results.Clear();

                    foreach (var item in objectCollection)
                    {
                        var info = new InfoItem
                        {
                            Properties = item.Properties.Cast<PropertyData>().Where(p => p.Value != null).ToList()
                        };
                        results.Add(info);
                    }
                }

                // If we found the same item type, we can select the same item 
                // again.
                if (selectedItemCaption != null)
                {
                    SelectedItem = results.FirstOrDefault(i => i.Caption == selectedItemCaption);
                }
                else
                {
                    SelectedItem = null;
                }

                // Falls back to the first result when no caption matched or nothing was selected;
                // with no results the selection becomes null.
                if (SelectedItem == null)
                {
                    // select the first item
                    SelectedItem = results.FirstOrDefault();
                }

                OnPropertyChanged("Info");
            }
            catch (Exception exp)
            {
                // Failures are kept for display through Error, HasError and ErrorMessage and are
                // not rethrown to the caller.
                Error = exp;
            }
            finally
            {
                mos.Dispose();
            }
        }

        public void Copy()
        {
            if (CanCopy)
            {
                var result = new StringBuilder();
                // For one item with caption X, the text is a header line =key=, a blank line,
                // ==X==, then one line per property holding its name, a tab and its value; each
                // further item follows after another blank line.
                result.Append('=').Append(key).Append('=');
                result.AppendLine();
                foreach (var info in results)
                {
                    if (info.Caption != null)
                    {
                        result.AppendLine();
                        result.Append("==").Append(info.Caption.ToString()).Append("==");
                    }
                    foreach (var p in info.Properties)
                    {
                        result.AppendLine();
                        result.Append(p.Name);
                        result.Append('\t');
                        result.Append(p.Value);
                    }
                    result.AppendLine();
                }
                Clipboard.Clear();
                ClipboardHelper.AddText(result.ToString());
            }
        }

        private class InfoItem
        {
            private object caption;

            /// <summary>
            /// The caption is read lazily from the property named Caption and cached. While it is
            /// missing, the lookup repeats on every read. Once found, it is kept even if Properties
            /// is later set to another non-null list.
            /// </summary>
            public object Caption
            {
                get
                {
                    if (Properties == null)
                    {
                        caption = null;
                    }
                    else if (caption == null)
                    {
                        var captionProperty = Properties.FirstOrDefault(p => p.Name == "Caption");
                        if (captionProperty != null)
                        {
                            this.caption = captionProperty.Value;
                        }
                    }

                    return caption;
                }
            }

            public List<PropertyData> Properties { get; set; }
        }
    }
}
