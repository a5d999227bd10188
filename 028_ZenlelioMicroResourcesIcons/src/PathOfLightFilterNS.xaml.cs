// Placeholder art for the light-path icon PathOfLightFilterNS (the product's drawing is absent): a blank 16x16 icon.
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathOfLightFilterNS : ContentControl
    {
        public PathOfLightFilterNS()
        {
            this.InitializeComponent();
        }
    }
}
