using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using CyriTix;
using CyriTix.Codecs;
using Xunit;
using ZenBrowser;
using Zenlelio.Micro;
using Zenlelio.Micro.AIM;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Util;
using IZisWindowCreator = Zenlelio.Micro.Interface.IZisWindowCreator;
using Options = Zenlelio.Micro.App.Options;

namespace Tests.Misc
{
    /// <summary>
    /// ZenBrowser's start: a second copy stops at once, the options decide whether the splash is shown, the
    /// shipped UI configuration names only commands that the program serves, and the services that the start
    /// sets let the OME-TIFF codec open its files.
    /// </summary>
    public class ZenBrowserStartTests
    {
        [Fact]
        public void ASecondCopyOfTheSameApplicationFindsTheFirstRunning()
        {
            string name = "ZenBrowserTest_" + Guid.NewGuid().ToString("N");

            Assert.False(new IsAppRunning(name, false).AppRunning());
            Assert.True(new IsAppRunning(name, false).AppRunning());
        }

        [Fact]
        public void TheUserOptionWinsOverTheProgramOptionAndMissingFilesGiveTheDefault()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string program = Path.Combine(folder, "Options.xml");
                string user = Path.Combine(folder, "User", "Options.xml");
                File.WriteAllText(program, "<Options><ShowSplashScreen>false</ShowSplashScreen><UIConfigurationFile>ZenBrowser.xml</UIConfigurationFile></Options>");
                Directory.CreateDirectory(Path.GetDirectoryName(user));
                File.WriteAllText(user, "<Options><ShowSplashScreen>true</ShowSplashScreen></Options>");

                var options = new Options();
                options.Load(Path.Combine(folder, "LocalOptions.xml"), program, user);

                Assert.True(options.GetOption("ShowSplashScreen", false));
                Assert.Equal("ZenBrowser.xml", options.GetOption("UIConfigurationFile", "UIConfiguration.xml"));
                Assert.False(options.GetOption("RestoreToolWindows", false));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AChangedZoomIsSavedToTheUserFileAndReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                string program = Path.Combine(folder, "Options.xml");
                string user = Path.Combine(folder, "Profiles", "Default", "Options.xml");

                var options = new Options();
                options.Load(null, program, user);
                Assert.Equal(1.0, options.WorkspaceZoom);
                options.WorkspaceZoom = 1.25;
                options.SaveUserOptions();

