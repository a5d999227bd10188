/*
 * A user control whose code only loads its markup-defined layout at construction and adds no
 * members of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Logik für AimImageViewerPseudo3DControl.xaml
    /// </summary>
    public partial class AimImageViewerPseudo3DControl : UserControl
    {
        public AimImageViewerPseudo3DControl()
        {
            InitializeComponent();
        }
    }
}
