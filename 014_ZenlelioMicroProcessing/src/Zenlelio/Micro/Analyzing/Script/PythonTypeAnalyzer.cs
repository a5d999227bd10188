/*
 * Translates a parsed IronPython script into C# source text by walking its syntax tree. Each
 * PostWalk override pops the text its children pushed onto one shared stack, joins it into C#, and
 * pushes a single entry for its own node, sometimes tagged with an inferred .NET type. Types come
 * from constants, from parameter and variable tables filled during the walk, and from reflection
 * over loaded assemblies, which resolves class names and writable properties. Analyze loads those
 * assemblies, walks the root suite and appends the collected text to ProgramText. The handlers
 * that build text expect each child to have left exactly one entry, and they pop those entries in
 * reverse walk order.
 */
using IronPython;
using IronPython.Compiler;
using IronPython.Compiler.Ast;

using System;
using System.Text;
using System.Reflection;

namespace Zenlelio.Micro.Analyzing.Script
{
    /// <summary>
    /// Every Walk override returns true, so the base walker descends into all children before the
    /// matching PostWalk runs; output is therefore assembled bottom-up.
    /// </summary>
    public class PythonTypeAnalyzer : PythonWalker
    {
        private PythonAst ast;
        /// <summary>
        /// Starts as null, and each Analyze call appends to it with +=. Concatenating onto null
        /// yields just the appended text, so the first call needs no initialisation.
        /// </summary>
        private string programText;
        public string ProgramText
        {
            get
            {
                return programText;
            }
        }

        /// <summary>
        /// One stack entry: the generated C# text, the inferred type (null when unknown) and the
        /// source node. AssignmentStatement reads the node to tell a plain-name target from other
        /// targets.
        /// </summary>
        private class CNode
        {
            internal CNode(Node node, string text)
            {
                Node = node;
                Text = text;
            }
            internal CNode(Node node, string text, Type type)
            {
                Node = node;
                Text = text;
                Type = type;
            }
            internal string Text { get; set; }
            internal Type Type { get; set; }
            internal Node Node { get; set; }
        }

        private class CNodeStack : System.Collections.Generic.Stack<CNode>
        {
            internal void Push(Node node, string text)
            {
                base.Push(new CNode(node, text));
            }

            internal void Push(Node node, string text, Type type)
            {
                base.Push(new CNode(node, text, type));
            }

            /// <summary>
            /// Pops cnt entries and inserts each at the front, so the list comes back in source
            /// order. If children A, B and C were pushed in that order, the pops yield C, B, A and
            /// the list is [A, B, C]. Stack&lt;T&gt;.Pop throws InvalidOperationException when
            /// fewer than cnt entries remain.
            /// </summary>
            internal System.Collections.Generic.List<string> GetPopList(int cnt)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                for (int i = 0; i < cnt; i++)
                {
                    CNode node = Pop();
                    list.Insert(0, node.Text);
                }
                return list;
            }

            private System.Collections.Generic.List<string> mainList = new System.Collections.Generic.List<string>();

