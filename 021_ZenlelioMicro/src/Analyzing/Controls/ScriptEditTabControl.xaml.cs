/*
 * Hosts a tabbed editor for one Python script, with a public part and a hidden part, and keeps a
 * list of watched expressions in step with script runs. A caller first assigns PythonScripter,
 * which hands the scripter to both editors and puts Message and Watch into the runtime globals. On
 * load, InitParts fills both editors from the scripter and runs the hidden text as an
 * initialization script. Leaving the Hidden tab runs the hidden text again, and on unload both
 * editor texts are written back to the scripter. Watch values are read again when a watch is
 * added, when the public editor reports a run, and when a watch name changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IronPython.Compiler.Ast;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using Microsoft.Scripting.Hosting;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.Controls;
using ZR = Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for ScriptEditTabControl.xaml
    /// </summary>
    //---------------------------------------------------------------------------
    public partial class ScriptEditTabControl : Micro.CoreControls.ExtendedUserControl, INotifyPropertyChanged
    {
        #region private
        //---------------------------------------------------------------------------
        private PythonScriptCollection pythonScriptCollection;
        private PythonScripter pythonScripter = null;
        private WatchVariables watchVariables = new WatchVariables();
        private bool showWatch = false;

        #endregion private

        #region INotifyPropertyChanged Members

        //---------------------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;

        //---------------------------------------------------------------------------
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                {
                handler(this, new PropertyChangedEventArgs(name));
                }
        }

        #endregion
     
        #region public

        //---------------------------------------------------------------------------
        public ScriptEditTabControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        //---------------------------------------------------------------------------
        public PythonScripter PythonScripter
        {
            get
                {
                return pythonScripter;
                }
            set
                {
                pythonScripter = value;
                scriptEditControlPublic.PythonScripter = pythonScripter;
                scriptEditControlHidden.PythonScripter = pythonScripter;


                // The setter needs a non-null scripter. The globals are shared by everything run
                // on this engine runtime, so Message and Watch are set only when missing, and a
                // value already bound under either name is kept.
                ScriptScope scope = pythonScripter.PythonEngine.Runtime.Globals;

                object pythonObject;
                if (scope.TryGetVariable("Message", out pythonObject) == false)
                     {
                    scope.SetVariable("Message", MessageText);
                    }

                if (scope.TryGetVariable("Watch", out pythonObject) == false)
                     {
                    scope.SetVariable("Watch", watchVariables);
                    }
                }
            }

        //---------------------------------------------------------------------------
        public WatchVariables WatchVariables
        {
            get { return watchVariables; }
        }

        //---------------------------------------------------------------------------
        public string Text
        {
            get
                {
                // The getter reads the scripter's text, while the setter writes only the public
                // editor.
                return this.PythonScripter.Text;
                }
            set
                {
                scriptEditControlPublic.Text = value;
                }
        }

       
        //---------------------------------------------------------------------------
        public ScriptEditControl ScriptEditControlPublic
        {
            get
                {
                return scriptEditControlPublic;
                }
        }

        //---------------------------------------------------------------------------
        public ScriptEditControl ScriptEditControlHidden
        {
            get
            {
                return scriptEditControlHidden;
            }
        }

        //---------------------------------------------------------------------------
        void InitParts()
        {
            // Both texts are loaded without raising text-changed events. The hidden text must be
            // loaded before the Execute call, because Execute reads it back from the hidden
            // editor.
            PublicTabItem.Header = PythonScripter.PythonScript.GetDisplayName();
            scriptEditControlPublic.TextNoTextChangedEvent = PythonScripter.TextPublic;
            scriptEditControlHidden.TextNoTextChangedEvent = PythonScripter.TextHidden;

            // run the ironpython ini script
            PythonScripter.Execute(scriptEditControlHidden.Text);
        }

        //---------------------------------------------------------------------------
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This needs PythonScripter to be set before the control loads, since InitParts reads
            // its script and texts.
            InitParts();
            scriptEditControlPublic.WatchAdded += new EventHandler<AddWatchEventArgs>(scriptEditControlPublic_WatchAdded);
            scriptEditControlPublic.ScriptExecuted += new EventHandler<EventArgs>(scriptEditControlPublic_ScriptExecuted);
            this.WatchVariables.WatchVariableChanged +=new PropertyChangedEventHandler(WatchVariables_PropertyChanged);
        }

        //---------------------------------------------------------------------------
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            scriptEditControlPublic.WatchAdded -= new EventHandler<AddWatchEventArgs>(scriptEditControlPublic_WatchAdded);
            scriptEditControlPublic.ScriptExecuted -= new EventHandler<EventArgs>(scriptEditControlPublic_ScriptExecuted);
            this.WatchVariables.WatchVariableChanged -= new PropertyChangedEventHandler(WatchVariables_PropertyChanged);
            // The edited texts are copied back so the scripter holds the latest public and hidden
            // parts after the control goes away.
            PythonScripter.TextPublic = scriptEditControlPublic.Text;
            PythonScripter.TextHidden = scriptEditControlHidden.Text;

        }

        //---------------------------------------------------------------------------
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the tab being left matters here. The hidden text runs again when the user
            // leaves a tab whose header is exactly the string "Hidden", so any edits there take
            // effect before the public part is used.
            if (e.RemovedItems.Count < 1)
                return;

            TabItem removedTabItem = e.RemovedItems[0] as TabItem;
            if (removedTabItem == null)
                return;

            string headerString = removedTabItem.Header as string;
            if (headerString != "Hidden")
                return;

           ScriptEditControl sem = removedTabItem.Content as ScriptEditControl;
           if (sem == null)
               return;

           PythonScripter.Execute(sem.Text);
        }


        #region exported functions

        //---------------------------------------------------------------------------
        public void Start()
        {
            scriptEditControlPublic.Start();
        }

        //---------------------------------------------------------------------------
        public void Reset()
        {
            // The scripter is reset first, so that the hidden editor's Start works on the reset
            // scripter.
            PythonScripter.Reset();
            scriptEditControlHidden.Start();
        }

        //---------------------------------------------------------------------------
        public bool ShowWatch
            {
            get
                {
                return showWatch;
                }
            set
                {
                showWatch = value;
                // The flag is pushed to both editors so they always agree on whether the watch
                // view is shown.
                scriptEditControlPublic.Watch = showWatch;
                scriptEditControlHidden.Watch = showWatch;
                }
            }

        //---------------------------------------------------------------------------
        public void Step()
        {
            scriptEditControlPublic.Step(true);
        }

        //---------------------------------------------------------------------------
        public void Generate()
        {
            ScriptScope scope = PythonScripter.PythonEngine.Runtime.Globals;

            object pythonObject;
            scope.TryGetVariable("RegionClass", out pythonObject);
            scope.TryGetVariable("ImageAnalysisSetting", out pythonObject);
            Type type = pythonObject.GetType();
            PythonType pytype = pythonObject as PythonType;
            pytype.__repr__(null);
            PythonList mro = pytype.mro(); 
            Object o0 = mro[0];
            Object o1 = mro[1];
            scope.TryGetVariable("Docs", out pythonObject);
            type = pythonObject.GetType();

            // The public editor's syntax tree is turned into C# text, which is both shown as the
            // button tooltip and copied to the clipboard.
            PythonAst ast = ScriptEditControlPublic.UpdateAst();
            string code = Python2CSharpCompiler.Compile(ast);
            generate.ToolTip = code;

            Clipboard.SetText(code);
        }

        //---------------------------------------------------------------------------
        public void GenerateType()
        {
            // The type listing comes from the public editor's current syntax tree and replaces the
            // clipboard contents.
            PythonAst ast = ScriptEditControlPublic.UpdateAst();
            PythonTypeAnalyzer typeAnalyzer = new PythonTypeAnalyzer(ast);
            typeAnalyzer.Analyze();
            String text = typeAnalyzer.ProgramText;
            Clipboard.SetText(text);
        }

        //---------------------------------------------------------------------------
        public void Comment()
            {
            scriptEditControlPublic.Comment();
            }

        //---------------------------------------------------------------------------
        public void Decomment()
            {
            scriptEditControlPublic.Decomment();
            }

        //---------------------------------------------------------------------------
        void UpdateWatchVariables()
        {
            // Every watch is read again from the scripter. This runs after each script run and
            // after any watch rename.
            foreach (WatchVariable watchVariable in watchVariables)
                {
                UpdateWatchVariable(watchVariable);
                }
        }

        //---------------------------------------------------------------------------
        void UpdateWatchVariable(WatchVariable w1)
            {
            string type;
            // The returned value and type replace the old ones. Each assignment raises a Type or
            // Value change that the collection forwards as WatchVariableChanged.
            string value = PythonScripter.GetWatchValue(w1.Name, out type, false);
            w1.Type = type;
            w1.Value = value;
            }


        //---------------------------------------------------------------------------
        private void scriptEditControlPublic_WatchAdded(object sender, AddWatchEventArgs e)
        {
            // A new watch is read at once, so it shows a value before the next script run.
            WatchVariable res1 = new WatchVariable(e.Expression);
            watchVariables.Add(res1);
           UpdateWatchVariable(res1);
        }

        //---------------------------------------------------------------------------
        private void scriptEditControlPublic_ScriptExecuted(object sender, EventArgs e)
        {
            UpdateWatchVariables();
        }
        //---------------------------------------------------------------------------
        private void WatchVariables_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name changes trigger a refresh. UpdateWatchVariables sets Type and Value, which
            // also raise WatchVariableChanged, so reacting to those would start the refresh again
            // from inside itself.
            if (e.PropertyName == "Name")
                {
                UpdateWatchVariables();
                }
        }
        //---------------------------------------------------------------------------
        public PythonScriptCollection PythonScriptCollection
            {
            get
                {
                // The collection is created on first read and then the same instance is returned.
                if (pythonScriptCollection == null)
                    {
                    pythonScriptCollection = new PythonScriptCollection();
                    }
                return pythonScriptCollection;
                }
            }

        //---------------------------------------------------------------------------
        public PythonScript PythonScript
            {
            get
                {
                // The getter returns null when no scripter is assigned, but the setter needs one.
                // Setting a script reloads both editors, runs the hidden part and then notifies
                // bindings.
                if (PythonScripter == null)
                    {
                    return null;
                    }
                return PythonScripter.PythonScript;
                }
            set
                {
                this.PythonScripter.PythonScript = value;
                this.InitParts();
                OnPropertyChanged("PythonScript");
                }
            }

        #endregion exported functions

        //---------------------------------------------------------------------------
        #endregion public
        private void dataCategoryControl_New(object sender, RoutedEventArgs e)
        {
            // Replaces the whole script text with a starter template that creates an
            // ImageAnalysisSetting, assigns it to the measure feedback and adds two classes, with
            // marker comments around the class and test sections.
            string text = @"

measfb=App.Current.FeatureManager.MeasureFeedback


## begin region class code

rch=ImageAnalysisSetting()
measfb.ImageAnalysisSetting=rch
rch.Add(""Zelle"",1,Colors.Maroon)
rch.Add(""Zelle"",""Membran"",2,Colors.Red)

## end region class code

## begin insert test code
## end insert test code

";
            PythonScripter.Text = text;
            // Reloads both editors from the scripter and runs the hidden part. Marking the event
            // handled stops it from routing further.
            this.InitParts();
            e.Handled = true;
        }
        }


    #region Helper Classes

    /// <summary>
    /// Holds one watched expression with its last read type and value, and raises PropertyChanged
    /// for each of them so bound views and the owning WatchVariables see every change.
    /// </summary>
    public class WatchVariable : INotifyPropertyChanged
    {
        private string name;
        private string type;
        private string value;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public WatchVariable(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }


        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                OnPropertyChanged("Value");
            }
        }
    }

    /// <summary>
    /// Forwards the PropertyChanged events of its items as a single WatchVariableChanged event that
    /// carries the property name. Items are subscribed when inserted or placed and unsubscribed
    /// when removed, replaced or cleared, so an item that has left the list no longer raises the
    /// event.
    /// </summary>
    public class WatchVariables : System.Collections.ObjectModel.ObservableCollection<WatchVariable>
    {
        public event PropertyChangedEventHandler WatchVariableChanged;

        protected void OnWatchVariableChanged(string name)
        {
            PropertyChangedEventHandler handler = WatchVariableChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        protected override void InsertItem(int index, WatchVariable item)
        {
            base.InsertItem(index, item);
            INotifyPropertyChanged pc = item;
            if (pc != null)
            {
                pc.PropertyChanged += pc_PropertyChanged;
            }
        }

        void pc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnWatchVariableChanged(e.PropertyName);
        }

        protected override void RemoveItem(int index)
        {
            WatchVariable item = this[index];
            INotifyPropertyChanged pc = item;
            if (pc != null)
            {
                pc.PropertyChanged -= pc_PropertyChanged;
            }
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Handlers are detached before base.ClearItems, because after the clear the items can
            // no longer be reached through the collection.
            foreach (INotifyPropertyChanged item in this)
            {
                INotifyPropertyChanged pc = item;
                if (pc != null)
                {
                    pc.PropertyChanged -= pc_PropertyChanged;
                }
            }
            base.ClearItems();
        }

        protected override void SetItem(int index, WatchVariable item)
        {
            // The outgoing item is detached and the incoming one attached before the slot is
            // replaced, so exactly one handler stays per item held.
            WatchVariable othemItem = this[index];
            INotifyPropertyChanged pcOther = othemItem;
            if (pcOther != null)
            {
                pcOther.PropertyChanged -= pc_PropertyChanged;
            }

            INotifyPropertyChanged pc = item;
            if (pc != null)
            {
                pc.PropertyChanged += pc_PropertyChanged;
            }
            base.SetItem(index, item);
        }
    }




    [ValueConversion(typeof(string), typeof(Visibility))]
    public class StringMatchToVisibilityConverter : IValueConverter
    {
        private StringMatchToVisibilityConverter() { }

        #region IValueConverter Members

        /// <summary>
        /// Compares with string equality. For example, a value of "Hidden" with parameter "Hidden"
        /// gives Visible and "Public" gives Hidden. A value that is not a string becomes null and
        /// matches only a null parameter. Hidden keeps the element's layout space, unlike
        /// Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string v = value as string;
            string s = parameter as string;
            if (v == s)
                {
                return Visibility.Visible;
                }
            return Visibility.Hidden;
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// The constructor is private, so this shared instance is the only one and can be used from
        /// markup as a static resource.
        /// </summary>
        public static readonly StringMatchToVisibilityConverter Instance = new StringMatchToVisibilityConverter();
    }

    #endregion
}
