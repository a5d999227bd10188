/*
 * Bare window tagged with WindowAttribute under "KitchenTimer". The constructor only loads its
 * XAML, and no other logic lives here.
 */
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Windows
{
    [WindowAttribute("KitchenTimer", false)]
    public partial class KitchenTimerWindow : Window
    {
        public KitchenTimerWindow()
        {
            InitializeComponent();
        }
    }
}
