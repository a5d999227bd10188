// Placeholder art for the light-path icon PathOfLightIncubation (the product's drawing is absent): a blank 16x16 icon.
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightIncubation : Viewbox
    {
        public PathOfLightIncubation()
        {
            InitializeComponent();
        }
    }
}
