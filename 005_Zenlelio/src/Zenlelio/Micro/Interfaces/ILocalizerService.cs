/*
 * Localization service: lists available cultures, adds string resources by URI or file and removes
 * files per culture, and looks strings up by name, culture or group, each lookup taking a default
 * value.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Zenlelio.Micro.Interfaces
{
    public interface ILocalizerService : IService
    {
        ReadOnlyCollection<CultureInfo> AvailableCultures { get; }
        void AddStringResource(CultureInfo culture, Uri uri);
        void AddStringResourceFile(CultureInfo cultureInfo, string resourceFile);
        void RemoveStringResourceFile(CultureInfo cultureInfo, string resourceFile);
        string GetString(string name, string defaultValue);
        string GetString(string name, CultureInfo culture, string defaultValue);
        string GetGroupedString(string group, string name, string defaultValue);
    }
}
