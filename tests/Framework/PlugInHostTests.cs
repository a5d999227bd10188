/*
 * Declares a contract interface, a plug-in class registered manually under it, and a host whose
 * list field is marked as that contract's plug-in host. The test registers the plug-in, fills the
 * host, then empties it again.
 */
using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro.Reflection;

namespace Tests.Framework
{
    public interface IPlugInHostTestContract
    {
    }

    [PlugIn(typeof(IPlugInHostTestContract), RegisterManually = true)]
    public class PlugInHostTestPlugIn : IPlugInHostTestContract
    {
    }

    public class PlugInHostTestHost
    {
        [PlugInHost(typeof(IPlugInHostTestContract))]
        public List<IPlugInHostTestContract> PlugIns;
    }

    /// <summary>
    /// Plug-in hosts: a member marked [PlugInHost] is filled with the registered plug-ins of its contract.
    /// </summary>
    public class PlugInHostTests
    {
        [Fact]
        public void AHostListGetsOneInstanceOfTheRegisteredPlugInAndLosesItAgain()
        {
            AssemblyAttributeReflector.Instance.RegisterPlugInType(typeof(PlugInHostTestPlugIn));
            var host = new PlugInHostTestHost();

            // Initializing the host fills its marked list with one instance of each registered
            // plug-in of the contract.
            AssemblyAttributeReflector.Instance.InitializePlugIns(host);

            Assert.NotNull(host.PlugIns);
            Assert.IsType<PlugInHostTestPlugIn>(Assert.Single(host.PlugIns));

            // After uninitializing, the list still exists but holds no plug-ins.
            AssemblyAttributeReflector.Instance.UninitializePlugIns(host);
            Assert.Empty(host.PlugIns);
        }
    }
}
