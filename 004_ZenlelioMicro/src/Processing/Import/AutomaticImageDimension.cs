/*
 * Describes one automatic image dimension: which dimension it is, the start, end and step of its
 * index, a display character, and whether it is enabled. Each persisted property raises
 * PropertyChanged only when its value actually changes, and Dimension also announces DimensionChar
 * because the two are coupled. It is written as an AutomaticImageDimension element and loaded from
 * that element's store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyriTix;

namespace Zenlelio.Micro.Processing.Import
{
    public class AutomaticImageDimension : INotifyPropertyChanged, IXPersistable
    {
        #region IAutomaticImageDimension Members (5)

        private bool enabled = true;
        private ImageDimension? dimension;
        private int startIndex;
        private int step;
        private int endIndex;
        private string dimensionChar;

        public event PropertyChangedEventHandler PropertyChanged;
        
        public ImageDimension? Dimension
        {
            get { return this.dimension; }
            set
            {
                // A non-null value clears the cached character so the getter rebuilds it from the
                // new dimension's name; setting null keeps the old character.
                if (value != this.dimension)
                {
                    this.dimension = value;

                    if (this.dimension.HasValue)
                    {
                        this.dimensionChar = string.Empty;
                    }

                    this.OnPropertyChanged("Dimension");
                    this.OnPropertyChanged("DimensionChar");
                }
            }
        }

        public int StartIndex
        {
            get { return this.startIndex; }
            set
            {
                if (value != this.startIndex)
                {
                    this.startIndex = value;
                    this.OnPropertyChanged("StartIndex");
                }
            }
        }

        public int Step
        {
            get { return this.step; }
            set
            {
                if (value != this.step)
                {
                    this.step = value;
                    this.OnPropertyChanged("Step");
                }
            }
        }

        public int EndIndex
        {
            get { return this.endIndex; }
            set
            {
                if (value != this.endIndex)
                {
                    this.endIndex = value;
                    this.OnPropertyChanged("EndIndex");
                }
            }
        }

        /// <summary>
        /// MinIndex and MaxIndex raise no PropertyChanged and are not persisted.
        /// </summary>
        public int? MinIndex { get; set; }

        public int? MaxIndex { get; set; }

        public string DimensionChar
        {
            get
            {
                // The character is derived lazily: when it is empty and a dimension is set, it
                // becomes the enum member name, such as Unassigned for ImageDimension.Unassigned.
                // This write happens inside the getter and raises no notification.
                if (string.IsNullOrEmpty(this.dimensionChar))
                {
                    if (this.Dimension.HasValue)
                    {
                        this.dimensionChar = Enum.GetName(typeof(ImageDimension), this.Dimension);
                    }
                }

                return this.dimensionChar;
            }

            set
            {
                if (value != this.dimensionChar)
                {
                    this.dimensionChar = value;
                    this.OnPropertyChanged("DimensionChar");
                }
            }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    this.OnPropertyChanged("Enabled");
                }
            }
        }

        #endregion IAutomaticImageDimension Members 

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IXPersistable Members (2)

        public void LoadFromXml(IXStorage st)
        {
            // Dimension must load before DimensionChar, because assigning a different Dimension
            // clears the character; in the reverse order a stored character would be wiped.
            // Example: a fresh instance loads Unassigned and its character is cleared, an empty
            // stored DimensionChar then changes nothing, and the getter returns Unassigned.
            this.Dimension = Utilities.PropertyConverter.GetEnumFromString<ImageDimension>(st.GetElementValue("Dimension", string.Empty), ImageDimension.None);
            // Indices and step default to 1, so a missing entry starts and ends at index 1.
            this.StartIndex = st.GetElementValue("StartIndex", 1);
            this.EndIndex = st.GetElementValue("EndIndex", 1);
            this.Step = st.GetElementValue("Step", 1);
            this.DimensionChar = st.GetElementValue("DimensionChar", string.Empty);
            this.Enabled = st.GetElementValue("Enabled", true);
        }

        public void SaveToXml(IXStorage st)
        {
            IXStorage dimensionStor = st.AddElement("AutomaticImageDimension");
            // A null Dimension is written as the enum's zero value, so after reloading, Dimension
            // always has a value.
            dimensionStor.AddElementValue("Dimension", this.Dimension.GetValueOrDefault());
            dimensionStor.AddElementValue("StartIndex", this.StartIndex);
            dimensionStor.AddElementValue("EndIndex", this.EndIndex);
            dimensionStor.AddElementValue("Step", this.Step);
            // The getter may fill in the enum name here, so a saved entry with a defined dimension
            // carries a non-empty character even if none was assigned.
            dimensionStor.AddElementValue("DimensionChar", this.DimensionChar);
            dimensionStor.AddElementValue("Enabled", this.Enabled);
        }

        #endregion IXPersistable Members
    }
}
