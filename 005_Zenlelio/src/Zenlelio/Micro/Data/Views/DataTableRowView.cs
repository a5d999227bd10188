/*
 * Wraps one DataRow for display, adding a row height and a string of selected column keys that
 * GetSelectedColumns splits into a list.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;

    public class DataTableRowView : INotifyPropertyChanged
    {
        private DataRow row;
        private double height = 20;
        /// <summary>
        /// Empty means no selection; GetSelectedColumns treats "::" and "!!" as separators.
        /// </summary>
        private string selectedColumnKeys = string.Empty;

        public DataTableRowView(DataRow row)
        {
            this.row = row;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
                // The notification is raised under the name RowHeight, not Height, so a listener
                // must watch that name.
                this.OnPropertyChanged("RowHeight");
            }
        }

        public DataRow DataTableRow
        {
            get
            {
                return this.row;
            }
        }

        public string SelectedColumnKeys
        {
            get
            {
                return this.selectedColumnKeys;
            }

            set
            {
                // No change notification is raised here, neither for this property nor for
                // IsAnyColumnSelected.
                this.selectedColumnKeys = value;
            }
        }

        public bool IsAnyColumnSelected
        {
            get
            {
                return !string.IsNullOrEmpty(this.selectedColumnKeys);
            }
        }

        public List<string> GetSelectedColumns()
        {
            // Returns null, not an empty list, when nothing is selected. "A::B!!C" yields A, B, C,
            // and empty pieces such as the start of "::A" are dropped.
            if (string.IsNullOrEmpty(this.selectedColumnKeys))
            {
                return null;
            }
            else
            {
                List<string> resultList = new List<string>();
                string[] separator = { "::", "!!" };
                string[] arrayColumns = this.selectedColumnKeys.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < arrayColumns.Length; i++)
                {
                    resultList.Add(arrayColumns[i]);
                }

                return resultList;
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
