/*
 * Edits a processing script kept as two texts: a public one of command calls and a hidden one of
 * wrapper functions. It also shows a C# translation of the public text. AddCommand copies both
 * editor texts into the shared PythonScripter. If no "Com" wrapper definition exists yet, it
 * appends one to the hidden text and executes it in the engine. It then appends a call to the
 * public text and writes both texts back. MakeComAst parses the hidden text into DefCommanderItems
 * and the public text into CommanderItems, so calls are listed only for commands that have a
 * definition. The PythonScripter is created on first use and shared with the tab control and, once
 * loaded, the FeatureManager.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using IronPython.Compiler.Ast;
using Microsoft.Scripting;
using Microsoft.Scripting.Runtime;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
using Zenlelio.Micro.Analyzing.Script;
using Microsoft.Scripting.Hosting.Providers;
using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class PythonScriptControl : ExtendedUserControl
    {
        /// <summary>
        /// Finds the identifier under a character offset: Find walks the whole tree and returns the
        /// name whose span holds the offset, or null. In "a = foo(b)" offset 5 lies in foo's span
        /// from 4 to 7, so "foo" is returned.
        /// </summary>
        private class SearchNamerC : PythonWalker
        {
            private bool found = false;
            private string name;
            private int index;
            private PythonAst ast;

            public SearchNamerC(PythonAst ast)
            {
                this.ast = ast;
            }

            public string Find(int index)
            {
                // Resetting found lets names visited before a match clear a result left over from
                // the previous call.
                found = false;
                this.index = index;
                ast.Walk(this);
                return name;
            }

            /// <summary>
            /// A name matches when Start.Index &lt;= index &lt; End.Index, so the end offset itself
            /// belongs to the following text; returning false stops the walker from descending into
            /// this node.
            /// </summary>
            public override bool Walk(NameExpression node)
            {
                string name1 = node.Name;

                Microsoft.Scripting.SourceLocation startLoc = node.Start;
                if (startLoc.Index <= index)
                {
                    if (index < node.End.Index)
                    {
                        this.name = name1;
                        found = true;
                        return false;
                    }
                }

                // Once a match is found, names visited later leave it in place; before that, each
                // non-matching name sets the result back to null.
                if (!found)
                {
                    name = null;
                }

                return true;
            }
        }

        /// <summary>
        /// Filled lazily by the PythonScripter property; code that reads this field directly must
        /// run after that property has been used.
        /// </summary>
        private PythonScripter pythonScripter = null;

        private string programText = "hello";

        /// <summary>
        /// Calls found in the public script, one fresh item per call, rebuilt by MakeComAst and
        /// MakeProgramSequence.
        /// </summary>
        private CommanderItemCollection commanderItemCollection = new CommanderItemCollection();

        /// <summary>
        /// Command definitions found in the hidden script, one per name; AddCommand1 consults it so
        /// a definition is not written twice.
        /// </summary>
        private CommanderItemCollection defcommanderItemCollection = new CommanderItemCollection();

        /// <summary>
        /// Static, so one command object is shared by every instance of this control.
        /// </summary>
        public static RoutedCommand CustomRoutedCommand = new RoutedCommand();

        public PythonScriptControl()
        {
            // Set before InitializeComponent so bindings created while the XAML loads already
            // resolve against this control.
            this.DataContext = this;
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Pythoninterpreter.
        /// </summary>
        public PythonScripter PythonScripter
        {
            get
            {
                // Creates the interpreter on first read, so the getter returns null only if the
                // setter was given null.
                if (pythonScripter == null)
                {
                    pythonScripter = new PythonScripter();
                }
                return pythonScripter;

            }
            set
            {
                this.pythonScripter = value;
                // Forwards the same instance to the tab control so the editors and this control
                // work on one interpreter.
                this.scriptEditTabControl.PythonScripter = this.pythonScripter;
            }
        }

        public string ProgramText
        {
            get
            {
                return this.programText;
            }
        }

        internal CommanderItemCollection DefCommanderItems
        {
            get
            {
                return this.defcommanderItemCollection;
            }
        }

        internal CommanderItemCollection CommanderItems
        {
            get
            {
                return this.commanderItemCollection;
            }
        }


        /// <summary>
        /// Runs the public script, then lists its top-level statements.
        /// </summary>
        public void Ast()
        {
            PythonTest();
            MakeProgramSequence();
        }

        public void AstC()
        {
            MakeProgramSequenceC();
        }

        public void ComAst()
        {
            MakeComAst();
        }

        public void AddGauss()
        {
            String funcName = "Gauss";
            AddCommand(funcName);
        }

        public void AddLaplace()
        {
            String funcName = "Laplace";
            AddCommand(funcName);
        }

        public void AddCommand(String funcName)
        {
            // Rebuilds DefCommanderItems from the current hidden text first, because AddCommand1
            // decides from it whether a definition still has to be written.
            MakeComAst();
            // AddCommand1 reads and writes the scripter's texts, not the editors'. The editor
            // contents are therefore copied in before the call and copied back out after it.
            this.PythonScripter.TextPublic = this.scriptEditTabControl.ScriptEditControlPublic.Text;
            this.PythonScripter.TextHidden = this.scriptEditTabControl.ScriptEditControlHidden.Text;
            AddCommand1(funcName);
            this.scriptEditTabControl.ScriptEditControlPublic.Text = PythonScripter.TextPublic;
            // Marks each editor as modified after its text has been replaced programmatically.
            this.scriptEditTabControl.ScriptEditControlPublic.SetTextModified();
            this.scriptEditTabControl.ScriptEditControlHidden.Text = PythonScripter.TextHidden;
            this.scriptEditTabControl.ScriptEditControlHidden.SetTextModified();
            // Parses again so both command lists include the definition and call just added. For
            // example, AddGauss on two empty scripts leaves a ComGauss definition in the hidden
            // text and one ComGauss call in the public text.
            MakeComAst();
        }

        /// <summary>
        /// Lists the public script's top-level statements, one CommanderItem per statement, named
        /// after the statement's node type; the list stays empty if the parsed body is not a suite.
        /// </summary>
        public void MakeProgramSequence()
        {
            PythonAst ast = this.scriptEditTabControl.ScriptEditControlPublic.UpdateAst();
            this.CommanderItems.Clear();
            IronPython.Compiler.Ast.SuiteStatement comm1 = ast.Body as IronPython.Compiler.Ast.SuiteStatement;
            if (comm1 != null)
            {
                foreach (Statement sta in comm1.Statements)
                {
                    String lx = sta.NodeName;
                    if (sta != null)
                    {
                        this.CommanderItems.Add(new CommanderItem(lx));
                        String a1 = sta.Documentation;
                        Microsoft.Scripting.SourceLocation start = sta.Start;
                        Microsoft.Scripting.SourceSpan span = sta.Span;
                        Microsoft.Scripting.SourceLocation end = sta.End;
                        if (sta is IronPython.Compiler.Ast.SuiteStatement)
                        {
                            IronPython.Compiler.Ast.SuiteStatement ss = sta as IronPython.Compiler.Ast.SuiteStatement;
                            Statement xx = ss.Statements[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the public editor text and puts the C# text produced by Python2CSharpCompiler
        /// into programBox.
        /// </summary>
        public void MakeProgramSequenceC()
        {
            IronPython.Compiler.Ast.PythonAst li = this.scriptEditTabControl.ScriptEditControlPublic.UpdateAst();

            programBox.Text = Zenlelio.Micro.Analyzing.Script.Python2CSharpCompiler.Compile(li);
        }

        /// <summary>
        /// Executes the public editor text three times and discards the results. It runs once
        /// compiled from a source unit into a fresh Scope, then through ScriptSource.Execute
        /// against the runtime's global scope, then again as compiled code against that scope. Any
        /// side effects of the script therefore happen three times. Nothing runs when the scripter
        /// has no engine.
        /// </summary>
        public void PythonTest()
        {
            string str = this.scriptEditTabControl.ScriptEditControlPublic.Text;
            ScriptEngine pyeng = this.PythonScripter.PythonEngine;
            if (pyeng == null)
            {
                return;
            }
            PythonContext pcc = HostingHelpers.GetLanguageContext(pyeng) as PythonContext;
            SourceUnit rs = pcc.CreateSnippet(str, SourceCodeKind.Statements);
            CompilerContext lc = new CompilerContext(rs, pcc.GetCompilerOptions(), ErrorSink.Null);
            ScriptCode ssc = rs.Compile();
            Scope scp = new Scope();
            object xx = ssc.Run(scp);

            ScriptSource ss = pyeng.CreateScriptSourceFromString(str, SourceCodeKind.Statements);
            object objn = ss.Execute(pyeng.Runtime.Globals);
            CompiledCode ccC = ss.Compile();
            object objx = ccC.Execute(pyeng.Runtime.Globals);

        }

        /// <summary>
        /// Rebuilds both command lists from the parsed scripts in two passes. The hidden text comes
        /// first, because the public pass keeps only calls whose definitions the first pass
        /// registered.
        /// </summary>
        public void MakeComAst()
        {
            PythonAst ast = this.scriptEditTabControl.ScriptEditControlHidden.UpdateAst();
            // Both lists are emptied before either pass. If the hidden body is not a suite, the
            // method returns here, leaving both lists empty and skipping the public pass.
            CommanderItems.Clear();
            DefCommanderItems.Clear();
            IronPython.Compiler.Ast.SuiteStatement comm1 = ast.Body as IronPython.Compiler.Ast.SuiteStatement;
            if (comm1 == null)
            {
                return;
            }
            foreach (Statement sta in comm1.Statements)
            {
                if (sta != null)
                {
                    String lx = sta.NodeName;
                    String a1 = sta.Documentation;
                    Microsoft.Scripting.SourceLocation start = sta.Start;
                    Microsoft.Scripting.SourceSpan span = sta.Span;
                    Microsoft.Scripting.SourceLocation end = sta.End;
                    if (sta is IronPython.Compiler.Ast.SuiteStatement)
                    {
                        IronPython.Compiler.Ast.SuiteStatement ss = sta as IronPython.Compiler.Ast.SuiteStatement;
                        Statement xx = ss.Statements[0];
                    }
                    if (sta is IronPython.Compiler.Ast.FunctionDefinition)
                    {
                        IronPython.Compiler.Ast.FunctionDefinition defm = sta as IronPython.Compiler.Ast.FunctionDefinition;
                        String name = defm.Name;
                        // Only top-level functions whose names start with "Com" count as command
                        // definitions.
                        if (name.StartsWith("Com"))
                        {
                            bool found = false;
                            Statement xst = defm.Body;
                            String nodeName = xst.NodeName;
                            IronPython.Compiler.Ast.SuiteStatement xx = xst as IronPython.Compiler.Ast.SuiteStatement;

                            // Each assignment whose right side calls a plain name registers "Com"
                            // plus that name, so "proc = Gauss()" registers "ComGauss". Calls on a
                            // member, such as "a.b()", are passed over.
                            foreach (Statement sta1 in (xx != null ? xx.Statements : new Statement[] { xst }))
                            {
                                String yk = sta1.NodeName;

                                if (yk != null)
                                {
                                    if (sta1 is IronPython.Compiler.Ast.AssignmentStatement)
                                    {
                                        IronPython.Compiler.Ast.AssignmentStatement astassign = sta1 as IronPython.Compiler.Ast.AssignmentStatement;
                                        if (astassign.Right is IronPython.Compiler.Ast.CallExpression)
                                        {
                                            IronPython.Compiler.Ast.CallExpression xcall = astassign.Right as IronPython.Compiler.Ast.CallExpression;
                                            if (xcall.Target is IronPython.Compiler.Ast.NameExpression)
                                            {
                                                IronPython.Compiler.Ast.NameExpression nmx = xcall.Target as IronPython.Compiler.Ast.NameExpression;
                                                string skk = nmx.Name;
                                                int ss1 = skk.Length;
                                                skk = "Com" + skk;

                                                AddDefCommand(skk);
                                                found = true;

                                            }
                                            else if (xcall.Target is IronPython.Compiler.Ast.MemberExpression)
                                            {
                                                IronPython.Compiler.Ast.MemberExpression yy = xcall.Target as IronPython.Compiler.Ast.MemberExpression;
                                                string sj = yy.Name;
                                                int ss2 = sj.Length;
                                            }
                                        }

                                    }
                                }
                            }

                            // Without such an assignment, the function's own name is registered;
                            // for example "def ComFoo(): pass" registers "ComFoo".
                            if (!found)
                            {
                                AddDefCommand(name);
                            }
                        }
                    }

                }
            }
            {
                // Second pass, over the public text: each top-level call of a plain name beginning
                // with "Com" goes to AddCallCommand, which drops calls that have no registered
                // definition.
                PythonAst ast1 = this.scriptEditTabControl.ScriptEditControlPublic.UpdateAst();

                IronPython.Compiler.Ast.SuiteStatement comm11 = ast1.Body as IronPython.Compiler.Ast.SuiteStatement;
                if (comm11 == null)
                {
                    return;
                }
                foreach (Statement sta in comm11.Statements)
                {
                    String lx = sta.NodeName;
                    if (sta != null)
                    {
                        String a1 = sta.Documentation;
                        Microsoft.Scripting.SourceLocation start = sta.Start;
                        Microsoft.Scripting.SourceSpan span = sta.Span;
                        Microsoft.Scripting.SourceLocation end = sta.End;
                        if (sta is IronPython.Compiler.Ast.SuiteStatement)
                        {
                            IronPython.Compiler.Ast.SuiteStatement ss = sta as IronPython.Compiler.Ast.SuiteStatement;
                            Statement xx = ss.Statements[0];
                        }
                        if (sta is IronPython.Compiler.Ast.ExpressionStatement)
                        {
                            IronPython.Compiler.Ast.ExpressionStatement defm = sta as IronPython.Compiler.Ast.ExpressionStatement;
                            String name = defm.NodeName;

                            if (defm.Expression is IronPython.Compiler.Ast.CallExpression)
                            {
                                IronPython.Compiler.Ast.CallExpression xcall = defm.Expression as IronPython.Compiler.Ast.CallExpression;
                                if (xcall.Target is IronPython.Compiler.Ast.NameExpression)
                                {
                                    IronPython.Compiler.Ast.NameExpression nmx = xcall.Target as IronPython.Compiler.Ast.NameExpression;
                                    string skk = nmx.Name;
                                    int ss1 = skk.Length;
                                    if (skk.StartsWith("Com"))
                                    {
                                       
                                        AddCallCommand(skk);
                                                 
                                    }

                                }
                                else if (xcall.Target is IronPython.Compiler.Ast.MemberExpression)
                                {
                                    IronPython.Compiler.Ast.MemberExpression yy = xcall.Target as IronPython.Compiler.Ast.MemberExpression;
                                    string sj = yy.Name;
                                    int ss2 = sj.Length;
                                }
                            }
                        }
                    }
                }

            }            
        }

        private class SearchNamer : PythonWalker
        {
            private bool found = false;
            private string name;
            private int index;
            private PythonAst ast;

            public SearchNamer(PythonAst ast)
            {
                this.ast = ast;
            }

            public string Find(int index)
            {
                found = false;
                this.index = index;
                ast.Walk(this);
                return name;
            }

            public override bool Walk(NameExpression node)
            {
                string name1 = node.Name;

                Microsoft.Scripting.SourceLocation startLoc = node.Start;
                if (startLoc.Index <= index)
                {
                    if (index < node.End.Index)
                    {
                        this.name = name1;
                        found = true;
                        return false;
                    }
                }

                if (!found)
                {
                    name = null;
                }

                return true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty Measurement/FileName setting names a script file, which is loaded into
            // the scripter.
            string s = InitializationSettings.Instance.GetValue("Measurement", "FileName", string.Empty);
            if (s.Length > 0)
            {
                this.PythonScripter.Load(s);
            }

            // Going through the property here creates the scripter if needed, which is why the
            // field handed to the tab control next is not null.
            FeatureManager.Instance.Analyzer = this.PythonScripter;
            this.scriptEditTabControl.PythonScripter = this.pythonScripter;
        }

        /// <summary>
        /// Adds a definition only when ComFind returns nothing for the name, so a command that
        /// MakeComAst registers twice keeps one entry.
        /// </summary>
        private void AddDefCommand(String name)
        {
            CommanderItem comm11 = DefCommanderItems.ComFind(name);

            if (comm11 == null)
            {
                DefCommanderItems.Add(new CommanderItem(name));
            }

        }

        /// <summary>
        /// Each call gets its own copy of its definition, built by the copy constructor. No
        /// reflection lookup runs, and calls don't share ParameterItem objects.
        /// </summary>
        private void AddCallCommand(String name)
        {
            CommanderItem commDef = DefCommanderItems.ComFind(name);

            if (commDef == null)
            {
                return;
            }

            CommanderItem comm77 = new CommanderItem(commDef);

            CommanderItems.Add(comm77);
   
        }
       
        /// <summary>
        /// Writes a command into the scripter's texts. If no "Com" definition exists for name, it
        /// builds one, executes it in the engine so the function exists at run time, and appends it
        /// to the hidden text. It then appends one call line to the public text.
        /// </summary>
        private void AddCommand1(String name)
        {
            String nameB = this.PythonScripter.TextHidden;
            String nameP = this.PythonScripter.TextPublic;

            // Only as current as the last MakeComAst, which AddCommand runs just before this.
            CommanderItem defItem = DefCommanderItems.ComFind("Com" + name);
            
            if (defItem == null)
            {
                // The item's parameter list comes from reflection over the processing type of this
                // name; its order sets the order of p0, p1 and so on.
                CommanderItem commitem = new CommanderItem(name);

                StringBuilder sb = new StringBuilder();
                
                sb.Append(String.Format("\r\ndef Com{0}(", name));

                // For a type with members A and B, the text becomes "def ComX(p0, p1):", then
                // "proc = X()", "proc.A = p0", "proc.B = p1" and "proc.Execute()", with each body
                // line indented four spaces.
                if (commitem.Count > 0)
                {
                    sb.Append(String.Format("p{0}", 0));
                    for (int i = 1; i < commitem.Count;i++ )
                    {
                        sb.Append(String.Format(", p{0}", i));
                    }
                    sb.Append(String.Format("):\r\n"));
                }
                else
                {
                    sb.Append(String.Format("):\r\n"));
                }

                sb.Append(String.Format("    proc = {0}()\r\n", name));
                for (int i = 0; i < commitem.Count; i++)
                {
                    sb.Append(String.Format("    proc.{0} = p{1}\r\n", commitem[i].Name, i));

                }
                sb.Append(String.Format("    proc.Execute()\r\n"));

                String ss = sb.ToString();

                this.PythonScripter.Execute(ss);
                // The extra line break separates this definition from whatever is appended to the
                // hidden text later.
                ss = ss + "\r\n";
                nameB = nameB + ss;
            }

            StringBuilder sbP = new StringBuilder();

            // Gauss and Laplace are called with fixed argument lists. Any other command is called
            // with no arguments, which fits its generated definition only when that definition
            // takes no parameters.
            if (name == "Gauss")
            {
                sbP.Append(String.Format("Com{0}(12,12,0,ThirdProcessingDimension.None,im0,im3)\r\n", name));
            }
            else if (name == "Laplace")
            {
                sbP.Append(String.Format("Com{0}(NormalizeMode.Clip,ThirdProcessingDimension.None,im0,im3)\r\n", name));
            }
            else
            {
                sbP.Append(String.Format("Com{0}()\r\n", name));
            }
            
            nameP = nameP + sbP.ToString();
            
     
            // Both texts are stored back in the scripter; AddCommand then copies them into the
            // editors.
            this.PythonScripter.TextHidden = nameB;
            this.PythonScripter.TextPublic = nameP;
        }

       
    }

}
