/*
 * The IronPython host that runs macros. One engine and one scope per runtime: the scope is first set up
 * by the start-up text (GetInitText, which derived runtimes replace with their own), so that scripts
 * find the scripting API as Zen without importing it, and then keeps the names each script defines.
 * Execute gives back null when the script ran to its end, otherwise the error with the script line.
 */
using System;
using System.Collections.Generic;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Runtime;
using Zenlelio.Micro.ScriptEditor.Debugging;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Runs Python scripts against the program's classes.
    /// </summary>
    public class PythonRuntime : IRuntime
    {
        private readonly ScriptEngine engine;
        private ScriptScope scope;

        public PythonRuntime()
        {
            this.engine = Python.CreateEngine();
            // Scripts import the program's namespaces from the library that holds the scripting API.
            this.engine.Runtime.LoadAssembly(typeof(PythonRuntime).Assembly);
        }

        /// <summary>
        /// The engine that runs the scripts.
        /// </summary>
        public ScriptEngine Engine
        {
            get { return this.engine; }
        }

        /// <summary>
        /// The names the scripts of this runtime see; set up by the start-up text on first use.
        /// </summary>
        public ScriptScope Scope
        {
            get
            {
                if (this.scope == null)
                {
                    this.scope = this.engine.CreateScope();
                    this.engine.Execute(this.GetInitText(), this.scope);
                }

                return this.scope;
            }
        }

        /// <summary>
        /// Runs a script. Returns null when it ran to its end, otherwise its error.
        /// </summary>
        public ErrorMessage Execute(string code)
        {
            try
            {
                ScriptScope target = this.Scope;
                this.engine.CreateScriptSourceFromString(code ?? string.Empty, SourceCodeKind.File).Execute(target);
                return null;
            }
            catch (SyntaxErrorException exception)
            {
                return new ErrorMessage(exception.Message, exception.Line);
            }
            catch (Exception exception)
            {
                return new ErrorMessage(exception.Message, GetLine(exception));
            }
        }

        /// <summary>
        /// The start-up text run once before the first script: the scripting API as Zen.
        /// </summary>
        protected virtual string GetInitText()
        {
            return @"
import clr
from Zenlelio.Micro.Scripting import *
from Zenlelio.Micro.Scripting.Core import *
from Zenlelio.Micro.Scripting.Enumerations import *
Zen = ZenWrapperLM.Instance
";
        }

        private int GetLine(Exception exception)
        {
            // The innermost frame of the script itself is the line the error happened at.
            IList<DynamicStackFrame> frames = this.engine.GetService<ExceptionOperations>().GetStackFrames(exception);
            return frames == null || frames.Count == 0 ? 0 : frames[frames.Count - 1].GetFileLineNumber();
        }
    }
}
