using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Movie export resize mode icon; its art is a blank placeholder.
    /// </summary>
    public partial class ProcessingFitAll : ContentControl
    {
        public ProcessingFitAll()
        {
            this.InitializeComponent();
        }
    }
}
