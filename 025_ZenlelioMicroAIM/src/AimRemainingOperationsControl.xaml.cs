/*
 * Code-behind for the AimRemainingOperationsFrame user control; the constructor calls
 * InitializeComponent to build the XAML-defined visual tree and does nothing else.
 */
using System. Collections. Generic;
using System. Linq;
using System. Text;
using System. Windows;
using System. Windows. Controls;
using System. Windows. Data;

namespace Zenlelio. Micro. AIM
{
    /// <summary>
    /// Interaction logic for AimRemainingOperationFrame.xaml
    /// </summary>
    public partial class AimRemainingOperationsFrame : UserControl
    {
        public AimRemainingOperationsFrame()
        {
            InitializeComponent();
        }
    }
}
