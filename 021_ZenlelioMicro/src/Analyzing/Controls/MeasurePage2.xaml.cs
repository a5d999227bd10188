/*
 * Test page bound to itself that lets a host assign a script engine. CallPythonFromPage then runs
 * a Python call of that name in the engine runtime's global scope. Its properties are plain
 * auto-properties with no change notification.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using Microsoft.Scripting.Hosting;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class MeasurePage2 : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public MeasurePage2()
        {
            // Set before InitializeComponent so XAML bindings resolve against this page's
            // properties.
            base.DataContext = this;
            Text = "MeasurePage2";

            this.InitializeComponent();
        }

        public ImageDocument Image
        {
            get;
            set;
        }
        public string Text
        {
            get;
            set;
        }
        public ScriptEngine ScriptEngine
        {
            get;
            set;
        }

        public void CallPythonFromPage()
        {
            if (ScriptEngine == null)
                return;

            // Does nothing without an engine; otherwise a Python function named CallPythonFromPage
            // must already exist in the runtime globals.
            Execute("CallPythonFromPage()");
        }

        void Execute(string stmt)
        {
            ScriptSource source = ScriptEngine.CreateScriptSourceFromString(stmt);
            // Runs in the runtime's shared global scope, so state that scripts leave there is kept
            // between calls.
            source.Execute(ScriptEngine.Runtime.Globals);
        } 
    }
}
