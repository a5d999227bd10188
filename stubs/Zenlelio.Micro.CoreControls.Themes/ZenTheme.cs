// Stand-in for the theme of the absent CoreControls library: the theme's resource dictionary, which holds no styles or brushes here (lookups find nothing).
using System.Windows;

namespace Zenlelio.Micro.CoreControls.Themes
{
    public class ZenTheme
    {
        private readonly ResourceDictionary resources = new ResourceDictionary();

        public ResourceDictionary Resources
        {
            get { return this.resources; }
        }
    }
}
