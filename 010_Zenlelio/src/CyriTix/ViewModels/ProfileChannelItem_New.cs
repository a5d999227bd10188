/*
 * One channel of the intensity profile view: its name, whether its line is drawn (IsSelected,
 * reported through PropertyChanged so that the view redraws and shows or hides the channel's
 * table column) and the brush of its line.
 */
using System.Windows.Media;
using Zenlelio.Micro;

namespace CyriTix.ViewModels
{
    public class ProfileChannelItem_New : BindableObject
    {
        private readonly string name;
        private readonly Brush brush;
        private bool isSelected;

        public ProfileChannelItem_New(string name, bool isSelected, Brush brush)
        {
            this.name = name;
            this.isSelected = isSelected;
            this.brush = brush;
        }

        /// <summary>
        /// Gets the name shown to the user.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets or sets whether the channel's profile is shown.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets the brush of the channel's profile line.
        /// </summary>
        public Brush Brush
        {
            get { return this.brush; }
        }
    }
}