                var reloaded = new Options();
                reloaded.Load(null, program, user);
                Assert.Equal(1.25, reloaded.WorkspaceZoom);
                Assert.False(File.Exists(program));
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// ZenBrowser's context, initialized with the shipped ZenBrowser.xml as App.Run initializes it: each command of
        /// the file is bound and reaches the context's handler (in an application domain of its own: the context is
        /// the process's one application object).
        /// </summary>
        [Fact]
        public void EachShippedCommandReachesTheContextsHandler()
        {
            AppDomain domain = AppDomain.CreateDomain("ZenBrowserContext", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var run = (ContextRun)domain.CreateInstanceAndUnwrap(typeof(ContextRun).Assembly.FullName, typeof(ContextRun).FullName);
                string[] handled = run.ExecuteEachCommand();
                Assert.Equal(new[] { "ApplicationExit", "HelpAbout", "WindowClose", "WindowCloseAll" }, handled.Take(4).OrderBy(key => key));
                // HelpAbout asks for the About window's creator.
                Assert.Equal("AboutWindow", handled[4]);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public sealed class ContextRun : MarshalByRefObject
        {
            public string[] ExecuteEachCommand()
            {
                string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenBrowser.xml"), Path.Combine(folder, "ZenBrowser.xml"));
                // The WPF application object (PresentationFramework's stand-in here), whose types the tests don't compile against.
                Type applicationType = Type.GetType("System.Windows.Application, PresentationFramework", true);
                object parent = applicationType.GetProperty("Current").GetValue(null) ?? Activator.CreateInstance(applicationType);
                ZenBrowserApplicationContext context = ZenBrowserApplicationContext.Current;
                try
                {
                    typeof(ZenBrowserApplicationContext).GetMethod("Initialize", new[] { typeof(string), typeof(string), applicationType })
                        .Invoke(context, new[] { folder, "ZenBrowser", parent });
                    var requested = new List<string>();
                    foreach (IZisWindowCreator creator in context.ServiceDistributor.windowCreatorByName.Values.ToList())
                    {
                        context.ServiceDistributor.UnregisterWindowCreator(creator);
                        context.ServiceDistributor.RegisterWindowCreator(new Tests.Aim.AimApplicationStartTests.RecordingCreator(creator.InstanceType, requested));
                    }

                    var routedCommands = (System.Collections.IDictionary)typeof(Zenlelio.Micro.App.ZisApplicationContext).GetProperty("RoutedCommands").GetValue(context);
                    var keys = new List<string>();
                    foreach (UICommand command in context.UIConfiguration.Commands)
                    {
                        Assert.NotNull(routedCommands[command.Key]);
                        bool handled = false;
                        context.DoExecuteCommand(command.Key, ref handled);
                        Assert.True(handled, command.Key);
                        keys.Add(command.Key);
                    }

                    return keys.Concat(requested).ToArray();
                }
                finally
                {
                    context.Uninitialize();
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// The file ships beside the program, where ZisApplicationContext.InitializeCore loads it.
        /// </summary>
        [Fact]
        public void TheShippedConfigurationNamesOnlyCommandsThatTheContextServes()
        {
            // Read in an application domain of its own: the reader's first compile under Mono fails on a WPF-bound
            // type, and that failure would stay with the types of later tests.
            AppDomain domain = AppDomain.CreateDomain("ZenBrowserStartTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            string[][] configuration;
            try
            {
                var reader = (ConfigurationReader)domain.CreateInstanceAndUnwrap(typeof(ConfigurationReader).Assembly.FullName, typeof(ConfigurationReader).FullName);
                configuration = reader.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenBrowser.xml"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            string[] commands = configuration[0], menu = configuration[1];

            // The keys that the contexts bind and serve (EachShippedCommandReachesTheContextsHandler runs them):
            // ApplicationExit in ZisApplicationContext.RegisterCommands, the others in
            // ZenBrowserApplicationContext.RegisterCommands.
            Assert.Equal(new[] { "ApplicationExit", "HelpAbout", "WindowClose", "WindowCloseAll" }, commands.OrderBy(key => key));

            // Every leaf of the menu is a separator or one of the commands.
            Assert.NotEmpty(menu);
            Assert.All(menu, item => Assert.True(item.StartsWith("Separator") || commands.Contains(item), item));

            // DocumentControl builds every document's panes from the "Image" template.
            Assert.NotEmpty(configuration[2]);
        }

        [Fact]
        public void AnOmeTiffOpensOnceTheStartHasSetItsServicesAndNotWithout()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ome.tiff");
            try
            {
                ZenBrowserProcess.Start();
                ZenBrowserProcess.WriteOmeTiff(path, 4, 2, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

                // Opened through the codec that the file type pool names for it.
                var document = new ImageDocument();
                document.Open(path, new ImageOpeningOptions());
                Assert.Equal(PixelType.Gray8, document.PixelType);
                Assert.Equal(4, document.Bounds.SizeX);
                Assert.Equal(2, document.Bounds.SizeY);

                // Without the start's services (the fallback provider) the codec finds no class factory.
                ApplicationServiceProvider.ClearServiceProvider();
                var codec = (ImageCodec)Activator.CreateInstance(typeof(ImageDocument).Assembly.GetType("CyriTix.Codecs.OmeTiffImageCodec", true), true);
                var failure = Assert.Throws<ApplicationException>(() => new ImageDocument().Open(path, new ImageOpeningOptions { Codec = codec }));
                Assert.Equal("Did not get ClassFactoryService.", failure.Message);
            }
            finally
            {
                ApplicationServiceProvider.ClearServiceProvider();
                File.Delete(path);
            }
        }

        [Fact]
        public void WithoutADocumentAreaTheOpenDocumentsStayInTheManagersOwnList()
        {
            try
            {
                // ZenBrowser registers no open documents service: the manager keeps its own list.
                ZenBrowserProcess.Start();
                var document = new ImageDocument();
                OpenDocumentsManager.Instance.AddDocument(document);
                Assert.Contains(document, OpenDocumentsManager.Instance.OpenDocuments);
                OpenDocumentsManager.Instance.RemoveDocument(document);
                Assert.Empty(OpenDocumentsManager.Instance.OpenDocuments);
            }
            finally
            {
                ApplicationServiceProvider.ClearServiceProvider();
            }
        }

        public class ConfigurationReader : MarshalByRefObject
        {
            public string[][] Read(string file)
            {
                return ZenBrowserProcess.ReadConfiguration(file);
            }
        }

        /// <summary>
        /// What the program's process does and reads.
        /// </summary>
        internal static class ZenBrowserProcess
        {
            /// <summary>
            /// The command keys, the commands that the menu's leaves name (their Command, else their key) and the
            /// panes of the "Image" template. The sections are read the way UIConfiguration.Initialize reads them;
            /// the menu as plain nodes (menu items are WPF elements).
            /// </summary>
            public static string[][] ReadConfiguration(string file)
            {
                // ConfigNode's reader names the application (for a node's Module attribute); Mono throws the first
                // load error of that WPF-bound type when it compiles the reader, unless the type was read before.
                try
                {
                    RuntimeHelpers.RunClassConstructor(typeof(ConfigNode).Assembly.GetType("Zenlelio.Micro.App.ZisApplication", true).TypeHandle);
                }
                catch (TypeLoadException)
                {
                }

                var node = new ConfigNode();
                node.MergeFile(file);
                var configuration = new UIConfiguration();
                configuration.Commands.Initialize(node.OpenChildNode("Commands", true));
                configuration.DocumentWindowTemplates.Initialize(node.OpenChildNode("DocumentWindowTemplates", true));
                return new[]
                {
                    configuration.Commands.Select(command => command.Key).ToArray(),
                    MenuLeaves(node.OpenChildNode("Menu/Items", true)).Select(leaf => leaf.GetStringValue("Command") ?? leaf.Key).ToArray(),
                    configuration.DocumentWindowTemplates["Image"].Panes.Select(pane => pane.Key).ToArray(),
                };
            }

            private static IEnumerable<ConfigNode> MenuLeaves(ConfigNode items)
            {
                foreach (ConfigNode item in items.ChildNodes)
                {
                    ConfigNode children = item.OpenChildNode("Items", true);
                    foreach (ConfigNode leaf in children == null ? new[] { item } : MenuLeaves(children))
                        yield return leaf;
                }
            }

            public static void Start()
            {
                try
                {
                    // ZenBrowser.exe, the entry assembly of the program's process, names it; the test host has none.
                    ApplicationEnvironment.ProgramName = "ZenBrowser";
                }
                catch (InvalidOperationException)
                {
                    // named already
                }
                ZenBrowserServices.Initialize();
                if (ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>() == null)
                {
                    // The library's attribute scan runs once a process, over the program folder of the environment
                    // of the time: an earlier test ran it under the fallback environment (no library in its
                    // folders). It runs again over the library's folder, as in the program, for a new container.
                    Tests.Codecs.OmeTiffImageCodecTests.ScanTheLibraryFolderAgain();
                    ZenBrowserServices.Initialize();
                }
            }

            /// <summary>
            /// Through the TIFF opener that OMETIFFImgWriter takes from the class factory service, with the
            /// OME-XML description on the first page as that writer puts it (the writer itself needs WPF bitmaps).
            /// </summary>
            public static void WriteOmeTiff(string path, int width, int height, byte[] pixels)
            {
                ILibTiffWrite file = ApplicationServiceProvider.Instance.GetService<IClassFactoryService>().CreateLibTiff().TIFFOpen(path, "w", true);
                string ome = string.Format(
                    "<OME xmlns=\"http://www.openmicroscopy.org/Schemas/OME/2016-06\"><Image ID=\"Image:0\">"
                    + "<Pixels ID=\"Pixels:0\" DimensionOrder=\"XYCZT\" Type=\"uint8\" SizeX=\"{0}\" SizeY=\"{1}\" SizeZ=\"1\" SizeC=\"1\" SizeT=\"1\">"
                    + "<Channel ID=\"Channel:0:0\" SamplesPerPixel=\"1\" /><TiffData /></Pixels></Image></OME>", width, height);
                file.SetField(270, new object[] { Encoding.UTF8.GetBytes(ome) });
                file.SetField(256, width);
                file.SetField(257, height);
                file.SetField(258, 8);
                file.SetField(277, 1);
                file.SetField(262, 1);
                file.SetField(278, height);
                file.WriteEncodedStrip(0, pixels, pixels.Length);
                file.WriteDirectory();
                file.Close();
            }

        }
    }
}
