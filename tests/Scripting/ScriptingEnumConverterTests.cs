/*
 * Checks by reflection that every scripting enumeration value survives conversion to the core
 * enumeration and back. Each ToBaseEnum overload is paired with the ToScriptingEnum overload that
 * returns its parameter type, and values that come back different or throw are named in one
 * failure list.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Tests.Scripting
{
    /// <summary>
    /// Scripts hand their Zen-prefixed enumeration values to the core through the converter, which
    /// maps them by member name only.
    /// </summary>
    public class ScriptingEnumConverterTests
    {
        [Fact]
        public void EveryScriptingValueReachesTheCoreAndComesBackUnchanged()
        {
            var methods = typeof(GeneratedScriptingEnumConverter).GetMethods(BindingFlags.Public | BindingFlags.Static);
            // Single throws if no ToScriptingEnum overload returns the type, or if more than one
            // does, which fails the test before any value is tried.
            var failures = (from toBase in methods.Where(m => m.Name == "ToBaseEnum")
                            let zenType = toBase.GetParameters()[0].ParameterType
                            let toZen = methods.Single(m => m.Name == "ToScriptingEnum" && m.ReturnType == zenType)
                            from object value in Enum.GetValues(zenType)
                            where !RoundTrips(toBase, toZen, value)
                            select zenType.Name + "." + value).ToList();

            Assert.Empty(failures);
        }

        private static bool RoundTrips(MethodInfo toBase, MethodInfo toZen, object value)
        {
            try
            {
                return Equals(toZen.Invoke(null, new[] { toBase.Invoke(null, new[] { value }) }), value);
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }
    }
}
