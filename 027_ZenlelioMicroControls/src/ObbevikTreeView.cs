/*
 * WPF TreeView subclass whose constructor loads its XAML-defined content through
 * InitializeComponent.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Windows.Controls;

    public partial class ObbevikTreeView : TreeView
    {
        public ObbevikTreeView() : base()
        {
            InitializeComponent();
        }

    }
}