            /// <summary>
            /// Pops cnt entries into the out list in source order, using the same front-insertion
            /// as GetPopList. The returned list is newly created and no entries are added to it.
            /// </summary>
            internal System.Collections.Generic.List<string> GetPopListMain(int cnt, out System.Collections.Generic.List<string> mainList)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                mainList = new System.Collections.Generic.List<string>();
                for (int i = 0; i < cnt; i++)
                {
                    CNode node = Pop();
                    mainList.Insert(0, node.Text);
                }
                return list;
            }
        }
        /// <summary>
        /// The shared stack through which every PostWalk hands its result to its parent; after a
        /// full walk only the root suite's entry remains.
        /// </summary>
        private CNodeStack context = new CNodeStack();
        /// <summary>
        /// Holds the root suite's statement text, written by PostWalk(SuiteStatement) and placed
        /// ahead of the popped result in Analyze.
        /// </summary>
        private string textMain = string.Empty;

        private void Push(Node node, string text)
        {
            context.Push(node, text);
        }
        private void Push(Node node, string text, Type type)
        {
            context.Push(node, text, type);
        }
        private CNode Pop()
        {
            return context.Pop();
        }
        private System.Collections.Generic.List<string> GetPopList(int cnt)
        {
            return context.GetPopList(cnt);
        }

        /// <summary>
        /// Compared by reference in PostWalk(SuiteStatement) to separate the script's top-level
        /// suite from nested function, class, if and while bodies.
        /// </summary>
        private SuiteStatement rootSuiteStatement;

        /// <summary>
        /// A declared parameter name; Type stays null until an assignment in the function body ties
        /// the parameter to a typed target.
        /// </summary>
        internal class ParameterNode
        {
            public ParameterNode(string name)
            {
                this.Name = name;
            }
            public string Name { get; set; }
            public Type Type { get; set; }
        }

        internal class ParameterNodes : System.Collections.Generic.List<ParameterNode>
        {
            /// <summary>
            /// Only the first parameter with a matching name is updated; an unknown name is
            /// ignored.
            /// </summary>
            public void SetType(string name, Type type)
            {
                foreach (ParameterNode node in this)
                {
                    if (node.Name == name)
                    {
                        node.Type = type;
                        break;
                    }
                }
            }
            /// <summary>
            /// Returns null both when the name is absent and when the parameter exists but has no
            /// type yet.
            /// </summary>
            public Type GetType(string name)
            {
                foreach (ParameterNode node in this)
                {
                    if (node.Name == name)
                        return node.Type;
                }
                return null;
            }

            /// <summary>
            /// Reports true only for a parameter whose type is already known, so an untyped
            /// parameter counts as absent.
            /// </summary>
            public bool Contains(string name)
            {
                if (GetType(name) == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Maps each variable name in the current function to its inferred type; a null value means
        /// the name is known but its type is not.
        /// </summary>
        internal class VariableNodes : System.Collections.Generic.Dictionary<string, Type>
        {
            /// <summary>
            /// The first recorded type wins; later calls with the same name change nothing.
            /// </summary>
            public void AddCheck(string name, Type type)
            {
                if (this.ContainsKey(name) == false)
                {
                    this.Add(name, type);
                }
            }
            /// <summary>
            /// Replaces the type only when a non-null type is already stored, so absent names and
            /// names mapped to null are left unchanged.
            /// </summary>
            public void SetType(string name, Type type)
            {
                Type t;
                this.TryGetValue(name, out t);
                if (t != null)
                    this[name] = type;
            }
        }

        internal class TypeItem
        {
        }

        internal class Assemblies : System.Collections.Generic.List<System.Reflection.Assembly>
        {
            /// <summary>
            /// Loads by assembly display name and adds the result; Assembly.Load throws
            /// FileNotFoundException when the assembly cannot be found. The inner Add call takes an
            /// Assembly, so it binds to the base List.Add.
            /// </summary>
            public void Add(string assemblyName)
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.Load(assemblyName);
                this.Add(asm);
            }
            /// <summary>
            /// Matches on Type.Name, the simple name without namespace, and returns the first hit
            /// in load order and then in each assembly's type order. A dotted full name never
            /// equals a Type.Name, so such a lookup returns null. Every call rescans all types, and
            /// Assembly.GetTypes can throw ReflectionTypeLoadException.
            /// </summary>
            public Type GetType(string name)
            {
                foreach (System.Reflection.Assembly assm in this)
                {
                    foreach (System.Type type in assm.GetTypes())
                    {
                        if (type.Name == name)
                            return type;
                    }
                }
                return null;
            }
            /// <summary>
            /// Resolves the type again by its full name in each loaded assembly, ignoring case. It
            /// returns the property's type only for a public writable property; read-only
            /// properties, fields and methods give null. A null input returns null, so a member
            /// chain on an untyped value stays untyped.
            /// </summary>
            public Type GetMemberType(Type type, string name)
            {
                if (type == null)
                    return null;
                string text = type.ToString();
                foreach (System.Reflection.Assembly assm in this)
                {
                    Type t = assm.GetType(text, false, true);
                    if (t != null)
                    {
                        PropertyInfo pi = t.GetProperty(name);
                        if (pi != null && pi.CanWrite == true)
                        {
                            return pi.PropertyType;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Parameters of the function currently being walked, in declaration order;
        /// FunctionDefinition's Walk clears the list and Parameter's Walk adds to it.
        /// </summary>
        private ParameterNodes paraNodes = new ParameterNodes();
        private Assemblies assemblies = new Assemblies();
        /// <summary>
        /// Variables of the current function; cleared together with paraNodes when a
        /// FunctionDefinition is entered.
        /// </summary>
        private VariableNodes vars = new VariableNodes();

        /// <summary>
        /// Only stores the tree; nothing is walked or loaded until Analyze runs.
        /// </summary>
        public PythonTypeAnalyzer(PythonAst ast)
        {
            this.ast = ast;
        }

        /// <summary>
        /// Gives C# keywords for the five listed types and "?" when the type is unknown. Any other
        /// type prints as Type.ToString, so string becomes "System.String" and List&lt;int&gt;
        /// becomes "System.Collections.Generic.List`1[System.Int32]".
        /// </summary>
        private static string GetTypeString(Type type)
        {
            if (type == null)
                return "?";

            if (type == typeof(int))
                return "int";
            if (type == typeof(double))
                return "double";
            if (type == typeof(bool))
                return "bool";
            if (type == typeof(float))
                return "float";
            if (type == typeof(object))
                return "object";
            return type.ToString();
        }

        /// <summary>
        /// Loads the named analysis assembly on every call and returns the first type whose simple
        /// name equals name, or null if there is none.
        /// </summary>
        Type GetType(string name)
        {

            StringBuilder sb = new StringBuilder();

            sb.Append("Zenlelio.Micro.Analyzing");
            AssemblyName item = new AssemblyName(sb.ToString());
            Assembly assem = Assembly.Load(item);

            string temp = "Zenlelio.Micro.Analyzing" + name;
            System.Collections.Generic.List<Type> typeslist = new System.Collections.Generic.List<Type>();
            typeslist.Add(assem.GetType(temp));

            foreach (Type t in assem.GetTypes())
            {
                if (t.Name == name)
                    return t;
                foreach(MemberInfo minfo in t.GetMembers())
                {
                    MemberTypes mtype = minfo.MemberType;
                }
            }

            return null;
        }

        /// <summary>
        /// Acts as lookup and registration in one call: a known name returns its stored type, and
        /// an unknown name is recorded with the given type while the call returns null.
        /// </summary>
        private Type GetVar(string text, Type type)
        {
            if (vars.ContainsKey(text) )
            {
                return vars[text];
            }
            else
            {
                vars[text] = type;
                return null;
            }
        }

        /// <summary>
        /// Loads the two assemblies, which throws if either is missing, then walks the root suite.
        /// Each call appends more text to ProgramText.
        /// </summary>
        public void Analyze()
        {
            assemblies.Add("Zenlelio.Micro.Analyzing");
            assemblies.Add("Zenlelio.Micro.Processing");
            Type t4 = assemblies.GetType("Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting");
            t4 = assemblies.GetType("ImageAnalysisSetting");
            t4 = assemblies.GetType("Lowpass");
            Type t5 = assemblies.GetMemberType(t4, "KernelSizeX");
            // The 'as' cast yields null when the body is not a SuiteStatement, and the Walk call
            // below then throws NullReferenceException.
            rootSuiteStatement = ast.Body as SuiteStatement;

            rootSuiteStatement.Walk(this);

            // After the walk, the root suite's PostWalk has left its entry on top of the stack.
            string result = Pop().Text;

            // The root statements collected into textMain come first, followed by the text of the
            // root suite's own entry.
            programText += textMain;

            programText += result;
        }

        public override bool Walk(AndExpression node)
        {
            return true;
        }

        /// <summary>
        /// The right operand was walked last, so it is popped first. Text is joined without spaces
        /// or parentheses, so "a and b" becomes "a&amp;&amp;b", and the result is typed bool.
        /// </summary>
        public override void PostWalk(AndExpression node)
        {
            string text1 = Pop().Text;
            string text0 = Pop().Text;

            //calc additional
            string text = text0;

            text += "&&";

            text += text1;

            Push(node, text, typeof(bool));
        }

        public override bool Walk(BinaryExpression node)
        {
            return true;
        }

        /// <summary>
        /// Pops the right operand first, then the left, and emits "left op right" without spaces.
        /// The result type follows the numeric promotion below.
        /// </summary>
        public override void PostWalk(BinaryExpression node)
        {
            CNode cnode1 = Pop();
            CNode cnode0 = Pop();
            Type type1 = cnode1.Type;
            Type type0 = cnode0.Type;
            Type type = null;
            // Type promotion applies only when both operands have a known type; otherwise the
            // result is untyped unless the operator case set a type.
            bool isVarNode = (type1 != null && type0 != null);

            string text1 = (cnode1).Text;
            string text0 = (cnode0).Text;

            string text = String.Empty;

            PythonOperator op = node.Operator;
            string opText = String.Empty;
            switch (op)
            {

                case PythonOperator.Add:
                    opText = "+"; break;
                case PythonOperator.BitwiseAnd:
                    opText = "&"; break;
                case PythonOperator.BitwiseOr:
                    opText = "|"; break;
                case PythonOperator.Subtract:
                    opText = "-"; break;
                case PythonOperator.Multiply:
                    opText = "*"; break;
                case PythonOperator.TrueDivide:
                    opText = "/"; break;
                case PythonOperator.Mod:
                    opText = "%"; break;
                case PythonOperator.Xor:
                    opText = "^";
                    // Xor presets int. When both operands are typed, the promotion below can
                    // replace this: double ^ double ends up double.
                    type = typeof(int);
                    break;
                case PythonOperator.LeftShift:
                    opText = "<<"; break;
                case PythonOperator.RightShift:
                    opText = ">>"; break;
                // Emits a call instead of an infix operator, so "a ** 2" becomes
                // "System.Math.Pow(a,2)". It returns early with no type, so any expression that
                // contains it is untyped.
                case PythonOperator.Power:      // with Math.Pow
                    text += String.Format("System.Math.Pow({0},{1})", text0, text1);
                    Push(node, text);
                    return;
                // "a // b" becomes "System.Math.Floor(a/b)", pushed untyped like the Power case.
                case PythonOperator.FloorDivide: // with Math.Floor
                    text += String.Format("System.Math.Floor({0}/{1})", text0, text1);
                    Push(node, text);
                    return;
                case PythonOperator.LessThan:
                    opText = "<"; break;
                case PythonOperator.LessThanOrEqual:
                    opText = "<="; break;
                case PythonOperator.GreaterThan:
                    opText = ">"; break;
                case PythonOperator.GreaterThanOrEqual:
                    opText = ">="; break;
                case PythonOperator.Equal:
                    opText = "=="; break;
                case PythonOperator.NotEqual:
                    opText = "!="; break;
            }

            // Promotes like C#: an int with a double gives double and two ints give int. For
            // example, an int parameter times 0.5 is typed double. Other type pairs leave the
            // result untyped, apart from the Xor preset.
            if (isVarNode == true)
            {
                if (type0 == typeof(double) && type1 == typeof(double))
                {
                    type = typeof(double);
                } 
                else if (type0 == typeof(int) && type1 == typeof(double))
                {
                    type = typeof(double);
                }
                else if (type0 == typeof(double) && type1 == typeof(int))
                {
                    type = typeof(double);
                }
                else if (type0 == typeof(int) && type1 == typeof(int))
                {
                    type = typeof(int);
                }
            }

            // calc additional
            text += text0;
            text += opText;
            text += text1;

            // The inferred type travels up, so an assignment of this expression can declare its
            // variable with that type.
            Push(node, text, type);
        }

        public override bool Walk(CallExpression node)
        {
            return true;
        }

        /// <summary>
        /// The argument entries sit above the callee because the callee is walked first. Arguments
        /// are popped as a list in source order and joined with commas, and then the callee is
        /// popped.
        /// </summary>
        public override void PostWalk(CallExpression node)
        {
            System.Collections.Generic.List<string> args = GetPopList(node.Args.Count + node.Kwargs.Count);
            string text = String.Empty;
            for ( int i = 0; i < args.Count;i++)
            {
                if ( i > 0)
                {
                    text += ",";
                }
                string p = args[i];
                text += p;
            }
            CNode node0 = Pop();
            string text0;

            // A callee with a known type, such as a name resolved to a class through the
            // assemblies, is emitted as a constructor call: "Blur(3)" becomes "new Blur(3)". The
            // result carries the callee's type, so "f = Blur(3)" can declare f with that class.
            if ( node0.Type != null )
            {
                text0 = String.Format("new {0}({1})", node0.Text, text);
            }
            else
                text0 = String.Format("{0}({1})", node0.Text, text);
            Push(node, text0, node0.Type); 
        }

        public override bool Walk(ConditionalExpression node)
        {
            return true;
        }

        /// <summary>
        /// Children are walked as test, true branch, false branch, so they are popped in reverse.
        /// Python "x if c else y" becomes "c ? x : y", untyped.
        /// </summary>
        public override void PostWalk(ConditionalExpression node)
        {
            string ff = String.Empty;
            if (node.FalseExpression != null)
                ff = Pop().Text;

            string tt = String.Empty;
            if (node.TrueExpression != null)
                tt = Pop().Text;

            string ts = String.Empty;
            if (node.Test != null)
                ts = Pop().Text;

            string text0 = String.Format("{0} ? {1} : {2}", ts, tt, ff);

            Push(node, text0);

        }

        /// <summary>
        /// Constants have no children, so their text is pushed in Walk instead of PostWalk. The
        /// type is the runtime type of the value, so an integer literal is typed int and a float
        /// literal double; None becomes "null" with no type.
        /// </summary>
        public override bool Walk(ConstantExpression node)
        {
            Type type = null;
            string text = String.Empty;

            object obj = node.Value;
            if ( obj == null )
            {
                text = "null";
            } 
            else
            {
                type = obj.GetType();
                if (type ==typeof(string))
                {
                    // Emits a verbatim literal with each quote doubled, so the text He said "hi"
                    // becomes @"He said ""hi""".
                    text += @"@""" + ((string)obj).Replace(@"""", @"""""") + @"""";

                }
                else
                    text += obj;
            }
            
            Push(node, text, type);
            return true;
        }

        public override bool Walk(DictionaryExpression node)
        {
            return true;
        }

        public override void PostWalk(DictionaryExpression node)
        {
        }

        public override bool Walk(ErrorExpression node)
        {
            return true;
        }

        public override void PostWalk(ErrorExpression node)
        {
        }

        public override bool Walk(GeneratorExpression node)
        {
            return true;
        }

        public override void PostWalk(GeneratorExpression node)
        {
        }

        public override bool Walk(IndexExpression node)
        {
            return true;
        }

        public override void PostWalk(IndexExpression node)
        {
        }

        public override bool Walk(LambdaExpression node)
        {
            return true;
        }

        public override void PostWalk(LambdaExpression node)
        {
        }

        public override bool Walk(ListComprehension node)
        {
            return true;
        }

        public override void PostWalk(ListComprehension node)
        {
        }

        public override bool Walk(ListExpression node)
        {
            return true;
        }

        public override void PostWalk(ListExpression node)
        {
        }

        public override bool Walk(MemberExpression node)
        {
            return true;
        }

        /// <summary>
        /// Pops the target and appends ".name". The type is the target type's writable property of
        /// that name, so f.KernelSizeX is typed int when f's class has a writable int property
        /// KernelSizeX. An untyped target or a non-writable member leaves the result untyped.
        /// </summary>
        public override void PostWalk(MemberExpression node)
        {
            string text = node.Name;

            CNode cnode = Pop();
            Type type = cnode.Type;
            string text1 = cnode.Text + "." + text;

            Type type2 = assemblies.GetMemberType(type, text);

            Push(node, text1, type2); 
        }

        public override bool Walk(NameExpression node)
        {
            return true;
        }

        /// <summary>
        /// The type is taken from parameters first, then from variables of the current function,
        /// then from a class with that simple name in the loaded assemblies. A name that resolves
        /// to a class makes a following call emit "new".
        /// </summary>
        public override void PostWalk(NameExpression node)
        {
            string text = node.Name;
            Type type = paraNodes.GetType(text);

            if (type == null )
            {
                vars.TryGetValue(text, out type);
                if (type == null)
                    type = assemblies.GetType(text);
            }

            Push(node, text, type);
        }

        public override bool Walk(AssignmentStatement node)
        {
            return true;
        }

        /// <summary>
        /// Pops the value, then the target. The value's type wins. If only the target is typed, its
        /// type passes to the value and to a parameter named like the value's text: in
        /// "f.KernelSizeX = k" with k a parameter, k becomes int and the function signature later
        /// prints "int k".
        /// </summary>
        public override void PostWalk(AssignmentStatement node)
        {

            CNode cnode1 = Pop();
            CNode cnode0 = Pop();
            if (cnode1.Type != null)
            {
                cnode0.Type = cnode1.Type;
            } 
            else if (cnode0.Type != null)
            {
                cnode1.Type = cnode0.Type;
                paraNodes.SetType(cnode1.Text, cnode1.Type);
            }

            string text;
            string text2 = String.Empty;
            // A declaration is emitted only for a plain-name target on its first typed assignment.
            // "x = 3" gives "int x=3;\n", and a later "x = 4" gives "x=4;\n". Attribute targets
            // and untyped names always get a plain assignment.
            if (cnode0.Node is NameExpression)
            {
                if (cnode0.Type != null)
                {
                    if (vars.ContainsKey(cnode0.Text) == false)
                    {
                        vars.AddCheck(cnode0.Text, cnode0.Type);
                        text2 = GetTypeString(cnode0.Type);
                        text = String.Format("{0} {1}={2};\n", text2, cnode0.Text, cnode1.Text);
                    }
                    else
                    {
                        text = String.Format("{0}={1};\n", cnode0.Text, cnode1.Text);
                    }
                }
                else
                {
                    text = String.Format("{0}={1};\n", cnode0.Text, cnode1.Text);
                }
            }
            else
            {
                text = String.Format("{0}={1};\n", cnode0.Text, cnode1.Text);
            }

            // The entry keeps the target's type, though the enclosing suite uses only the text.
            Push(node, text, cnode0.Type);
        }

        public override bool Walk(OrExpression node)
        {
            return true;
        }

        /// <summary>
        /// Same pairing as AndExpression, joined with "||"; the result carries no type.
        /// </summary>
        public override void PostWalk(OrExpression node)
        {
            string text1 = Pop().Text;
            string text0 = Pop().Text;
            //calc additional
            string text = text0;

            text += "||";

            text += text1;

            Push(node, text);
        }

        public override bool Walk(ParenthesisExpression node)
        {
            return true;
        }

        /// <summary>
        /// Wraps the inner text with padding spaces, "( a&gt;b )", and drops the inner type.
        /// </summary>
        public override void PostWalk(ParenthesisExpression node)
        {
            string node0 = "( ";
            node0 += Pop().Text;
            node0 += " )";
            Push(node, node0);
        }

        public override bool Walk(SliceExpression node)
        {
            return true;
        }

        public override void PostWalk(SliceExpression node)
        {
        }

        public override bool Walk(TupleExpression node)
        {
            return true;
        }

        public override void PostWalk(TupleExpression node)
        {
        }

        public override bool Walk(UnaryExpression node)
        {
            return true;
        }

        /// <summary>
        /// Prefixes the operand with the C# operator, so "not ok" becomes "!ok". The result is
        /// untyped.
        /// </summary>
        public override void PostWalk(UnaryExpression node)
        {
            PythonOperator op = node.Operator;
            string op_text = String.Empty;
            switch (op)
            {
                case PythonOperator.Not:
                    op_text = "!"; break;
                case PythonOperator.Pos:
                    op_text = "+"; break;
                case PythonOperator.Invert:
                    op_text = "~"; break;
                case PythonOperator.Negate:
                    op_text = "-"; break;
            }

            string text0 = op_text;
            text0 += Pop().Text;
            Push(node, text0);
        }

        public override bool Walk(YieldExpression node)
        {
            return true;
        }

        public override void PostWalk(YieldExpression node)
        {
        }

        public override bool Walk(AssertStatement node)
        {
            return true;
        }

        public override void PostWalk(AssertStatement node)
        {
        }

        public override bool Walk(AugmentedAssignStatement node)
        {
            return true;
        }

        /// <summary>
        /// Pops the value, then the target; "x += 1" becomes "x+=1;\n". The entry carries no type.
        /// </summary>
        public override void PostWalk(AugmentedAssignStatement node)
        {
            string cnode1 = Pop().Text;
            string cnode0 = Pop().Text;


            string text0 = cnode0;

            PythonOperator op = node.Operator;

            string opText = String.Empty;
            switch (op)
            {

                case PythonOperator.Add:
                    opText = "+="; break;
                case PythonOperator.BitwiseAnd:
                    opText = "&="; break;
                case PythonOperator.BitwiseOr:
                    opText = "|="; break;
                case PythonOperator.Subtract:
                    opText = "-="; break;
                case PythonOperator.Multiply:
                    opText = "*="; break;
                case PythonOperator.TrueDivide:
                    opText = "/="; break;
                case PythonOperator.Mod:
                    opText = "%="; break;
                case PythonOperator.Xor:
                    opText = "^="; break;
                case PythonOperator.LeftShift:
                    opText = "<<="; break;
                case PythonOperator.RightShift:
                    opText = ">>="; break;
                // C# has no **= operator, so "x **= 2" is expanded to "x=System.Math.Pow(x,2);".
                case PythonOperator.Power:      // with Math.Pow
                    text0 += String.Format("=System.Math.Pow({0},{1});", cnode0, cnode1);
                    Push(node, text0);
                    return;
                case PythonOperator.FloorDivide: // with Math.Floor
                    text0 += String.Format("=System.Math.Floor({0}/{1});", cnode0, cnode1);
                    Push(node, text0);
                    return;
            }

            //calc additional
            text0 += opText;
            text0 += cnode1;
            text0 += ";\n";

            Push(node, text0);
        }

        public override bool Walk(BreakStatement node)
        {
            return true;
        }

        /// <summary>
        /// Has no children, so it only pushes the statement text for the enclosing suite to
        /// collect.
        /// </summary>
        public override void PostWalk(BreakStatement node)
        {
            Push(node, "break;\n");
        }

        public override bool Walk(ClassDefinition node)
        {
            return true;
        }

        /// <summary>
        /// The body is walked last, so its entry is on top and is popped first, followed by one
        /// entry per base expression. The result is a public class whose body is the joined member
        /// text.
        /// </summary>
        public override void PostWalk(ClassDefinition node)
        {
            string text1 = Pop().Text;
            System.Collections.Generic.IReadOnlyList<IronPython.Compiler.Ast.Expression> bases = node.Bases;
            string text = String.Empty;
            for (int index = 0; index < bases.Count; ++index)
            {
                if (index > 0)
                {
                    text += ",";
                }
                string text0 = Pop().Text;
                text += text0;
            }
            string node2;
            string Name = node.Name;
            node2 = String.Format("public class {0} : {1}\n{{\n{2}}}\n", Name, text, text1);
            Push(node, node2);
        }

        public override bool Walk(ContinueStatement node)
        {
            return true;
        }

        public override void PostWalk(ContinueStatement node)
        {
            string node0 = "continue;\n";
            Push(node, node0);
        }

        public override bool Walk(DelStatement node)
        {
            return true;
        }

        public override void PostWalk(DelStatement node)
        {
        }

        public override bool Walk(EmptyStatement node)
        {
            return true;
        }

        /// <summary>
        /// Python "pass" becomes an empty C# statement, so the enclosing suite still gets one entry
        /// per statement.
        /// </summary>
        public override void PostWalk(EmptyStatement node)
        {
            Push(node, ";\n");
        }

        public override bool Walk(ExpressionStatement node)
        {
            return true;
        }

        /// <summary>
        /// Terminates a bare expression, for example a call "f(1)" becomes "f(1);\n".
        /// </summary>
        public override void PostWalk(ExpressionStatement node)
        {
            string text = Pop().Text;
            string text0 = String.Format("{0};\n", text);
            Push(node, text0);
        }

        public override bool Walk(ForStatement node)
        {
            return true;
        }

        public override void PostWalk(ForStatement node)
        {
        }

        public override bool Walk(FromImportStatement node)
        {
            return true;
        }

        /// <summary>
        /// Pushes an empty entry so the enclosing suite still pops one item per statement; imports
        /// add no text to the output.
        /// </summary>
        public override void PostWalk(FromImportStatement node)
        {
            string result = "using ";

            for (int i = 0; i < node.Root.Names.Count; i++)
            {
                if (i > 0)
                {
                    result += ".";
                }

                string part = node.Root.Names[i];
                result += part;
            }
            result += ";\n";
            Push(node, "");
        }

        /// <summary>
        /// Resets parameter and variable tables on entry so that type inference starts fresh for
        /// each function before its parameters are walked.
        /// </summary>
        public override bool Walk(FunctionDefinition node)
        {
            vars.Clear();
            paraNodes.Clear();
            return true;
        }
        /// <summary>
        /// The body is walked after the parameters, so its entry is popped first and the parameter
        /// entries follow in source order. Every function is emitted as public void. Parameters
        /// print with their inferred types, or "?" when unknown, and "self" is dropped.
        /// </summary>
        public override void PostWalk(FunctionDefinition node)
        {
            string text = string.Empty;
            if (node.Body != null)
            {
                text = Pop().Text;
            }

            string node0 = String.Format("public void {0}(", node.Name);
            System.Collections.Generic.List<string> paras = GetPopList(node.Parameters.Count);
            bool needComma = false;
            for (int i = 0; i < paras.Count; i++)
            {
                if (needComma == true)
                {
                    node0 += ",";
                }
                string p = paras[i];
                if (p == "self")
                    continue;
                // paraNodes holds every parameter, "self" included, in the same order as paras, so
                // index i refers to the same parameter. For "def run(self, k)", i=1 reads k's
                // entry.
                ParameterNode tr = paraNodes[i];

                if (tr != null)
                {
                    node0 += GetTypeString(paraNodes[i].Type);
                    node0 += " ";
                }
                node0 += p;
                needComma = true;
            }


            string result = String.Format("{0})\n{{\n{1}}}\n", node0, text);
            Push(node, result);
        }

        public override bool Walk(GlobalStatement node)
        {
            return true;
        }

        public override void PostWalk(GlobalStatement node)
        {
        }

        public override bool Walk(IfStatement node)
        {
            return true;
        }

        /// <summary>
        /// The else block was walked last, so it is popped first; then one IfStatementTest entry
        /// per branch follows in source order. An if/elif/else becomes "if... else\nif...
        /// else\n{...}", with the branches joined by "else\n".
        /// </summary>
        public override void PostWalk(IfStatement node)
        {

            string text1 = string.Empty;
            if (node.ElseStatement != null)
            {
                text1 = Pop().Text;
            }

            string text0 = string.Empty;
            var plist = GetPopList(node.Tests.Count);
            for (int i = 0; i < plist.Count; i++)
            {
                if (i > 0)
                {
                    text0 += "else\n";
                }
                text0 += plist[i];
            }

            string result;

            if (node.ElseStatement != null)
            {
                result = String.Format("{0}else\n{{\n{1}}}\n\n", text0, text1);
            }
            else
            {
                result = String.Format("{0}\n\n", text0);
            }

            Push(node, result);
        }

        public override bool Walk(ImportStatement node)
        {
            return true;
        }

        public override void PostWalk(ImportStatement node)
        {

        }

        public override bool Walk(PythonAst node)
        {
            return true;
        }

        public override void PostWalk(PythonAst node)
        {
        }

        public override bool Walk(RaiseStatement node)
        {
            return true;
        }

        public override void PostWalk(RaiseStatement node)
        {
        }

        public override bool Walk(ReturnStatement node)
        {
            return true;
        }

        /// <summary>
        /// Emits the popped expression after "return"; a bare return pushed no expression and
        /// returns null, as Python's None.
        /// </summary>
        public override void PostWalk(ReturnStatement node)
        {
            string text0 = node.Expression != null ? Pop().Text : "null";
            string result = String.Format("return {0};\n", text0);
            Push(node, result);
        }

        public override bool Walk(SuiteStatement node)
        {
            return true;
        }

        /// <summary>
        /// Pops one entry per statement and concatenates them in order, then pushes the result as
        /// one entry for the parent.
        /// </summary>
        public override void PostWalk(SuiteStatement node)
        {
            bool isRootSuite = node == rootSuiteStatement;
            string text = string.Empty;
            System.Collections.Generic.List<string> statements = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> list;

            if (isRootSuite == true)
            {
                // For the top-level suite the statements go into the out list instead of the
                // returned list, and they reach the output through textMain.
                list = context.GetPopListMain(node.Statements.Count, out statements);
            }
            else
            {
                list = context.GetPopList(node.Statements.Count);
            }

            foreach (string s in list)
            {
                text += s;
            }

            // textMain is overwritten only when the root suite had statements; an empty script
            // leaves any earlier value in place.
            if (statements.Count != 0)
            {
                textMain = string.Empty;
                foreach (string s in statements)
                {
                    textMain += s;
                }
            }
            Push(node, text);
        }

        public override bool Walk(TryStatement node)
        {
            return true;
        }

        public override void PostWalk(TryStatement node)
        {
        }

        public override bool Walk(WhileStatement node)
        {
            return true;
        }

        /// <summary>
        /// Pops else, then body, then test, the reverse of walk order. An else clause is emitted as
        /// a following "if(!test)" block that evaluates the test again.
        /// </summary>
        public override void PostWalk(WhileStatement node)
        {
            string elseText = String.Empty;
            if (node.ElseStatement != null)
            {
                elseText += Pop().Text;
            }

            string bodyText = String.Empty;
            if (node.Body != null)
            {
                bodyText += Pop().Text;
            }


            string testtext = Pop().Text;

            string text;
            if (node.ElseStatement != null)
            {
                text = String.Format("while{0}\n{{\n{1}}}\n", testtext, bodyText);
                text += String.Format("if(!{0})\n{{\n{1}}}\n", testtext, elseText);
            }
            else
            {
                // Keyword and test are joined with no space or parentheses, so the test text must
                // supply its own parentheses, as a ParenthesisExpression does.
                text = String.Format("while{0}\n{{\n{1}}}\n", testtext, bodyText);
            }

            Push(node, text);
        }

        public override bool Walk(WithStatement node)
        {
            return true;
        }

        public override void PostWalk(WithStatement node)
        {
        }


        public override bool Walk(DottedName node)
        {
            return true;
        }

        public override void PostWalk(DottedName node)
        {
        }

        public override bool Walk(IfStatementTest node)
        {
            return true;
        }

        /// <summary>
        /// The test is walked before the body, so the body is popped first. The same rule on
        /// parentheses around the test holds as for while.
        /// </summary>
        public override void PostWalk(IfStatementTest node)
        {
            string text = Pop().Text;
            string test1 = Pop().Text;
            string result = String.Format("if{0}\n{{\n{1}}}\n", test1, text);

            Push(node, result);
        }

        public override bool Walk(ModuleName node)
        {
            return true;
        }

        public override void PostWalk(ModuleName node)
        {
        }

        /// <summary>
        /// The name is pushed in Walk because FunctionDefinition later pops one entry per
        /// parameter. The ParameterNode is added with no type, in declaration order, so that
        /// assignments in the body can set its type by name.
        /// </summary>
        public override bool Walk(IronPython.Compiler.Ast.Parameter node)
        {

            string text = node.Name;
            Push(node, text);

            ParameterNode pn = new ParameterNode(text);
            this.paraNodes.Add(pn);

            return true;
        }

        public override void PostWalk(IronPython.Compiler.Ast.Parameter node)
        {
        }

        public override bool Walk(RelativeModuleName node)
        {
            return true;
        }

        public override void PostWalk(RelativeModuleName node)
        {
        }

        public override bool Walk(TryStatementHandler node)
        {
            return true;
        }

        public override void PostWalk(TryStatementHandler node)
        {
        }
    }
}
