/*
 * A named group that tile regions and single tile regions of a tiles experiment are sorted into,
 * with a description; the default category is read-only. Edited on a copy (Clone) and taken back
 * with UpdateFromCategory.
 */
using System;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition
{
    public class TileRegionCategory : BindableObject, ICloneable
    {
        private string name = string.Empty;
        private string description = string.Empty;
        private bool isReadOnly;

        /// <summary>
        /// The colour in which regions of a category are drawn.
        /// </summary>
        public static Color DefaultColor
        {
            get { return Colors.Yellow; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly != value)
                {
                    isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        public object Clone()
        {
            return new TileRegionCategory { Name = Name, Description = Description, IsReadOnly = IsReadOnly };
        }

        /// <summary>
        /// Takes over the name and description of an edited copy.
        /// </summary>
        public void UpdateFromCategory(TileRegionCategory category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            Name = category.Name;
            Description = category.Description;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
