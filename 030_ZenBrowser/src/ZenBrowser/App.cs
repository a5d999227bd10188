/*
 * Starts the WPF application as a single instance. Run returns 0 at once if another instance is
 * found; otherwise it sets up the services and the application context, then runs the WPF message
 * loop. OnStartup passes the command line to the context as one string. Once options are loaded, a
 * splash is shown if the options allow it, and it is closed when the main window is completed.
 * Either path ends by calling SplashClosed on the context.
 */
using System;
using System.IO;
using System.Reflection;
using Zenlelio.Micro.AIM;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Util;
using Zenlelio.Micro.Win32;

namespace ZenBrowser
{
	public partial class App : System.Windows.Application 
	{
        /// <summary>
        /// Holds the arguments joined by single spaces, or null when none were given.
        /// </summary>
        private string commandLine;
        /// <summary>
        /// Set only when the ShowSplashScreen option is on, and cleared again by
        /// DisposeSplashScreen.
        /// </summary>
        private SplashScreen splash;

        #region Construction

        private App()
        {
            // allows the current process to set the foreground window when its input queue is empty
            API.AllowSetForegroundWindow(-1);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns 0 without showing anything when another instance is already running; otherwise
        /// returns the exit code of the WPF loop.
        /// </summary>
        private int Run()
        {
            IsAppRunning isrunning = new IsAppRunning(typeof(App).Assembly.GetName().Name, false);
            if (isrunning.AppRunning())
                return 0;

            ZenBrowserServices.Initialize();

            ZenBrowserApplicationContext zisApplication = ZenBrowserApplicationContext.Current;

            // after the settings were loaded, splash can be executed
            zisApplication.OptionsLoaded += new EventHandler(zisApplication_OptionsLoaded);

            // The context is initialized with the directory and assembly name of the running
            // executable, and with this application object.
            string path = Path.GetDirectoryName(this.GetType().Assembly.Location) ;
            zisApplication.Initialize(path, this.GetType().Assembly.GetName().Name, this);
            
            // Blocks until the application shuts down; the splash is then closed in case it never
            // received the close request.
            int result = base.Run();
            DisposeSplashScreen();

            return result;
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Add common exception handler
            ZisApplication.Current.CatchUnhandledExceptions();

            // For arguments a and b the loop yields "a b"; the null check keeps a space out of the
            // front of the string.
            commandLine = null;
            if (e.Args.Length > 0) 
            {
                foreach(String arg in e.Args)
                {
                    if (commandLine != null)
                        commandLine += " ";
                    commandLine += arg;
                }
            }

            ZenBrowserApplicationContext zisApp = ZenBrowserApplicationContext.Current;
            zisApp.CommandLine = commandLine;

        }

        /// <summary>
        /// Closing twice is harmless, because the field is cleared after the first close.
        /// </summary>
        internal void DisposeSplashScreen()
        {
            // dispose splash
            if(splash != null)
            {
                splash.Close();
                splash = null;
            }
        }

        void zisApplication_OptionsLoaded(object sender, EventArgs e)
        {
            // The option defaults to true when it is not set.
            if (ZenBrowserApplicationContext.Current.Options.GetOption("ShowSplashScreen", true))
            {
                // The splash is closed only when the main window reports that it is complete.
                ZenBrowserApplicationContext.Current.MainWindowCompleted +=new EventHandler(zisApplication_MainWindowCompleted);
                splash = new SplashScreen();
                splash.Show();
            }
            else
            {
                // Without a splash, SplashClosed is reported at once, which is the same call the
                // splash path makes after the splash has closed.
                ZenBrowserApplicationContext.Current?.SplashClosed();
            }
        }

        void zisApplication_MainWindowCompleted(object sender, EventArgs e)
        {
            // Closed is hooked before CloseSplash, so SplashClosed is raised by the close that
            // CloseSplash starts.
            splash.Closed += new EventHandler(splash_Closed);
            splash.CloseSplash();
        }

        void splash_Closed(object sender, EventArgs e)
        {
            ZenBrowserApplicationContext.Current?.SplashClosed();
        }

        
        #endregion // Implementation
	}
}
