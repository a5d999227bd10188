/*
 * Starts the service application with Shutdown as its shutdown callback and adds a tray icon that
 * is given the same callback. Main then passes Application.Run to the service application, which
 * starts the message loop. Shutdown announces itself in a balloon tip, waits, uninitializes the
 * service and then the tray, and then ends the message loop.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Zenlelio.Micro.Service;

namespace ZENService
{
    public static class Program
    {
        /// <summary>
        /// The application runs with an system tray item which allows some interactions.
        /// </summary>
        private static SystemTrayHelper systemTray;

        /// <summary>
        /// Entry Application for ZENService.
        /// </summary>
        [STAThread]
        public static void Main()
		{
            // This comes first because the tray setup below reads ApplicationKey from the
            // initialized instance.
            ZenServiceApplication.Instance.Initialize(Assembly.GetExecutingAssembly(), "ZEN", Shutdown);

            // Setup system tray icon and balloon tip.
            systemTray = new SystemTrayHelper();
            systemTray.Initialize(ZenServiceApplication.Instance.ApplicationKey, Shutdown);
            ZenServiceApplication.Instance.Run(Application.Run);
        }

        /// <summary>
        /// Shutdowns the application by exiting the threads.
        /// </summary>
        public static void Shutdown()
        {
            systemTray.ShowBalloonTip(int.MaxValue, "ZEN Service", string.Format("{0} Application Service is shutting down...", ZenServiceApplication.Instance.ApplicationKey), ToolTipIcon.Info);
            // Blocks the calling thread for two seconds, so the balloon stays on screen before
            // teardown starts.
            Thread.Sleep(2000);
            ZenServiceApplication.Instance.Uninitialize();
            systemTray.Uninitialize();

            // Called last, after the service and the tray are uninitialized, so the message loop
            // ends only when teardown is finished.
            Application.Exit();
        }
    }
}
