/*
 * Starts the AIM application context against a temporary folder holding a copy of the shipped
 * UIConfiguration.xml, then checks the window creators and commands it sets up. Initialize is
 * reached by reflection with the folder, the program name and a WPF application object. After the
 * registered creators are checked, each is swapped for a RecordingCreator, and all of them share
 * one list. Every configured command is then executed through the context, and the order of
 * command keys and of window requests is compared with fixed lists. The context is uninitialized
 * and the folder deleted whatever the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Xunit;
using Zenlelio.Micro.AIM;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI.Configuration;

namespace Tests.Aim
{
    /// <summary>
    /// The AIM imaging program's start (025_ZenlelioMicroAIM/AIM/App.cs) up to its window creators and commands,
    /// with the UI configuration that the program ships.
    /// </summary>
    public class AimApplicationStartTests
    {
        /// <summary>
        /// Takes the place of a registered creator, whose window can't open here, and records what it is asked for.
        /// </summary>
        internal class RecordingCreator : IZisWindowCreator
        {
            /// <summary>
            /// Shared by every recording creator in the test, so it collects window requests across
            /// all of them in the order they happen.
            /// </summary>
            private readonly List<string> requested;

            public RecordingCreator(string instanceType, List<string> requested)
            {
                InstanceType = instanceType;
                this.requested = requested;
            }

            public string InstanceType { get; }

            public object CreateInstance(DataSourceProvider dataSourceProvider)
            {
                requested.Add(InstanceType);
                // Only the request matters to the test, so no window object is returned.
                return null;
            }
        }

        [Fact]
        public void TheStartRegistersEachWindowCreatorAndEachShippedCommandReachesTheContext()
        {
            // A GUID-named folder per run keeps the copied configuration apart from the build
            // output and from other runs.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aim", "UIConfiguration.xml"), Path.Combine(folder, "UIConfiguration.xml"));
            // The WPF application object (PresentationFramework's stand-in here), whose types the tests don't compile against.
            Type applicationType = Type.GetType("System.Windows.Application, PresentationFramework", true);
            // WPF allows only one Application object per application domain, so an existing
            // Current is reused and a new one is made only when none exists yet.
            object parent = applicationType.GetProperty("Current").GetValue(null) ?? Activator.CreateInstance(applicationType);
            AIMApplicationContext context = AIMApplicationContext.Current;
            try
            {
                typeof(AIMApplicationContext).GetMethod("Initialize", new[] { typeof(string), typeof(string), applicationType })
                    .Invoke(context, new[] { folder, "AIM", parent });

                Dictionary<string, IZisWindowCreator> creators = context.ServiceDistributor.windowCreatorByName;
                // Ordinal sorting keeps the comparison independent of culture; the expected names
                // are listed in ordinal order.
                Assert.Equal(new[] { "AboutWindow", "CountrateWindow", "CustomizeWindow", "DyeDatabaseDialog", "FileExportDialog",
                    "ImageDocumentWindow", "MacroWindow", "MessageBox", "OverlayCoordinateLabelDialog", "RemainingOperations",
                    "SimpleInput", "StartUpWindow", "TimedMessageBox", "VSTAMacroWindow" }, creators.Keys.OrderBy(k => k, StringComparer.Ordinal));
                foreach (KeyValuePair<string, IZisWindowCreator> creator in creators)
                    Assert.Equal(creator.Key, creator.Value.InstanceType);

                var requested = new List<string>();
                // ToList copies the creators first, because unregistering and registering change
                // the dictionary being walked.
                foreach (IZisWindowCreator creator in creators.Values.ToList())
                {
                    context.ServiceDistributor.UnregisterWindowCreator(creator);
                    context.ServiceDistributor.RegisterWindowCreator(new RecordingCreator(creator.InstanceType, requested));
                }

                var routedCommands = (IDictionary)typeof(ZisApplicationContext).GetProperty("RoutedCommands").GetValue(context);
                var keys = new List<string>();
                foreach (UICommand command in context.UIConfiguration.Commands)
                {
                    // Every command in the configuration must have a routed command registered
                    // under its key before it is executed.
                    Assert.NotNull(routedCommands[command.Key]);
                    bool handled = false;
                    context.DoExecuteCommand(command.Key, ref handled);
                    Assert.True(handled, command.Key);
                    keys.Add(command.Key);
                }

                // All six shipped commands must be handled, and the keys are expected in the order
                // the configuration lists them.
                Assert.Equal(new[] { "ApplicationExit", "Macro", "ToolsVSTAIDE", "ToolsManageMacros", "Customize", "HelpAbout" }, keys);
                // Six commands yield only four window requests, in this order.
                Assert.Equal(new[] { "MacroWindow", "VSTAMacroWindow", "CustomizeWindow", "AboutWindow" }, requested);
            }
            finally
            {
                context.Uninitialize();
                Directory.Delete(folder, true);
            }
        }
    }
}
