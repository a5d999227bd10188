using System;
using System.IO;
using Zenlelio.Micro.AIM;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Util;
using Zenlelio.Micro.Win32;

namespace AIM
{
    /// <summary>
    /// The imaging program: starts AIMApplicationContext, shows the splash while the main window
    /// (StartupUri) is built, and hands the command line to the context. The context uninitializes
    /// itself on the application's Exit event.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private string commandLine;
        private SplashScreen splash;

        private App()
        {
            // allows the current process to set the foreground window when its input queue is empty
            API.AllowSetForegroundWindow(-1);
        }

        private int Run()
        {
            // Only one copy may run; a second start returns 0 without initializing anything.
            IsAppRunning isrunning = new IsAppRunning(typeof(App).Assembly.GetName().Name, false);
            if (isrunning.AppRunning())
                return 0;

            AIMApplicationContext aimApplication = AIMApplicationContext.Current;

            // after the settings were loaded, splash can be executed
            aimApplication.OptionsLoaded += new EventHandler(aimApplication_OptionsLoaded);

            string path = Path.GetDirectoryName(this.GetType().Assembly.Location);
            aimApplication.Initialize(path, this.GetType().Assembly.GetName().Name, this);

            int result = base.Run();
            DisposeSplashScreen();

            return result;
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            ZisApplication.Current.CatchUnhandledExceptions();

            // Arguments joined with single spaces; null when there are none.
            commandLine = null;
            foreach (string arg in e.Args)
            {
                if (commandLine != null)
                    commandLine += " ";
                commandLine += arg;
            }

            AIMApplicationContext.Current.CommandLine = commandLine;
        }

        internal void DisposeSplashScreen()
        {
            if (splash != null)
            {
                splash.Close();
                splash = null;
            }
        }

        void aimApplication_OptionsLoaded(object sender, EventArgs e)
        {
            // The splash is shown unless "ShowSplashScreen" is set to false; without it the
            // context connects the AIM root in MainWindowInitialized.
            if (AIMApplicationContext.Current.Options.GetOption("ShowSplashScreen", true))
            {
                AIMApplicationContext.Current.MainWindowCompleted += new EventHandler(aimApplication_MainWindowCompleted);
                splash = new SplashScreen();
                splash.Show();
            }
        }

        void aimApplication_MainWindowCompleted(object sender, EventArgs e)
        {
            // Subscribe before CloseSplash so the Closed event cannot be missed.
            splash.Closed += new EventHandler(splash_Closed);
            splash.CloseSplash();
        }

        void splash_Closed(object sender, EventArgs e)
        {
            AIMApplicationContext.Current.SplashClosed();
        }
    }
}
