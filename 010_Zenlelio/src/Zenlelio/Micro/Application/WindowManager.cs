namespace Zenlelio.Micro.Application
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Hands out the application's windows by the key of their <see cref="WindowAttribute"/> and shows
    /// them as that attribute says (as a dialog when it is modal). A window that does not allow
    /// multiple instances is created once and handed out again until it is closed.
    /// </summary>
    public static class WindowManager
    {
        private static readonly Dictionary<string, Window> openWindows = new Dictionary<string, Window>(StringComparer.Ordinal);

        /// <summary>
        /// Gets the window registered under <paramref name="key"/>; null when no window has that key.
        /// </summary>
        public static Window GetWindow(string key)
        {
            TypeInformation typeInformation;
            return GetWindow(key, out typeInformation);
        }

        /// <summary>
        /// Gets the window registered under <paramref name="key"/> together with the type information
        /// of its registration, which <see cref="Show(Window, TypeInformation)"/> takes back.
        /// </summary>
        public static Window GetWindow(string key, out TypeInformation typeInformation)
        {
            typeInformation = null;
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            typeInformation = AssemblyAttributeReflector.Instance.TypeInformationFromAttributeKey(typeof(WindowAttribute), key);
            if (typeInformation == null)
            {
                return null;
            }

            bool single = !AllowsMultipleInstances(typeInformation);
            Window window;
            if (single && openWindows.TryGetValue(key, out window))
            {
                return window;
            }

            window = typeInformation.CreateInstance() as Window;
            if (window != null && single)
            {
                openWindows[key] = window;
                window.Closed += (sender, e) => openWindows.Remove(key);
            }

            return window;
        }

        /// <summary>
        /// Shows the window registered under <paramref name="key"/>.
        /// </summary>
        public static void Show(string key)
        {
            TypeInformation typeInformation;
            Window window = GetWindow(key, out typeInformation);
            Show(window, typeInformation);
        }

        /// <summary>
        /// Shows the window registered under <paramref name="key"/>.
        /// </summary>
        public static void ShowWindow(string key)
        {
            Show(key);
        }

        /// <summary>
        /// Shows a window got from <see cref="GetWindow(string, out TypeInformation)"/>: modal windows
        /// as a dialog, the others beside the main window. A window already shown is brought to front.
        /// </summary>
        public static void Show(Window window, TypeInformation typeInformation)
        {
            if (window == null)
            {
                return;
            }

            if (window.IsVisible)
            {
                window.Activate();
                return;
            }

            System.Windows.Application application = System.Windows.Application.Current;
            if (window.Owner == null && application != null && application.MainWindow != null && application.MainWindow != window && application.MainWindow.IsLoaded)
            {
                window.Owner = application.MainWindow;
            }

            WindowAttribute attribute = typeInformation == null ? null : typeInformation.Attribute as WindowAttribute;
            if (attribute != null && attribute.Modal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        private static bool AllowsMultipleInstances(TypeInformation typeInformation)
        {
            WindowAttribute attribute = typeInformation.Attribute as WindowAttribute;
            return attribute != null && attribute.AllowMultipleInstances;
        }
    }
}
