/*
 * Holds the display data for one grid column header (text, key, unit, letter, text alignment,
 * brush and selection flag) and raises change notifications so bound header templates refresh.
 * Fields start as empty strings, Center alignment and a transparent brush; the parameterless
 * constructor keeps these and the full constructor overwrites them. The full constructor writes
 * fields directly, so it raises no notifications. HeaderTextWithColumnUnit is computed from
 * headerText and columnUnit rather than stored. IsSelected notifies only on an actual change,
 * while every other setter notifies on each assignment.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Controls._dataTable.ExtendedDataGrid
{
    public class ExtendedColumnHeader : BindableObject 
    {
        #region Constructor

        public ExtendedColumnHeader(string headerText, string columnKey, string columnUnit, string letter, HorizontalAlignment horizontalAlignment, SolidColorBrush color)
        {
            this.headerText = headerText;
            this.columnKey = columnKey;
            this.columnUnit = columnUnit;
            this.letter = letter;
            textAlignment = horizontalAlignment;
            this.color = color;
        }

        /// <summary>
        /// ExtendedCheckBoxColumn uses this constructor and then relies on the default Center
        /// alignment until TextAlignment is set.
        /// </summary>
        public ExtendedColumnHeader()
        {

        }

        #endregion

        #region Properties

        private bool isSelected;
        private string headerText = string.Empty;
        private string columnKey = string.Empty;
        private string columnUnit = string.Empty;
        private HorizontalAlignment textAlignment = HorizontalAlignment.Center;
        private SolidColorBrush color = new SolidColorBrush(Colors.Transparent);
        private string letter = string.Empty;

        /// <summary>
        /// An IBaseAttribute's key
        /// </summary>
        public string ColumnKey
        {
            get { return columnKey; }
            set
            {
                columnKey = value;
                OnPropertyChanged("ColumnKey");
            }
        }

        /// <summary>
        /// The IBaseAttribute's name
        /// </summary>
        public string HeaderText
        {
            get { return headerText; }
            set
            {
                headerText = value;
                OnPropertyChanged("HeaderText");
                // The combined text depends on headerText, so its change is announced as well.
                OnPropertyChanged("HeaderTextWithColumnUnit");
            }
        }

        /// <summary>
        /// The IBaseAttribute's unit
        /// </summary>
        public string ColumnUnit
        {
            get { return columnUnit; }
            set
            {
                columnUnit = value;
                OnPropertyChanged("ColumnUnit");
                OnPropertyChanged("HeaderTextWithColumnUnit");
            }
        }

        /// <summary>
        /// Returns the name and the unit of the IBaseAttribute
        /// </summary>
        public string HeaderTextWithColumnUnit
        {
            get
            {
                // Null and empty units both fall back to the bare text. For example, text Mass
                // with unit kg gives Mass [kg], and with an empty unit it gives Mass.
                if (columnUnit != null && columnUnit.Length > 0)
                {
                    return headerText + " " + "[" + columnUnit + "]";
                }
                else
                {
                    return headerText;
                }
            }
        }

        /// <summary>
        /// the alignment of the column's text
        /// </summary>
        public HorizontalAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                // Checkbox cells that were already built copied the old value, so they keep the
                // old alignment.
                textAlignment = value;
                OnPropertyChanged("TextAlignment");
            }
        }

        /// <summary>
        /// the color of the column's text
        /// </summary>
        public SolidColorBrush Color
        {
            get { return color; }
            set
            {
                color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// the column's letter
        /// </summary>
        public string Letter
        {
            get { return letter; }
            set
            {
                letter = value;
                OnPropertyChanged("Letter");
            }
        }

        /// <summary>
        /// indicates whether the ExtendedColumnHeader is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                // The guard skips the notification when the value is unchanged, so repeated
                // selection calls cause no extra refreshes.
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion Properties

    
    }
}
