/*
 * Runs analysis for a named script. A name ending in .py loads that file from the PythonScript
 * subfolder of the scripts folder into the shared PythonScripter and calls the script's Initialize
 * or Execute function. A name ending in .Analyzer goes to the analyzer field instead. Every
 * ScriptName assignment bumps a modification counter, and Initialize compares it with the count it
 * last loaded to decide whether to reopen the file, while Execute always reopens it.
 * PropertyChanged subscriptions use a lock-free compare-and-swap loop. Initialize catches and drops
 * script exceptions, while Execute passes them on to the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

using Zenlelio.Micro.Data;
using Zenlelio.Micro.Processing;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Interfaces;

namespace Zenlelio.Micro.Analyzing.Extra
{
    /// <summary>
    /// Führt ein Python-Script oder einen Analyzer aus. 
    /// </summary>
    public class AnalyzingExecuter : INotifyPropertyChanged
    {
        private string scriptName = String.Empty;
        private int lastExecuteModCount = -1;

        private IAnalyzer analyzer;

        /// <summary>
        /// Incremented on every ScriptName assignment, even when the name is unchanged; Initialize
        /// compares it with lastExecuteModCount.
        /// </summary>
        protected int executeModCount;

        /// <summary>
        /// PropertyChanged handling.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// Subscriptions use a compare-and-swap retry loop: the combined delegate is stored only if
        /// the field still holds the value it was built from. If another thread changed the field
        /// in the meantime, CompareExchange returns that newer value and the loop rebuilds from it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler ddHandler, assumed;
                ddHandler = propertyChanged;

                do
                {
                    assumed = ddHandler;
                    PropertyChangedEventHandler replace = (PropertyChangedEventHandler)Delegate.Combine(assumed, value);
                    ddHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, replace, assumed);
                } while (ddHandler != assumed);
            }
            remove
            {
                PropertyChangedEventHandler ddHandler, assumed;
                ddHandler = propertyChanged;
                do
                {
                    assumed = ddHandler;
                    // Removal uses the same retry loop, so concurrent add and remove calls never
                    // overwrite each other's result.
                    PropertyChangedEventHandler remove = (PropertyChangedEventHandler)Delegate.Remove(assumed, value);
                    ddHandler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, remove, assumed);
                } while (ddHandler != assumed);
            }
        }

        protected void OnPropertyChanged(string info)
        {
            if (propertyChanged != null) propertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public string ScriptName
        {
            get { return (scriptName); }
            set
            {
                executeModCount++;
                scriptName = value;
                OnPropertyChanged("PythonScriptName");
            }
        }

        /// <summary>
        /// Initialize python script
        /// </summary>
        public void Initialize()
        {
            // The extension check is case-sensitive: a name ending in ".PY" matches neither
            // branch, and the call does nothing.
            string extension = Path.GetExtension(this.ScriptName);
            if (extension == ".py")
            {
                PythonScripter scripter = FeatureManager.Instance.Scripter as PythonScripter;
                if (scripter == null)
                {
                    return;
                }

                // Example: right after construction the counts are -1 and 0, so the file loads. A
                // second Initialize finds them equal and reuses the loaded script until ScriptName
                // is set again.
                if (this.lastExecuteModCount != this.executeModCount)
                {
                    this.lastExecuteModCount = this.executeModCount;

                    // python path
                    var folderPath = Micro.ApplicationEnvironment.Instance.GetFolderPath(Micro.SpecialFolder.PythonScripting);
                    var scriptPath = Path.Combine(folderPath, "PythonScript", this.ScriptName);
                    PythonScript pythonScript = new PythonScript();
                    pythonScript.Open(scriptPath);
                    scripter.PythonScript = pythonScript;
                }

                try
                {
                    // TextHidden runs before the script's Initialize function; exceptions from
                    // either are caught and dropped.
                    scripter.Execute(scripter.TextHidden);
                    scripter.Execute("Initialize()");
                }
                catch (Exception)
                {
                }
            }
            else if (extension == ".Analyzer")
            {
            }
        }


        /// <summary>
        /// Führt je nach Dateiendung des Scriptnamens das Python-Script
        /// oder den lokalen Analyzer aus.
        /// </summary>
        /// <param name="ap"></param>
        public void Execute(Analyzer2dParameter ap)
        {
            string extension = Path.GetExtension(this.ScriptName);
            if (extension == ".py")
            {
                PythonScripter scripter = FeatureManager.Instance.Scripter as PythonScripter;
                if (scripter == null)
                {
                    return;
                }

                // Execute reopens the file on every call and records the count, so a following
                // Initialize skips the reload.
                this.lastExecuteModCount = this.executeModCount;

                // python path
                var folderPath = Micro.ApplicationEnvironment.Instance.GetFolderPath(Micro.SpecialFolder.PythonScripting);
                var scriptPath = Path.Combine(folderPath, "PythonScript", this.ScriptName);
                PythonScript pythonScript = new PythonScript();
                pythonScript.Open(scriptPath);
                scripter.PythonScript = pythonScript;

                Microsoft.Scripting.Hosting.ScriptScope scriptScope = scripter.PythonEngine.Runtime.Globals;

                // Placing ap in the runtime globals lets the call text "Execute(ap)" resolve the
                // parameter.
                scriptScope.SetVariable("ap", ap);

                scripter.Execute("Execute(ap)");
            }
            else if (extension == ".Analyzer")
            {
                // With a null analyzer the call returns without doing anything.
                if (this.analyzer == null)
                {
                    return;
                }

                analyzer.Execute(ap);
            }
        }
    }
}
