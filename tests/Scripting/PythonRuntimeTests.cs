using System;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Scripting;

namespace Tests.Scripting
{
    /// <summary>
    /// The IronPython host that runs macros (PythonRuntime): its start-up text hands the scripting API
    /// over as Zen, a macro works with the API's classes, and a failing macro reports its line.
    /// </summary>
    public class PythonRuntimeTests
    {
        static PythonRuntime NewRuntime()
        {
            // The host loads every type of the library; Mono, which has no WPF, throws the first type
            // load error on the module's first GetTypes only (later calls give all types), where .NET
            // gives a ReflectionTypeLoadException that IronPython handles.
            try
            {
                typeof(PythonRuntime).Module.GetTypes();
            }
            catch (TypeLoadException)
            {
            }
            catch (System.IO.FileNotFoundException)
            {
            }

            return new PythonRuntime();
        }

        [Fact]
        public void AMacroMakesAnImageThroughTheScriptingApi()
        {
            var runtime = NewRuntime();

            var error = runtime.Execute("image = ZenImage(40, 20)\nwidth = image.Bounds.SizeX\nhasZen = Zen is not None\n");

            Assert.Null(error);
            Assert.IsType<ZenImage>(runtime.Scope.GetVariable<object>("image"));
            Assert.Equal(40, runtime.Scope.GetVariable<int>("width"));
            Assert.True(runtime.Scope.GetVariable<bool>("hasZen"));
        }

        [Fact]
        public void AFailingMacroReportsTheLineOfItsError()
        {
            var error = NewRuntime().Execute("a = 1\nb = a + undefinedName\n");

            Assert.NotNull(error);
            Assert.Equal(2, error.Line);
            Assert.Contains("undefinedName", error.Message);
        }
    }
}
