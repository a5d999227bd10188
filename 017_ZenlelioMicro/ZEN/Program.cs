/*
 * The entry point of the ZEN program: runs the application (App, in the library), which starts
 * the application object, the edition and the extensions and shows the main window.
 */
using System;

namespace Zenlelio.Micro.Application
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            return new App().Run();
        }
    }
}
