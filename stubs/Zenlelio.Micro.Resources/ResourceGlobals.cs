// Stand-in for ResourceGlobals of the absent resource library: the application-wide appearance (light or dark theme) that views redraw their theme brushes on.
using System.ComponentModel;

namespace Zenlelio.Micro.Resources
{
    public class ResourceGlobals : INotifyPropertyChanged
    {
        private static readonly ResourceGlobals CurrentInstance = new ResourceGlobals();
        private bool isLightAppearance;

        public event PropertyChangedEventHandler PropertyChanged;

        public static ResourceGlobals Current
        {
            get { return CurrentInstance; }
        }

        /// <summary>
        /// Gets or sets whether the light appearance is in use (false: the dark one); a change is announced.
        /// </summary>
        public bool IsLightAppearance
        {
            get
            {
                return isLightAppearance;
            }

            set
            {
                if (isLightAppearance != value)
                {
                    isLightAppearance = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("IsLightAppearance"));
                    }
                }
            }
        }
    }
}
