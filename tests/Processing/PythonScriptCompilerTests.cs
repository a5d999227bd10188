/*
 * Parses Python snippets into a syntax tree with an IronPython engine, passes the tree to
 * Python2CSharpCompiler.Compile, and searches the generated C# text for expected fragments.
 * Spaces, and in one test line breaks too, are stripped first so that the checks do not depend on
 * formatting.
 */
using IronPython.Compiler;
using IronPython.Compiler.Ast;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting.Providers;
using Xunit;
using Zenlelio.Micro.Analyzing.Script;

namespace Tests.Processing
{
    /// <summary>
    /// The analysis script editor turns a Python script into C# through Python2CSharpCompiler,
    /// walking the syntax tree of the served IronPython.
    /// </summary>
    public class PythonScriptCompilerTests
    {
        private static PythonAst Parse(string text)
        {
            // Each parse creates a new engine and wraps the text as a statements snippet, with
            // errors discarded through ErrorSink.Null.
            var engine = Python.CreateEngine();
            var context = (IronPython.Runtime.PythonContext)HostingHelpers.GetLanguageContext(engine);
            var source = context.CreateSnippet(text, SourceCodeKind.Statements);
            var compilerContext = new Microsoft.Scripting.Runtime.CompilerContext(source, context.GetCompilerOptions(), ErrorSink.Null);
            using (var parser = Parser.CreateParser(compilerContext, new IronPython.Runtime.PythonOptions()))
            {
                return parser.ParseFile(false);
            }
        }

        [Fact]
        public void OperatorsAndCallArgumentsBecomeCSharp()
        {
            string code = Python2CSharpCompiler.Compile(Parse("x = a / b\ny = not x\nz = f(x, k=y)\n"));

            Assert.Contains("a/b", code.Replace(" ", string.Empty));
            Assert.Contains("!x", code.Replace(" ", string.Empty));
            // The keyword argument k=y is expected to come out as the positional argument y.
            Assert.Contains("f(x,y)", code.Replace(" ", string.Empty));
        }

        [Fact]
        public void ScriptMainHoldsItsInstanceMembersInAnInstanceClass()
        {
            string code = Python2CSharpCompiler.Compile(Parse("def f():\n    return 1\nf()\n"));

            Assert.Contains("public void Main()", code);
            // A top-level function must not force a static class, and Main must be an instance
            // method.
            Assert.DoesNotContain("static class", code);
        }

        [Fact]
        public void BareReturnBecomesReturnNullAndKeepsThePreviousStatement()
        {
            string code = Python2CSharpCompiler.Compile(Parse("def f():\n    g()\n    return\n"));

            // The bare return must become return null directly after g(), with the call before it
            // kept.
            Assert.Contains("g();returnnull;", code.Replace("\n", string.Empty).Replace(" ", string.Empty));
        }
    }
}
