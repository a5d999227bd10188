/*
 * Generates C# source from an IronPython syntax tree by walking the tree bottom-up. Each node's
 * PostWalk pops the text its children pushed onto a shared stack, combines that text and pushes
 * one entry back, so the root suite ends up as a single entry. Class and function definitions
 * raise a nesting level while their children are walked. The root suite uses that level to split
 * its statements into the body of a generated Main and the members placed after it. From-import
 * statements append using directives as a side effect, while a second, recursive Gen family builds
 * text straight from the nodes without the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IronPython;
using IronPython.Compiler;
using IronPython.Compiler.Ast;
using IronPython.Runtime;

namespace Zenlelio.Micro.Analyzing.Script
{
    /// <summary>
    /// Public entry point; each call builds a fresh walker, so no generation state is carried from
    /// one script to the next.
    /// </summary>
    public static class Python2CSharpCompiler
    {
        /// <summary>
        /// The tree's body must be a SuiteStatement, because any other body becomes null under the
        /// as-cast in CompileWithWalker, and the Walk call on it then throws
        /// NullReferenceException.
        /// </summary>
        public static string Compile(PythonAst ast)
        {
            Python2CSharpCompiler1 cc = new Python2CSharpCompiler1(ast);

            // CompileWithWalker must run before ProgramText is read, since the property returns
            // null until then.
            cc.CompileWithWalker();

            string code = cc.ProgramText;

            return code;
        }


        /// <summary>
        /// Visitor that holds all generation state in its fields. programText is only ever extended
        /// with +=, so running CompileWithWalker twice on one instance repeats the output.
        /// </summary>
        private class Python2CSharpCompiler1 : PythonWalker
        {
            private PythonAst ast;
            /// <summary>
            /// Accumulates the finished C# text; only CompileWithWalker and Compile write to it.
            /// </summary>
            private string programText;
            /// <summary>
            /// Kept so PostWalk(SuiteStatement) can tell the script's top-level suite, matched by
            /// reference, apart from nested bodies such as function, if and loop bodies.
            /// </summary>
            private SuiteStatement rootSuiteStatement;

            /// <summary>
            /// Fragment stack shared by every PostWalk. Each translated node leaves one entry, and
            /// a parent pops its children's entries in the reverse of the order they were walked.
            /// </summary>
            CNodeStack context = new CNodeStack();

            /// <summary>
            /// Top-level statements collected by the root suite, already indented one step; this
            /// text becomes the body of Main.
            /// </summary>
            private string textMain = string.Empty;
            /// <summary>
            /// Reset to the fixed directive list at the start of CompileWithWalker and extended by
            /// each from-import during the walk, so it is complete only once the walk has finished.
            /// </summary>
            private string textUsing = string.Empty;

            public Python2CSharpCompiler1(PythonAst ast)
            {
                this.ast = ast;
            }

            /// <summary>
            /// Thin wrappers over context, so every handler's entry is stamped with the stack's
            /// current nesting level.
            /// </summary>
            void Push(Node node, string text)
            {
                context.Push(node, text);
            }

            void Push(Node node, string text, Type type)
            {
                context.Push(node, text, type);
            }

            CNode Pop()
            {
                return context.Pop();
            }

            List<string> GetPopList(int cnt)
            {
                return context.GetPopList(cnt);
            }

            public string ProgramText
            {
                get { return programText; }
            }

            /// <summary>
            /// Splits on \n with empty entries removed, so blank lines vanish, then prefixes each
            /// remaining line with four spaces per step and ends it with \n. For example,
            /// Indent("a\n\nb", 2) gives eight spaces, a, newline, eight spaces, b, newline. Empty
            /// text gives empty text, and a line ending in \r keeps that \r before the added \n.
            /// </summary>
            string Indent(string text, int cnt = 1)
            {
                string indenttext = string.Empty;
                string indent = string.Empty;

                for (int i = 0; i < cnt; i++)
                {
                    indent += "    ";
                }

                var ss = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var x in ss)
                {
                    indenttext += indent + x + "\n";
                }

                return indenttext;
            }

            /// <summary>
            /// Alternative output path that uses the recursive Gen methods instead of the stack. It
            /// wraps the suite text in the namespace and the ScriptMain class, with no using
            /// directives and no Main method.
            /// </summary>
            void Compile()
            {
                programText = "\r\n" +
                "namespace Zenlelio.Micro.Analyzing.Script\r\n" +
                "{\r\n" +
                "    public class ScriptMain\r\n" +
                "    {\r\n";

                // A body that is not a SuiteStatement becomes null here, and Gen(null) matches
                // none of its type tests, so it yields the text error.
                SuiteStatement suite = ast.Body as SuiteStatement;
                programText += Gen(suite);

                programText += "\r\n" +
                "    }\r\n" +
                "}\r\n";
            }


            /// <summary>
            /// Order matters: textUsing has to be set before the walk, because from-import handlers
            /// append to it during the walk. The stack can only be read after the walk has reduced
            /// the root suite to one entry.
            /// </summary>
            public void CompileWithWalker()
            {
                textUsing = "\r\n" +
                "using System.Windows.Media;\r\n" +
                "using System.Diagnostics;\r\n" +
                "\r\n" +
                "using Zenlelio.Micro;\r\n" +
                "using CyriTix;\r\n" +
                "using Zenlelio.Micro.Analyzing;\r\n" +
                "using Zenlelio.Micro.Analyzing.Measurement;\r\n" +
                "using Zenlelio.Micro.Analyzing.Regions;\r\n";

                rootSuiteStatement = ast.Body as SuiteStatement;
                // Walks the root suite itself rather than the PythonAst, so the last entry pushed
                // is the root suite's member text.
                rootSuiteStatement.Walk(this);

                programText += textUsing;

                programText += "\r\n" +
                "namespace Zenlelio.Micro.Analyzing.Script\r\n" +
                "{\r\n" +
                 "    public class ScriptMain\r\n" +
                "    {\r\n" +
                "        public void Main()\r\n" +
                 "        {   \r\n";


                // Pops the root suite's entry, which holds only class and function definitions;
                // top-level statements were already moved to textMain by PostWalk(SuiteStatement).
                string code = Pop().Text;

                // textMain already carries one indent step, so two more put its lines twelve
                // spaces in, one level inside the Main braces.
                programText += Indent(textMain, 2);

                programText += "        }\r\n";

                // Members follow Main inside ScriptMain, indented two steps to class-member depth.
                programText += Indent(code, 2);

                programText += "    }\r\n" +
                "}\r\n";
            }


            //
            // Override methods for PythonWalker to generate C#.  
            //

            public override bool Walk(AndExpression node)
            {
                // Returning true lets the walker visit both operands, so their entries are on top
                // of the stack when PostWalk runs.
                return true;
            }

            public override void PostWalk(AndExpression node)
            {
                // Right is popped first because it was walked, and pushed, after left.
                string right = Pop().Text;
                string left = Pop().Text;

                left += " && ";
                left += right;

                // Marked bool, so an enclosing assignment declares its target as System.Boolean.
                Push(node, left, typeof(bool));
            }

            public override bool Walk(BinaryExpression node)
            {
                return true;
            }

            /// <summary>
            /// Maps the operator to its C# symbol and infers a result type from the operand types.
            /// Two ints give int, two doubles or any int/double mix give double, and any other
            /// pairing leaves the type null, except Xor, which is preset to int.
            /// </summary>
            public override void PostWalk(BinaryExpression node)
            {
                var right = Pop();
                var left = Pop();

                // type1 holds the right operand's type and type2 holds the left operand's type.
                Type type1 = right.Type;
                Type type2 = left.Type;

                Type type = null;

                // Inference runs only when both operands carry a type, which constants do and
                // names do not. For 2 + 1.5 the left is System.Int32 and the right is
                // System.Double, so the result is double. For x + 1 the name has no type, so the
                // result stays untyped.
                bool bType = (type1 != null) && (type2 != null);

                string r = right.Text;
                string l = left.Text;

                string text = string.Empty;

                PythonOperator op = node.Operator;

                string opstr = string.Empty;

                switch (op)
                {
                    case PythonOperator.Add:
                        opstr = "+";
                        break;

                    case PythonOperator.BitwiseAnd:
                        opstr = "&";
                        break;

                    case PythonOperator.BitwiseOr:
                        opstr = "|";
                        break;

                    case PythonOperator.Subtract:
                        opstr = "-";
                        break;

                    case PythonOperator.Multiply:
                        opstr = "*";
                        break;

                    case PythonOperator.TrueDivide:
                        opstr = "/";
                        break;

                    case PythonOperator.Mod:
                        opstr = "%";
                        break;

                    case PythonOperator.Xor:
                        opstr = "^";
                        // Preset here because this value survives when the operand types are
                        // unknown or fit none of the numeric pairings below.
                        type = typeof(int);
                        break;

                    case PythonOperator.LeftShift:
                        opstr = "<<";
                        break;

                    case PythonOperator.RightShift:
                        opstr = ">>";
                        break;

                    case PythonOperator.LessThan:
                        opstr = "<";
                        break;

                    case PythonOperator.LessThanOrEqual:
                        opstr = "<=";
                        break;

                    case PythonOperator.GreaterThan:
                        opstr = ">";
                        break;

                    case PythonOperator.GreaterThanOrEqual:
                        opstr = ">=";
                        break;

                    case PythonOperator.Equal:
                        opstr = "==";
                        break;

                    case PythonOperator.NotEqual:
                        opstr = "!=";
                        break;

                    // Emitted as a Math.Pow call and pushed without a type, returning before the
                    // inference below; 2 ** 3 becomes System.Math.Pow(2,3).
                    case PythonOperator.Power:
                        text += string.Format("System.Math.Pow({0},{1})", l, r);
                        Push(node, text);
                        return;

                    // 7 // 2 becomes System.Math.Floor(7/2); like Power, it returns early with no
                    // type.
                    case PythonOperator.FloorDivide:
                        text += string.Format("System.Math.Floor({0}/{1})", l, r);
                        Push(node, text);
                        return;
                }

                if (bType)
                {
                    if (type2 == typeof(double) && type1 == typeof(double))
                    {
                        type = typeof(double);
                    }
                    else if (type2 == typeof(int) && type1 == typeof(double))
                    {
                        type = typeof(double);
                    }
                    else if (type2 == typeof(double) && type1 == typeof(int))
                    {
                        type = typeof(double);
                    }
                    else if (type2 == typeof(int) && type1 == typeof(int))
                    {
                        type = typeof(int);
                    }
                }

                // Operands are joined with single spaces and no added parentheses, so grouping
                // survives only where the script wrote a ParenthesisExpression.
                text += l;
                text += " ";
                text += opstr;
                text += " ";
                text += r;

                Push(node, text, type);
            }


            public override bool Walk(CallExpression node)
            {
                return true;
            }

            public override void PostWalk(CallExpression node)
            {
                // The arguments sit above the call target on the stack, so they are popped first,
                // and GetPopList returns them in source order.
                var list = GetPopList(node.Args.Count + node.Kwargs.Count);

                string text = string.Empty;

                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        text += ", ";
                    }

                    var arg = list[i];
                    text += arg;
                }

                // The entry left beneath the arguments is the call target.
                var name = Pop();

                string pText;

                // A target that carries a type gets new, as for a constructor. Name and member
                // targets push no type, so they become plain calls such as f(a, 1).
                if (name.Type != null)
                {
                    pText = string.Format("new {0}({1})", name.Text, text);
                }
                else
                {
                    pText = string.Format("{0}({1})", name.Text, text);
                }

                // The target's type is passed on, so assigning the call's result declares a
                // variable of that type.
                Push(node, pText, name.Type);
            }

            public override bool Walk(ConditionalExpression node)
            {
                return true;
            }

            /// <summary>
            /// Takes entries from the top in the order false branch, true branch, test, each only
            /// when that part exists, and emits test ? true : false. A missing part leaves that
            /// slot empty in the format.
            /// </summary>
            public override void PostWalk(ConditionalExpression node)
            {
                string textIF = string.Empty;

                if (node.FalseExpression != null)
                {
                    textIF = Pop().Text;
                }

                string textCond = string.Empty;

                if (node.TrueExpression != null)
                {
                    textCond = Pop().Text;
                }

                string textControl = string.Empty;

                if (node.Test != null)
                {
                    textControl = Pop().Text;
                }

                string pText = string.Format("{0} ? {1} : {2}", textControl, textCond, textIF);

                Push(node, pText);
            }

            /// <summary>
            /// Constants have no children, so their entry is pushed here in Walk rather than in
            /// PostWalk. The runtime type, such as System.Int32 or System.Double, is kept for
            /// operator inference and variable declarations, while null gets the text null and no
            /// type.
            /// </summary>
            public override bool Walk(ConstantExpression node)
            {
                Type type = null;

                string text = string.Empty;

                object val = node.Value;

                if (val == null)
                {
                    text = "null";
                }
                else
                {
                    type = val.GetType();

                    if (type == typeof(string))
                    {
                        // Strings become verbatim literals, so backslashes in the script text, as
                        // in file paths, need no escaping.
                        text += "@\"" + val +"\"";
                    }
                    else
                    {
                        // Other values use their ToString text; 42 gives 42, and 1.5 gives 1.5
                        // under a culture whose decimal separator is a period.
                        text += val;
                    }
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
            /// Pops the target and appends a dot and the member name, so a.b.c builds up as the
            /// nested targets reduce; no type is kept.
            /// </summary>
            public override void PostWalk(MemberExpression node)
            {
                string member = node.Name;

                var target = Pop();

                string text = target.Text + "." + member;

                Push(node, text);
            }

            public override bool Walk(NameExpression node)
            {
                return true;
            }

            public override void PostWalk(NameExpression node)
            {
                // Names are pushed without a type, so expressions and assignments built from them
                // get no inferred type.
                string text = node.Name;

                Push(node, text);
            }

            public override bool Walk(OrExpression node)
            {
                return true;
            }

            public override void PostWalk(OrExpression node)
            {
                // Unlike the And handler, this result carries no bool type.
                string right = Pop().Text;
                string left = Pop().Text;

                left += " || ";
                left += right;

                Push(node, left);
            }

            public override bool Walk(ParenthesisExpression node)
            {
                return true;
            }

            public override void PostWalk(ParenthesisExpression node)
            {
                // Wraps the inner text with a space inside each parenthesis, giving ( a + b ); the
                // inner type is dropped.
                string parena = "( ";

                parena += Pop().Text;

                parena += " )";

                Push(node, parena);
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
            /// Prefixes the operand with the C# operator, so not x becomes !x and -y stays -y. An
            /// operator outside the four cases gets no prefix, and the operand text passes through
            /// unchanged.
            /// </summary>
            public override void PostWalk(UnaryExpression node)
            {
                var op = node.Operator;

                string opstr = string.Empty;

                switch (op)
                {
                    case PythonOperator.Not:
                        opstr = "!";
                        break;

                    case PythonOperator.Pos:
                        opstr = "+";
                        break;

                    case PythonOperator.Invert:
                        opstr = "~";
                        break;

                    case PythonOperator.Negate:
                        opstr = "-";
                        break;

                }

                string str = opstr;

                str += Pop().Text;

                Push(node, str);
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

            public override bool Walk(AssignmentStatement node)
            {
                return true;
            }

            public override void PostWalk(AssignmentStatement node)
            {
                // The value's entry is on top of the stack, above the target's.
                var right = Pop();

                var left = Pop();

                // The target takes the value's type, so a typed value produces a declaration: x =
                // 1.5 gives System.Double x = 1.5; while x = y gives x = y; because names carry no
                // type.
                left.Type = right.Type;

                string r = right.Text;
                string l = left.Text;

                string text;

                var type = string.Empty;

                if (left.Type != null)
                {
                    // Type.ToString yields the full type name, such as System.Int32 or
                    // System.String.
                    type = left.Type.ToString();
                    text = string.Format("{0} {1} = {2};\n", type, l, r);
                }
                else
                {
                    text = string.Format("{0} = {1};\n", l, r);
                }

                Push(node, text, left.Type);
            }

            public override bool Walk(AugmentedAssignStatement node)
            {
                return true;
            }

            /// <summary>
            /// Builds target, compound operator and value, so x += 1 becomes x += 1;. Power and
            /// FloorDivide are written out as a plain assignment instead: x **= 2 becomes
            /// x=System.Math.Pow(x,2); and x //= 2 becomes x=System.Math.Floor(x/2);.
            /// </summary>
            public override void PostWalk(AugmentedAssignStatement node)
            {
                string right = Pop().Text;

                string left = Pop().Text;
                string text = left;

                PythonOperator op = node.Operator;

                string opstr = string.Empty;

                switch (op)
                {
                    case PythonOperator.Add:
                        opstr = "+=";
                        break;

                    case PythonOperator.BitwiseAnd:
                        opstr = "&=";
                        break;

                    case PythonOperator.BitwiseOr:
                        opstr = "|=";
                        break;

                    case PythonOperator.Subtract:
                        opstr = "-=";
                        break;

                    case PythonOperator.Multiply:
                        opstr = "*=";
                        break;

                    case PythonOperator.TrueDivide:
                        opstr = "/=";
                        break;

                    case PythonOperator.Mod:
                        opstr = "%=";
                        break;

                    case PythonOperator.Xor:
                        opstr = "^=";
                        break;

                    case PythonOperator.LeftShift:
                        opstr = "<<=";
                        break;

                    case PythonOperator.RightShift:
                        opstr = ">>=";
                        break;

                    case PythonOperator.Power:
                        text += string.Format("=System.Math.Pow({0},{1});", left, right);
                        Push(node, text);
                        return;

                    case PythonOperator.FloorDivide:
                        text += string.Format("=System.Math.Floor({0}/{1});", left, right);
                        Push(node, text);
                        return;
                }

                text += " ";
                text += opstr;
                text += " ";
                text += right;
                text += ";\n";

                Push(node, text);
            }

            public override bool Walk(BreakStatement node)
            {
                return true;
            }

            public override void PostWalk(BreakStatement node)
            {
                var text = "break;\n";
                Push(node, text);
            }

            public override bool Walk(ClassDefinition node)
            {
                // Raising the level before the body is walked stamps every entry pushed inside the
                // class, and the class entry itself, as not top-level. The root suite then files
                // the class as a member rather than as Main code.
                context.IncLevel();
                return true;
            }

            public override void PostWalk(ClassDefinition node)
            {
                // The body suite is walked after the bases, so its entry is on top and comes off
                // before theirs.
                string code = Indent(Pop().Text);

                var bases = node.Bases;

                string className = node.Name;

                string text;

                if (bases.Count > 0)
                {
                    string bnames = string.Empty;

                    for (int i = 0; i < bases.Count; i++)
                    {
                        if (i > 0)
                        {
                            bnames += ", ";
                        }

                        // Bases are popped one entry each and joined with commas in the order they
                        // come off the stack.
                        string b = Pop().Text;

                        bnames += b;
                    }

                    // Produces, for example, public class Shape : Base, followed by the braced,
                    // indented body.
                    text = string.Format("public class {0} : {1}\n{{\n{2}}}\n", className, bnames, code);
                }
                else
                {
                    text = string.Format("public class {0}\n{{\n{1}}}\n", className, code);
                }

                Push(node, text);

                // Lowered only after Push, so the class entry keeps the raised level.
                context.DecLevel();
            }

            public override bool Walk(ContinueStatement node)
            {
                return true;
            }

            public override void PostWalk(ContinueStatement node)
            {
                Push(node, "continue;\n");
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

            public override void PostWalk(EmptyStatement node)
            {
                // Python pass becomes an empty C# statement, which still leaves one entry for the
                // enclosing suite to count.
                Push(node, ";\n");
            }


            public override bool Walk(ExpressionStatement node)
            {
                return true;
            }

            public override void PostWalk(ExpressionStatement node)
            {
                // Terminates the expression, usually a call, so it stands as a statement: f(a)
                // becomes f(a);.
                string text = string.Format("{0};\n", Pop().Text);

                Push(node, text);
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
            /// Turns from a.b import c into using a.b; by joining the module path with dots; the
            /// imported names are not emitted.
            /// </summary>
            public override void PostWalk(FromImportStatement node)
            {
                string fromImport = "using ";

                string name = node.Names[0];

                for (int i = 0; i < node.Root.Names.Count; i++)
                {
                    if (i > 0)
                    {
                        fromImport += ".";
                    }

                    string ns = node.Root.Names[i];

                    fromImport += ns;
                }

                fromImport += ";\n";

                // An empty entry is still pushed so the enclosing suite finds one entry per
                // statement. The directive itself goes to textUsing, which CompileWithWalker
                // writes above the namespace.
                Push(node, "");

                textUsing += fromImport;
            }

            public override bool Walk(FunctionDefinition node)
            {
                // Same level raise as for classes, so a top-level def and everything inside it end
                // up among the members.
                context.IncLevel();
                return true;
            }

            public override void PostWalk(FunctionDefinition node)
            {
                // Parameter names were pushed in Walk(Parameter) before the body was walked, so
                // the body's entry is on top and comes off first.
                string indenttext = string.Empty;

                if (node.Body != null)
                {
                    string code = Pop().Text;
                    indenttext = Indent(code);
                }

                // Every function is declared public object, and its parameters are written as bare
                // names with no types.
                string funcDeclare = string.Format("public object {0}(", node.Name);

                var list = GetPopList(node.Parameters.Count);

                bool bComma = false;

                foreach (string text in list)
                {
                    if (bComma)
                    {
                        funcDeclare += ", ";
                    }

                    string pitem = text;

                    // self is skipped before bComma is set, so no leading comma appears; def
                    // area(self, k) becomes public object area(k).
                    if (pitem == "self") continue;

                    funcDeclare += pitem;

                    bComma = true;
                }

                {
                    string text = string.Format("{0})\n{{\n{1}}}\n", funcDeclare, indenttext);

                    Push(node, text);

                    // Restores the level only after the function entry has been pushed at the
                    // raised level.
                    context.DecLevel();
                }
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

            public override void PostWalk(IfStatement node)
            {
                // The else block is walked last, so it is popped first; then one entry per test
                // comes off in source order.
                string taIndenttext = string.Empty;

                if (node.ElseStatement != null)
                {
                    taIndenttext = Indent(Pop().Text);
                }

                string codes = string.Empty;
                var list = GetPopList(node.Tests.Count);

                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        // Elif branches are chained by putting else before each later if block, so
                        // if a … elif b … gives an if block followed by else and a second if
                        // block.
                        codes += "else\n";
                    }

                    codes += list[i];
                }

                string result;

                if (node.ElseStatement != null)
                {
                    result = string.Format("{0}else\n{{\n{1}}}\n", codes, taIndenttext);
                }
                else
                {
                    // Without an else, only a trailing blank line is added after the chained
                    // tests.
                    result = string.Format("{0}\n", codes);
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

            public override void PostWalk(ReturnStatement node)
            {
                // Pops the returned expression, so return x + 1 becomes return x + 1;. A bare
                // return pushed no expression and becomes return null;, as Python's None.
                var code = node.Expression != null ? Pop().Text : "null";
                var result = string.Format("return {0};\n", code);

                Push(node, result);
            }

            public override bool Walk(SuiteStatement node)
            {
                return true;
            }

            public override void PostWalk(SuiteStatement node)
            {
                // Reduces the suite's statements, one stack entry each, to a single entry holding
                // their concatenated text.
                bool bRoot = (node == rootSuiteStatement);

                string result = string.Empty;

                List<string> mainList = new List<string>();

                List<string> list;

                if (bRoot)
                {
                    // Only the root suite splits its entries. Level-0 entries are top-level
                    // statements bound for Main, while entries pushed inside a class or def,
                    // including those definitions themselves, stay as members. For a script x = 1
                    // followed by def f(a): return a, the def entry goes to the member list and
                    // System.Int32 x = 1; goes to mainList.
                    list = context.GetPopListMain(node.Statements.Count, out mainList);
                }
                else
                {
                    // Nested suites, such as function, if and loop bodies, keep all their
                    // statements whatever their level.
                    list = GetPopList(node.Statements.Count);
                }

                foreach (string text in list)
                {
                    result += text;
                }

                // textMain is replaced only when there are top-level statements, and it gets its
                // first indent step here.
                if (mainList.Count != 0)
                {
                    textMain = string.Empty;
                    foreach (string text in mainList)
                    {
                        textMain += text;
                    }

                    textMain = Indent(textMain);
                }

                // For the root suite this entry holds only member text, and CompileWithWalker pops
                // it once the walk has finished.
                Push(node, result);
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

            public override void PostWalk(WhileStatement node)
            {
                // Pops the else block, the body and the condition, in reverse of walk order.
                string elsecode = string.Empty;

                if (node.ElseStatement != null)
                {
                    elsecode += Indent(Pop().Text);
                }

                string codes = string.Empty;

                if (node.Body != null)
                {
                    codes += Indent(Pop().Text);
                }

                string condition = Pop().Text;

                // while is joined directly to the condition text, as with if, so a parenthesized
                // test gives while( i < 3 ).
                string text = string.Format("while{0}\n{{\n{1}}}\n", condition, codes);

                if (node.ElseStatement != null)
                {
                    // When an else block exists, it is emitted after the loop as an if on the
                    // negated condition, for example if(!( i < 3 )), with the else code in braces.
                    text += string.Format("if(!{0})\n{{\n{1}}}\n", condition, elsecode);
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

            public override void PostWalk(IfStatementTest node)
            {
                // Pops the body, which was walked after the test, and then the test. if is joined
                // directly to the test text, so a parenthesized test such as if (x > 1): comes out
                // as if( x > 1 ), followed by the braced body and a blank line.
                string code = Indent(Pop().Text);
                string test = Pop().Text;
                string text = string.Format("if{0}\n{{\n{1}}}\n\n", test, code);
                Push(node, text);
            }

            public override bool Walk(ModuleName node)
            {
                return true;
            }

            public override void PostWalk(ModuleName node)
            {
            }

            public override bool Walk(IronPython.Compiler.Ast.Parameter node)
            {
                // Pushes the bare name in Walk, before the function body is walked, which is what
                // lets PostWalk(FunctionDefinition) find the parameters beneath the body entry.
                string text = node.Name;
                Push(node, text);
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



            /// <summary>
            /// Recursive counterpart of the And handler; it joins both sides with &amp;&amp; and no
            /// spaces, giving a&amp;&amp;b.
            /// </summary>
            private string GenAndExpression(AndExpression node)
            {
                string text = string.Empty;

                var left = node.Left;
                string sleft = Gen(left);

                text += sleft;

                text += "&&";

                text += Gen(node.Right);

                return text;
            }


            /// <summary>
            /// Generates the value once, then writes target=value for each target with nothing
            /// between them, followed by one semicolon. x = 1 gives x=1; and a newline, and unlike
            /// the walker no declaration type is emitted.
            /// </summary>
            private string GenAssignmentStatement(AssignmentStatement node)
            {
                string text = string.Empty;

                var lefts = node.Left;
                var right = node.Right;
                var sright = Gen(right);
                foreach (var item in lefts)
                {
                    var left = Gen(item);

                    text += left;
                    text += "=";
                    text += sright;
                }

                text += ";\n";

                return text;
            }

            /// <summary>
            /// Joins the two sides with the mapped C# operator and no spaces, so a + b gives a+b;
            /// no type is inferred on this path.
            /// </summary>
            private string GenBinaryExpression(BinaryExpression node)
            {
                string text = string.Empty;

                var sleft = Gen(node.Left);
                text += sleft;

                var op = node.Operator;

                string opstr = string.Empty;

                switch (op)
                {
                    case PythonOperator.Add:
                        opstr = "+";
                        break;

                    case PythonOperator.BitwiseAnd:
                        opstr = "&";
                        break;

                    case PythonOperator.BitwiseOr:
                        opstr = "|";
                        break;

                    case PythonOperator.Subtract:
                        opstr = "-";
                        break;

                    case PythonOperator.Multiply:
                        opstr = "*";
                        break;

                    case PythonOperator.TrueDivide:
                        opstr = "/";
                        break;

                    case PythonOperator.Mod:
                        opstr = "%";
                        break;

                    case PythonOperator.Xor:
                        opstr = "^";
                        break;

                    case PythonOperator.LeftShift:
                        opstr = "<<";
                        break;

                    case PythonOperator.RightShift:
                        opstr = ">>";
                        break;

                    case PythonOperator.LessThan:
                        opstr = "<";
                        break;

                    case PythonOperator.LessThanOrEqual:
                        opstr = "<=";
                        break;

                    case PythonOperator.GreaterThan:
                        opstr = ">";
                        break;

                    case PythonOperator.GreaterThanOrEqual:
                        opstr = ">=";
                        break;

                    case PythonOperator.Equal:
                        opstr = "==";
                        break;

                    case PythonOperator.NotEqual:
                        opstr = "!=";
                        break;
                }

                text += opstr;

                text += Gen(node.Right);

                return text;
            }

            private string GenBreakStatement(BreakStatement node)
            {
                string text = string.Empty;

                return text;
            }

            /// <summary>
            /// Writes target(arg,arg) with commas and no spaces: the positional arguments, then the
            /// values of the keyword arguments in their order (their names are not written).
            /// </summary>
            private string GenCallExpression(CallExpression node)
            {
                string text = string.Empty;

                var args = node.Args;
                var target = node.Target;

                text += Gen(target);

                text += "(";

                for (int i = 0; i < args.Count; i++)
                {
                    if (i > 0)
                    {
                        text += ",";
                    }

                    var arg = args[i];

                    text += Gen(arg);
                }

                for (int i = 0; i < node.Kwargs.Count; i++)
                {
                    if (args.Count + i > 0)
                    {
                        text += ",";
                    }

                    text += Gen(node.Kwargs[i].Expression);
                }

                text += ")";


                return text;
            }

            /// <summary>
            /// Writes public and the class name, then the body between braces. When the class has a
            /// docstring, a GetDocumentation member is written with the docstring text placed
            /// directly between its braces.
            /// </summary>
            private string GenClassDefinition(ClassDefinition node)
            {
                string text = string.Empty;

                string doc = node.Documentation;
                string body = Gen(node.Body);
                var bases = node.Bases;
                string name = node.Name;

                text += string.Format("public {0}\n", name);

                text += "{\n";

                if (doc != null)
                {
                    text += string.Format("string GetDocumentation() {{ {0} }}\n", doc);
                }

                text += body;

                text += "}\n";

                return text;
            }

            /// <summary>
            /// Unlike the walker, strings get ordinary double quotes rather than the verbatim @
            /// form, and the value's type is not kept.
            /// </summary>
            private string GenConstantExpression(ConstantExpression node)
            {
                string text = string.Empty;

                object value = node.Value;
                Type type = value.GetType();

                if (type == typeof(string))
                {
                    text += "\"" + value + "\"";
                }
                else
                {
                    text += value;
                }

                return text;
            }

            private string GenContinueStatement(ContinueStatement node)
            {
                string text = string.Empty;

                return text;
            }

            private string GenExpressionStatement(ExpressionStatement node)
            {
                string text = string.Empty;

                return text;
            }

            /// <summary>
            /// Writes using plus the module name from GenModuleName, which keeps only the first
            /// part, so from a.b import c gives using a;.
            /// </summary>
            private string GenFromImportStatement(FromImportStatement node)
            {
                string text = "using ";

                string sname = node.Names[0];

                string name = node.Names[0];

                var asnames = node.AsNames;

                var root = node.Root;


                text += Gen(root);

                text += ";\n";

                return text;
            }

            private string GenForStatement(ForStatement node)
            {
                string text = string.Empty;

                return text;
            }

            private string GenGlobalStatement(GlobalStatement node)
            {
                string text = string.Empty;

                return text;
            }

            /// <summary>
            /// Each test becomes its own if block with the test text joined directly to if. An else
            /// block, when present, is appended after the last test's block.
            /// </summary>
            private string GenIfStatement(IfStatement node)
            {
                string text = string.Empty;

                var tests = node.Tests;

                foreach (var item in tests)
                {
                    var ntest = Gen(item.Test);
                    var nbody = Gen(item.Body);

                    text += "if" + Gen(item.Test) + "\n";
                    text += "{\n";
                    text += Gen(item.Body);
                    text += "}\n";
                }

                if (node.ElseStatement != null)
                {
                    text += "else\n";
                    text += "{\n";
                    text += Gen(node.ElseStatement);
                    text += "}\n";
                }

                return text;
            }

            private string GenIndexExpression(IndexExpression node)
            {
                string text = string.Empty;

                return text;
            }

            private string GenLambdaExpression(LambdaExpression node)
            {
                string text = string.Empty;

                return text;
            }

            private string GenListComp(ListComprehension node)
            {
                string text = string.Empty;

                return text;
            }

            /// <summary>
            /// Builds public object name(params) with self dropped and the body placed unindented
            /// between braces. A comma is written only after a parameter has already been written,
            /// so a leading self leaves no stray comma.
            /// </summary>
            private string GenFunctionDefinition(FunctionDefinition node)
            {
                string text = string.Empty;

                bool bComma = false;
                text = text + "public object " + node.Name + "(";

                var fParams = node.Parameters;

                foreach (var item in fParams)
                {
                    if (bComma)
                    {
                        text += ",";
                    }

                    var pitem = item;
                    var pname = pitem.Name;

                    if (pname == "self") continue;

                    text += Gen(pitem);
                    bComma = true;
                }

                text += ")\n{\n";

                text += Gen(node.Body);

                text += "}\n";

                return text;
            }

            /// <summary>
            /// [1, 2] becomes new List&lt;object&gt;() { 1,2 }.
            /// </summary>
            private string GenListExpression(ListExpression node)
            {
                string text = string.Empty;

                text += "new List<object>() { ";

                var items = node.Items;

                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0)
                    {
                        text += ",";
                    }

                    var item = items[i];

                    text += Gen(item);
                }

                text += " }";

                return text;
            }

            private string GenMemberExpression(MemberExpression node)
            {
                string text = Gen(node.Target);

                text += ".";

                text += node.Name;

                return text;
            }

            /// <summary>
            /// Keeps only the first name of a dotted module path.
            /// </summary>
            private string GenModuleName(ModuleName node)
            {
                string text = string.Empty;

                var x = node.Names;

                text += x[0];

                return text;
            }

            private string GenNameExpression(NameExpression node)
            {
                string text = node.Name;

                return text;
            }

            private string GenOrExpression(OrExpression node)
            {
                string text = string.Empty;

                return text;
            }

            /// <summary>
            /// *args and **kwargs parameters yield empty text; only plain parameters give their
            /// name.
            /// </summary>
            private string GenParameter(IronPython.Compiler.Ast.Parameter node)
            {
                string text = string.Empty;

                if (!node.IsList && !node.IsDictionary)
                {
                    string name = node.Name;
                    text = name;
                }

                return text;
            }

            /// <summary>
            /// Wraps the inner text without the spaces the walker adds, giving (a+b).
            /// </summary>
            private string GenParenthesisExpression(ParenthesisExpression node)
            {
                string text = string.Empty;

                text += "(";
                text += Gen(node.Expression);
                text += ")";

                return text;
            }

            private string GenReturnStatement(ReturnStatement node)
            {
                string text = "return ";
                text += Gen(node.Expression);
                text += ";\n";

                return text;
            }

            /// <summary>
            /// Concatenates the statements' text in order, with no indentation and no split between
            /// Main code and members.
            /// </summary>
            private string GenSuiteStatement(SuiteStatement node)
            {
                string text = string.Empty;

                foreach (var stmt in node.Statements)
                {
                    var ntext = Gen(stmt);

                    text += ntext;
                }

                return text;
            }

            private string GenWhileStatement(WhileStatement node)
            {
                string text = string.Empty;

                return text;
            }



            /// <summary>
            /// Dispatches on the node's runtime type to the matching Gen method. Types listed with
            /// an empty branch yield empty text, and anything not listed, including null, yields
            /// the text error. ClassDefinition and FunctionDefinition are tested before
            /// ScopeStatement, their IronPython base class, so they reach their own generators.
            /// </summary>
            private string Gen(Node node)
            {
                string text = string.Empty;

                if (node is AndExpression)
                {
                    text = GenAndExpression(node as AndExpression);
                }
                else if (node is AssertStatement)
                {

                }
                else if (node is AssignmentStatement)
                {
                    text = GenAssignmentStatement(node as AssignmentStatement);
                }
                else if (node is AugmentedAssignStatement)
                {

                }
                else if (node is BinaryExpression)
                {
                    text = GenBinaryExpression(node as BinaryExpression);
                }
                else if (node is BreakStatement)
                {
                    text = GenBreakStatement(node as BreakStatement);
                }
                else if (node is CallExpression)
                {
                    text = GenCallExpression(node as CallExpression);
                }
                else if (node is ClassDefinition)
                {
                    text = GenClassDefinition(node as ClassDefinition);
                }
                else if (node is ConstantExpression)
                {
                    text = GenConstantExpression(node as ConstantExpression);
                }
                else if (node is ContinueStatement)
                {
                    text = GenContinueStatement(node as ContinueStatement);
                }
                else if (node is DelStatement)
                {

                }
                else if (node is DictionaryExpression)
                {

                }
                else if (node is ErrorExpression)
                {

                }
                else if (node is ExpressionStatement)
                {
                    text = GenExpressionStatement(node as ExpressionStatement);
                }
                else if (node is ForStatement)
                {
                    text = GenForStatement(node as ForStatement);
                }
                else if (node is FromImportStatement)
                {
                    text = GenFromImportStatement(node as FromImportStatement);
                }
                else if (node is FunctionDefinition)
                {
                    text = GenFunctionDefinition(node as FunctionDefinition);
                }
                else if (node is GeneratorExpression)
                {

                }
                else if (node is GlobalStatement)
                {
                    text = GenGlobalStatement(node as GlobalStatement);
                }
                else if (node is IfStatement)
                {
                    text = GenIfStatement(node as IfStatement);
                }
                else if (node is ImportStatement)
                {

                }
                else if (node is IndexExpression)
                {
                    text = GenIndexExpression(node as IndexExpression);
                }
                else if (node is LambdaExpression)
                {
                    text = GenLambdaExpression(node as LambdaExpression);
                }
                else if (node is ListComprehension)
                {
                    text = GenListComp(node as ListComprehension);
                }
                else if (node is ListExpression)
                {
                    text = GenListExpression(node as ListExpression);
                }
                else if (node is MemberExpression)
                {
                    text = GenMemberExpression(node as MemberExpression);
                }
                else if (node is ModuleName)
                {
                    text = GenModuleName(node as ModuleName);
                }
                else if (node is NameExpression)
                {
                    text = GenNameExpression(node as NameExpression);
                }
                else if (node is OrExpression)
                {
                    text = GenOrExpression(node as OrExpression);
                }
                else if (node is IronPython.Compiler.Ast.Parameter)
                {
                    text = GenParameter(node as IronPython.Compiler.Ast.Parameter);
                }
                else if (node is ParenthesisExpression)
                {
                    text = GenParenthesisExpression(node as ParenthesisExpression);
                }
                else if (node is RaiseStatement)
                {

                }
                else if (node is ReturnStatement)
                {
                    text = GenReturnStatement(node as ReturnStatement);
                }
                else if (node is ScopeStatement)
                {

                }
                else if (node is SliceExpression)
                {

                }
                else if (node is SuiteStatement)
                {
                    text = GenSuiteStatement(node as SuiteStatement);
                }
                else if (node is TryStatement)
                {

                }
                else if (node is TupleExpression)
                {

                }
                else if (node is UnaryExpression)
                {

                }
                else if (node is WhileStatement)
                {
                    text = GenWhileStatement(node as WhileStatement);
                }
                else if (node is YieldExpression)
                {

                }
                else
                {
                    text = "error";
                }

                return text;
            }

            /// <summary>
            /// One stack entry: the generated text, the inferred C# type (null when unknown) and
            /// the nesting level in force when it was pushed. Type is settable so
            /// PostWalk(AssignmentStatement) can copy the value's type onto the target.
            /// </summary>
            class CNode
            {
                public CNode(Node node, string text, int level)
                {
                    Node = node;
                    Text = text;
                    Level = level;
                }

                public CNode(Node node, string text, Type type, int level)
                {
                    Node = node;
                    Text = text;
                    Type = type;
                    Level = level;
                }

                public string Text { get; set; }
                public Type Type { get; set; }

                public int Level { get; set; }
                public Node Node { get; set; }

            }


            /// <summary>
            /// Stack of fragments that also tracks the class and def nesting level and stamps it on
            /// every entry it creates.
            /// </summary>
            class CNodeStack : Stack<CNode>
            {
                /// <summary>
                /// Zero outside any class or def. The definition handlers call IncLevel and
                /// DecLevel in pairs, so the level returns to zero after each top-level definition.
                /// </summary>
                private int level;

                private List<string> mainList = new List<string>();

                public void IncLevel()
                {
                    level += 1;
                }

                public void DecLevel()
                {
                    level -= 1;
                }

                public void Push(Node node, string text)
                {
                    Push(new CNode(node, text, level));
                }

                public void Push(Node node, string text, Type type)
                {
                    Push(new CNode(node, text, type, level));
                }

                /// <summary>
                /// Pops cnt entries and inserts each one at the front, so the list comes back in
                /// push order: entries pushed a, b, c return [a, b, c]. Asking for more entries
                /// than the stack holds makes Stack.Pop throw InvalidOperationException.
                /// </summary>
                public List<string> GetPopList(int cnt)
                {
                    List<string> list = new List<string>();

                    for (int i = 0; i < cnt; i++)
                    {
                        var x = Pop();

                        list.Insert(0, x.Text);
                    }

                    return list;
                }

                /// <summary>
                /// Like GetPopList, but routes each popped entry by its level: level 0 goes to
                /// mainList and any other level to the returned list, both kept in push order.
                /// </summary>
                public List<string> GetPopListMain(int cnt, out List<string> mainList)
                {
                    List<string> list = new List<string>();

                    mainList = new List<string>();

                    for (int i = 0; i < cnt; i++)
                    {
                        var x = Pop();

                        if (x.Level == 0)
                        {
                            mainList.Insert(0, x.Text);
                        }
                        else
                        {
                            list.Insert(0, x.Text);
                        }
                    }

                    return list;
                }
            }

        }
    }
}
