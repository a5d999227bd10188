namespace Zenlelio.Micro.Acquisition.Windows {
    
    
    /// <summary>
    /// ImportExperimentBlocksWindow
    /// </summary>
    public partial class ImportExperimentBlocksWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 22 "..\..\..\..\..\Contrib\Acquisition\acquisition\windows\ImportExperimentBlocksWindow.xaml"
        internal Zenlelio.Micro.Acquisition.Windows.ImportExperimentBlocksWindow importExperimentBlocksWindow;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\..\..\..\Contrib\Acquisition\acquisition\windows\ImportExperimentBlocksWindow.xaml"
        internal System.Windows.Controls.Grid mainGrid;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\..\..\..\Contrib\Acquisition\acquisition\windows\ImportExperimentBlocksWindow.xaml"
        internal System.Windows.Controls.ListBox experimentBlocksListBox;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/Zenlelio.Micro.LM.Acquisition.GUI;component/acquisition/windows/importexperimentb" +
                    "lockswindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Contrib\Acquisition\acquisition\windows\ImportExperimentBlocksWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.importExperimentBlocksWindow = ((Zenlelio.Micro.Acquisition.Windows.ImportExperimentBlocksWindow)(target));
            return;
            case 2:
            this.mainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            
            #line 42 "..\..\..\..\..\Contrib\Acquisition\acquisition\windows\ImportExperimentBlocksWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 43 "..\..\..\..\..\Contrib\Acquisition\acquisition\windows\ImportExperimentBlocksWindow.xaml"
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RoutedCommandExecuted);
            
            #line default
            #line hidden
            return;
            case 5:
            this.experimentBlocksListBox = ((System.Windows.Controls.ListBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
