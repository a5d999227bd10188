using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Devices.ApoTome.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// ApoTomeControl
    /// </summary>
    [global::Zenlelio.Micro.Reflection.SupportsAdvancedModeAttribute(true)]
    public class ApoTomeControl : global::Zenlelio.Micro.CoreControls.ExtendedUserControl, System.Windows.Markup.IComponentConnector
    {
        
        #line 1 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeControl.xaml"
        internal Zenlelio.Micro.Devices.ApoTome.Controls.ApoTomeControl thisApoTomeControl;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public ApoTomeControl()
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
            System.Uri resourceLocater = new System.Uri("/Zenlelio.Micro.Devices.GUI;component/devices/apotome/controls/apotomecontrol.xam" +
                    "l", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.thisApoTomeControl = ((Zenlelio.Micro.Devices.ApoTome.Controls.ApoTomeControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
