using System;
using System.IO;
using Xunit;
using Zenlelio.Micro.Util;
using Options = Zenlelio.Micro.App.Options;

namespace Tests.Misc
{
    /// <summary>
    /// ZenBrowser's start: a second copy stops at once, and the options decide whether the splash is shown.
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
    }
}
