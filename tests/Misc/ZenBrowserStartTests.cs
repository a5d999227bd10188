using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using CyriTix;
using CyriTix.Codecs;
using Xunit;
using ZenBrowser;
using Zenlelio.Micro;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Util;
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
        /// The file ships beside the program, where ZisApplicationContext.InitializeCore loads it.
        /// </summary>
        [Fact]
        public void TheShippedConfigurationNamesOnlyCommandsThatTheContextServes()
        {
            AppDomain domain = AppDomain.CreateDomain("ZenBrowserStartTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var process = (ZenBrowserProcess)domain.CreateInstanceAndUnwrap(typeof(ZenBrowserProcess).Assembly.FullName, typeof(ZenBrowserProcess).FullName);
                string[][] configuration = process.ReadConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenBrowser.xml"));
                string[] commands = configuration[0], menu = configuration[1];

                // The keys that the contexts bind and serve (the contexts themselves need WPF to load):
                // ApplicationExit in ZisApplicationContext.RegisterCommands, the others in
                // ZenBrowserApplicationContext.RegisterCommands.
                Assert.Equal(new[] { "ApplicationExit", "HelpAbout", "WindowClose", "WindowCloseAll" }, commands.OrderBy(key => key));

                // Every leaf of the menu is a separator or one of the commands.
                Assert.NotEmpty(menu);
                Assert.All(menu, item => Assert.True(item.StartsWith("Separator") || commands.Contains(item), item));

                // DocumentControl builds every document's panes from the "Image" template.
                Assert.NotEmpty(configuration[2]);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// In an application domain of its own, as the program's process: the services are set once a process.
        /// </summary>
        [Fact]
        public void AnOmeTiffOpensOnlyOnceTheStartHasSetItsServices()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ome.tiff");
            AppDomain domain = AppDomain.CreateDomain("ZenBrowserStartTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var process = (ZenBrowserProcess)domain.CreateInstanceAndUnwrap(typeof(ZenBrowserProcess).Assembly.FullName, typeof(ZenBrowserProcess).FullName);
                byte[] pixels = { 1, 2, 3, 4, 5, 6, 7, 8 };

                // Before the start's services (the fallback provider) the codec finds no class factory.
                Assert.Equal("Did not get ClassFactoryService.", process.OpenBeforeTheStart(path));

                process.Start();
                process.WriteOmeTiff(path, 4, 2, pixels);
                Assert.Equal(new object[] { PixelType.Gray8, 4, 2, pixels }, process.Open(path));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(path);
            }
        }

        public class ZenBrowserProcess : MarshalByRefObject
        {
            // ZenBrowser.exe is the entry assembly of the program's process, which names it.
            public ZenBrowserProcess()
            {
                ApplicationEnvironment.ProgramName = "ZenBrowser";
            }

            // The codec as ImageDocument creates it for the file type (the file type pool loads display types
            // that this test host lacks).
            private static ImageDocument OpenDocument(string path)
            {
                var codec = (ImageCodec)Activator.CreateInstance(typeof(ImageDocument).Assembly.GetType("CyriTix.Codecs.OmeTiffImageCodec", true), true);
                var document = new ImageDocument();
                document.Open(path, new ImageOpeningOptions { Codec = codec });
                return document;
            }

            public string OpenBeforeTheStart(string path)
            {
                File.WriteAllBytes(path, new byte[0]);
                try
                {
                    OpenDocument(path);
                    return null;
                }
                catch (ApplicationException e)
                {
                    return e.Message;
                }
            }

            /// <summary>
            /// The command keys, the commands that the menu's leaves name (their Command, else their key) and the
            /// panes of the "Image" template. The sections are read the way UIConfiguration.Initialize reads them;
            /// the menu as plain nodes (menu items are WPF elements).
            /// </summary>
            public string[][] ReadConfiguration(string file)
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

            public void Start()
            {
                ZenBrowserServices.Initialize();
            }

            /// <summary>
            /// Through the TIFF opener that OMETIFFImgWriter takes from the class factory service, with the
            /// OME-XML description on the first page as that writer puts it (the writer itself needs WPF bitmaps).
            /// </summary>
            public void WriteOmeTiff(string path, int width, int height, byte[] pixels)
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

            /// <summary>
            /// The pixel type, width, height and pixels (row after row) of the opened image.
            /// </summary>
            public object[] Open(string path)
            {
                ImageDocument document = OpenDocument(path);
                ImageSubBlock subBlock = document.SubBlocks.Single();
                int width = document.Bounds.SizeX, height = document.Bounds.SizeY;
                var read = new byte[subBlock.Stride * height];
                Marshal.Copy(subBlock.BeginImageDataAccess().GetPtr(), read, 0, read.Length);
                byte[] pixels = Enumerable.Range(0, height).SelectMany(row => read.Skip(row * subBlock.Stride).Take(width)).ToArray();
                return new object[] { document.PixelType, width, height, pixels };
            }
        }
    }
}
