/*
 * Gives MainWindow empty hooks around InitializeComponent, so nothing extra runs before or after
 * it.
 */
#pragma warning disable 1591

namespace Zenlelio.Micro.Application
{
    public partial class MainWindow
    {
        partial void PrecedeInitializeComponent()
        {
           
        }

        partial void SucceedInitializeComponent()
        {
           
        }
    }
}
#pragma warning restore 1591
