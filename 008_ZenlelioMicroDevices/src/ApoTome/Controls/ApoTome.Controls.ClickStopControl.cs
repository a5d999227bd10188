using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Devices.ApoTome.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// ApoTomeClickStopControl
    /// </summary>
    [global::Zenlelio.Micro.Reflection.SupportsAdvancedModeAttribute(false)]
    public class ApoTomeClickStopControl : global::Zenlelio.Micro.CoreControls.ExtendedUserControl, System.Windows.Markup.IComponentConnector
    {
        
        private Zenlelio.Micro.Devices.ApoTome.ViewModels.ApoTomeViewModel apoTomeViewModel;
        
        private bool _contentLoaded;
        
        public ApoTomeClickStopControl()
        {
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.ApoTomeControl_DataContextChanged);
            this.InitializeComponent();
        }
        
        private void ApoTomeControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            this.apoTomeViewModel = this.DataContext as Zenlelio.Micro.Devices.ApoTome.ViewModels.ApoTomeViewModel;
        }
        
        private void ClickStop0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveToClickStopPosition(0);
        }
        
        private void ClickStop1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveToClickStopPosition(1);
        }
        
        private void ClickStop2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveToClickStopPosition(2);
        }
        
        private void ClickStop3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.MoveToClickStopPosition(3);
        }
        
        private void MoveToClickStopPosition(int index)
        {
            if ((this.apoTomeViewModel != null))
            {
                this.apoTomeViewModel.MoveToClickStop(index);
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Zenlelio.Micro.Devices.GUI;component/devices/apotome/controls/apotomeclickstop" +
                    "control.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeClickStopControl.xaml"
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
            
            #line 7 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeClickStopControl.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ClickStop0_Click);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 8 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeClickStopControl.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ClickStop1_Click);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 9 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeClickStopControl.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ClickStop2_Click);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 10 "..\..\..\..\..\Micro\Devices\Devices.GUI\ApoTome\Controls\ApoTomeClickStopControl.xaml"
            ((System.Windows.Controls.Primitives.ToggleButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ClickStop3_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
