/*
 * Runtime context panel whose code-behind only loads its markup through InitializeComponent,
 * adding no behaviour of its own.
 */
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;

namespace Zenlelio.Micro.Controls
{
    public partial class RuntimeContextControl : ExtendedUserControl
    {
        public RuntimeContextControl()
        {
            InitializeComponent();
        }
    }
}
