using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.UI.Configuration;

namespace Tests.Application
{
    /// <summary>
    /// The ZEN program's start without its window (ApplicationStartup, as App runs it): the services and
    /// plug-in registry, the edition that the licence leaves, the application object with the device
    /// manager, the application modules, the extensions. In an application domain of its own, as
    /// ExperimentRunTests: the start sets the process's singletons.
    /// </summary>
    public class ZenApplicationStartTests
    {
        [Fact]
        public void WithEveryLicenceRefusedTheStartEnablesZenLiteWithDevicesAndInitializesTheExtensions()
        {
            AppDomain domain = AppDomain.CreateDomain("ZenApplicationStartTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                ((StartRun)domain.CreateInstanceAndUnwrap(typeof(StartRun).Assembly.FullName, typeof(StartRun).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public sealed class StartRun : MarshalByRefObject
    {
        public void Run()
        {
            // Mono throws the first load error of the library's WPF-derived types on the first read
            // of its types only (later reads give all types), where .NET gives a ReflectionTypeLoadException.
            try
            {
                typeof(ApplicationStartup).Module.GetTypes();
            }
            catch (TypeLoadException)
            {
            }
            catch (System.IO.FileNotFoundException)
            {
            }

            // ZEN.exe, the entry assembly of the program's process, names the program and its folder (which holds the
            // library); the test host's entry assembly is the runner.
            ApplicationEnvironment.ProgramPath = AppDomain.CurrentDomain.BaseDirectory;
            ApplicationEnvironment.ProgramName = "ZEN";
            AssemblyAttributeReflector.Instance.RegisterPlugInType(typeof(RecordingModule));
            var startup = new ApplicationStartup();
            startup.Start(null);
            try
            {
                // The plug-in registry reads the program folder through the services that the start sets:
                // the TIFF-based codecs and the Analysis Wizard's steps are found.
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ome.tiff");
                Tests.Misc.ZenBrowserStartTests.ZenBrowserProcess.WriteOmeTiff(path, 4, 2, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                // ZEN's document area opens it by its file type (the pool's service) and makes it current.
                var document = Assert.IsType<ImageDocument>(DocumentContainerArea.Instance.Open(path).Document);
                Assert.Equal(4, document.Bounds.SizeX);

                // The document area is the open documents service: what goes through the manager lands in ZEN's area.
                Assert.Same(document, OpenDocumentsManager.Instance.TryFindItemByFileName(path));
                var table = new TableDocument();
                OpenDocumentsManager.Instance.AddDocument(table);
                Assert.Same(table, DocumentContainerArea.Instance.CurrentDocument);
                OpenDocumentsManager.Instance.CurrentDocument = document;
                var scaling = new Zenlelio.Micro.Document.Scaling();
                Zenlelio.Micro.Document.ScalingManager.AssignScalingToCurrentDocument(scaling);
                Assert.Same(scaling, document.Metadata.Scaling);
                File.Delete(path);
                Assert.NotEmpty(AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(Zenlelio.Micro.Reflection.AnalysisWizardStepAttribute)));

                // The application modules, each created through the registry and run before the user interface.
                string[] modules = startup.Modules.Select(module => module.GetType().Name).OrderBy(name => name, StringComparer.Ordinal).ToArray();
                Assert.Equal(new[] { "AssayBuilderCommandHandlers", "LaserModuleApplicationPlugIn", "RecordingModule", "SoftKeysCommandHandler", "ZenWrapperLM" }, modules);
                Assert.Equal(new[] { "InitializeBeforeUI" }, RecordingModule.Calls);

                Assert.IsType<ZENLiteApplication>(ApplicationTypeManager.Instance.EnabledApplication);
                Assert.Equal(ZENProductID.lite, ZENLicensor.LicensedProduct);
                Assert.Same(startup.Context, ApplicationContext.Current);
                Assert.True(ApplicationContext.Current.IsInitialized);
                Assert.True(ApplicationContext.Current.IsDeviceManagerAvailable);
                Assert.Equal("Zenlelio.Micro.Components.Cameras.CameraSubHardwareManager", ApplicationContext.Current.DeviceManagerProfile.SubHardwareManagers);

                // The ImageJ extensions can't be created under Mono (their constructor names a WPF
                // control) and are left out here.
                string[] extensions = startup.Extensions.Select(extension => extension.GetType().Name).ToArray();
                Assert.Contains("AnalysisModule", extensions);
                Assert.Contains("DataModule", extensions);
                UIToolArea leftToolArea = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
                foreach (string tab in startup.Edition.AvailableLeftToolAreaTabs)
                {
                    Assert.True(leftToolArea.Items.Contains(tab), tab);
                }

                // DataModule's tab (user interface stage) and AnalysisModule's wizard in the edition's Analysis tab.
                Assert.True(leftToolArea.Items.Contains("Data"));
                Assert.True(leftToolArea.Items["Analysis"].Items["AnalysisToolGroup2"].Items.Contains("Analysis Wizard"));

                // ImageJ's function tree and options page need a ZEN licence: refused, so they stay closed.
                Assert.False(ZENLicensor.Instance.IsEnabledZEN);

                // Once the main window shows, the modules initialize with the user interface.
                startup.FinishInitialization();
                Assert.Equal(new[] { "InitializeBeforeUI", "InitializeWithUI" }, RecordingModule.Calls);

                // The assay builder's four commands answer through their class bindings: unavailable, its licences are
                // refused. (The test compiles without WPF: the query is made through reflection.)
                foreach (string name in new[] { "ASSAYBuilderStartOnly", "ASSAYBuilderProtocolDevelopment", "ASSAYBuilderSendImage", "ASSAYBuilderView" })
                {
                    object command = typeof(ExtendedCommands).GetField(name).GetValue(null);
                    object query = Activator.CreateInstance(command.GetType().Assembly.GetType("System.Windows.Input.CanExecuteRoutedEventArgs"), BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { command, null }, null);
                    typeof(ApplicationCommandManager).GetMethod("CanInvokeRoutedCommand").Invoke(null, new[] { null, query });
                    Assert.True((bool)query.GetType().GetProperty("Handled").GetValue(query), name);
                    Assert.False((bool)query.GetType().GetProperty("CanExecute").GetValue(query), name);
                }

                // A soft key of the stand runs the command assigned to it; one whose command can't run is reported.
                SoftKeyExecutable key = SoftKeysManager.Instance.Executables[0];
                key.Name = "Key 1";
                key.Command = "NoSuchCommand";
                SoftKeysManager.Instance.ExecuteSoftKey(key);
                Assert.Equal(1, SoftKeyWarnings());

                // The scripting API's names in the macro editor's code completion; with the macro licence refused,
                // nothing is registered for macros (the running object table, which only Windows has, isn't reached).
                var names = (IDictionary)typeof(Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule).GetField("objects", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Assert.True(names.Contains("Zen"));
                Assert.False(ZENLicensor.Instance.IsEnabledMacroEnvironment);
                Assert.Same(startup.Modules.OfType<ZenWrapperLM>().Single(), ZenWrapperLM.Instance);
            }
            finally
            {
                Assert.True(startup.Exit());
            }

            Assert.Null(ApplicationContext.Current);
            Assert.Null(ApplicationTypeManager.Instance.EnabledApplication);

            // Closing: the modules close their user interface part while the edition is still enabled, then run
            // their last step; the soft keys no longer run and their assignments are saved.
            Assert.Equal(new[] { "InitializeBeforeUI", "InitializeWithUI", "UnitializeWithUI (edition enabled)", "UnitializeAfterUI" }, RecordingModule.Calls);
            SoftKeysManager.Instance.ExecuteSoftKey(SoftKeysManager.Instance.Executables[0]);
            Assert.Equal(1, SoftKeyWarnings());
            string saved = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), "SoftKeys.xml");
            Assert.Equal("NoSuchCommand", (string)System.Xml.Linq.XElement.Load(saved).Elements("SoftKey").First().Attribute("Command"));
            File.Delete(saved);
        }

        private static int SoftKeyWarnings()
        {
            return LocalEventLog.Instance.UserInformationItems.Count(item => item.Message == "The soft key 'Key 1' couldn't be executed!");
        }
    }

    /// <summary>
    /// Records which of its hooks the start ran, and whether the edition was still enabled at closing.
    /// </summary>
    [PlugIn(typeof(IApplicationModule), RegisterManually = true)]
    public sealed class RecordingModule : ApplicationModule
    {
        public static readonly List<string> Calls = new List<string>();

        public override void InitializeBeforeUI() => Calls.Add("InitializeBeforeUI");

        public override void InitializeWithUI() => Calls.Add("InitializeWithUI");

        public override void UnitializeWithUI() => Calls.Add("UnitializeWithUI" + (ApplicationTypeManager.Instance.EnabledApplication == null ? "" : " (edition enabled)"));

        public override void UnitializeAfterUI() => Calls.Add("UnitializeAfterUI" + (ApplicationTypeManager.Instance.EnabledApplication == null ? "" : " (edition enabled)"));
    }
}
