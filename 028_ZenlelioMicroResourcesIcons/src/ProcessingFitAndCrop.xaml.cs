using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Movie export resize mode icon; its art is a blank placeholder.
    /// </summary>
    public partial class ProcessingFitAndCrop : ContentControl
    {
        public ProcessingFitAndCrop()
        {
            this.InitializeComponent();
        }
    }
}
