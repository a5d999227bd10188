using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Gives the localized texts of the application: looks names up through the
    /// <see cref="ILocalizerService"/> registered with the <see cref="ApplicationServiceProvider"/>
    /// (per-culture string files), in the <see cref="CurrentUICulture"/>. Without a registered
    /// service, a lookup answers with the default value, or with the name where none is given.
    /// </summary>
    public sealed class Localizer
    {
        private static readonly Localizer instance = new Localizer();

        private static CultureInfo currentUICulture;

        private Localizer()
        {
        }

        /// <summary>
        /// Gets the localizer of the application.
        /// </summary>
        public static Localizer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets or sets the culture that texts are looked up in; setting it also sets the UI culture
        /// of the calling thread and of new threads. Until set, it is the UI culture of the calling
        /// thread.
        /// </summary>
        public static CultureInfo CurrentUICulture
        {
            get
            {
                return currentUICulture ?? CultureInfo.CurrentUICulture;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                currentUICulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }

        /// <summary>
        /// Gets the cultures that texts are available in; only the invariant culture without a
        /// localizer service.
        /// </summary>
        public ReadOnlyCollection<CultureInfo> AvailableCultures
        {
            get
            {
                ILocalizerService service = Service;
                return service != null ? service.AvailableCultures : new ReadOnlyCollection<CultureInfo>(new[] { CultureInfo.InvariantCulture });
            }
        }

        private static ILocalizerService Service
        {
            get
            {
                IApplicationServiceProvider provider = ApplicationServiceProvider.Instance;
                return provider != null ? provider.TryGetService<ILocalizerService>() : null;
            }
        }

        /// <summary>
        /// Returns the text of the given name in the current UI culture, or the default value.
        /// </summary>
        public string GetString(string name, string defaultValue = null)
        {
            return GetString(name, CurrentUICulture, defaultValue);
        }

        /// <summary>
        /// Returns the text of the given name in the given culture, or the default value.
        /// </summary>
        public string GetString(string name, CultureInfo culture, string defaultValue)
        {
            ILocalizerService service = Service;
            if (service == null)
            {
                return defaultValue ?? name;
            }

            return service.GetString(name, culture ?? CurrentUICulture, defaultValue);
        }

        /// <summary>
        /// Returns the text of the given name within the given group ("Group_Name"), or the default
        /// value.
        /// </summary>
        public string GetGroupedString(string group, string name, string defaultValue = null)
        {
            ILocalizerService service = Service;
            if (service == null)
            {
                return defaultValue ?? name;
            }

            return service.GetGroupedString(group, name, defaultValue);
        }

        /// <summary>
        /// Returns the text of the given name, or the default value, formatted with the given
        /// arguments in the current UI culture.
        /// </summary>
        public string GetStringFormat(string name, string defaultValue, params object[] args)
        {
            string format = GetString(name, defaultValue);
            if (format == null || args == null || args.Length == 0)
            {
                return format;
            }

            return string.Format(CurrentUICulture, format, args);
        }

        /// <summary>
        /// Adds a string file to the texts of the given culture.
        /// </summary>
        public void AddStringResourceFile(CultureInfo cultureInfo, string resourceFile)
        {
            GetRequiredService().AddStringResourceFile(cultureInfo, resourceFile);
        }

        /// <summary>
        /// Removes a string file from the texts of the given culture.
        /// </summary>
        public void RemoveStringResourceFile(CultureInfo cultureInfo, string resourceFile)
        {
            GetRequiredService().RemoveStringResourceFile(cultureInfo, resourceFile);
        }

        private static ILocalizerService GetRequiredService()
        {
            ILocalizerService service = Service;
            if (service == null)
            {
                throw new InvalidOperationException("Localizer_InitializationIncomplete");
            }

            return service;
        }
    }
}
