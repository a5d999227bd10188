using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Devices.ApoTome.Controls
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    
    /// <summary>
    /// ApoTomeProcessingControl
    /// </summary>
    [global::Zenlelio.Micro.Reflection.SupportsAdvancedModeAttribute(true)]
    public class ApoTomeProcessingControl : global::Zenlelio.Micro.CoreControls.ExtendedUserControl, System.Windows.Markup.IComponentConnector
    {
        
        #line 1 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeProcessingControl.xaml"
        internal Zenlelio.Micro.Devices.ApoTome.Controls.ApoTomeProcessingControl thisApoTomeProcessingControl;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public ApoTomeProcessingControl()
        {
            this.InitializeComponent();
        }
        
        public static readonly DependencyProperty IsLiveModeVisibleProperty = DependencyProperty.Register("IsLiveModeVisible", typeof(bool), typeof(ApoTomeProcessingControl), new FrameworkPropertyMetadata(true));

        public bool IsLiveModeVisible
        {
            get
            {
                return (bool)base.GetValue(IsLiveModeVisibleProperty);
            }
            set
            {
                base.SetValue(IsLiveModeVisibleProperty, value);
            }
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
            System.Uri resourceLocater = new System.Uri("/Zenlelio.Micro.Devices.GUI;component/devices/apotome/controls/apotomeprocessingc" +
                    "ontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeProcessingControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.thisApoTomeProcessingControl = ((Zenlelio.Micro.Devices.ApoTome.Controls.ApoTomeProcessingControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
