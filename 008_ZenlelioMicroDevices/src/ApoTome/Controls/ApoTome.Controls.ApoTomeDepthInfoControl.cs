using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Devices.ApoTome.Controls
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// ApoTomeDepthInfoControl
    /// </summary>
    [global::Zenlelio.Micro.Reflection.SupportsAdvancedModeAttribute(false)]
    public class ApoTomeDepthInfoControl : global::Zenlelio.Micro.CoreControls.ExtendedUserControl, System.Windows.Markup.IComponentConnector
    {
        
        private bool _contentLoaded;
        
        public ApoTomeDepthInfoControl()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Zenlelio.Micro.Devices.GUI;component/devices/apotome/controls/apotomedepthinfocont" +
                    "rol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeDepthInfoControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
