/*
 * Represents themes as keyed ResourceDictionaries and exposes single brush colors in them for
 * editing. ZisThemeElement looks up its theme by key in ZisApplication.Current.Themes on every get
 * and set, so it works against whatever dictionary that theme holds at the time. ZisTheme hands
 * its dictionary to ZisApplication.Current.SetApplicationResources when it is applied.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media;

using Zenlelio.Micro.Core;
using System.Windows.Markup;

using Zenlelio.Micro.Base;

namespace Zenlelio.Micro.App
{
    public class ZisThemeElement
    {
        private string name;
        /// <summary>
        /// Key of the owning theme in ZisApplication.Current.Themes; name is the resource key
        /// inside that theme's dictionary.
        /// </summary>
        private string theme;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Color Color
        {
            get
            {
                // Black is returned when the theme is not registered, when the resource key is
                // absent, or when the entry is not a SolidColorBrush.
                if (!ZisApplication.Current.Themes.Contains(theme))
                    return Colors.Black;
                if (!ZisApplication.Current.Themes[theme].ResourceDictionary.Contains(name))
                    return Colors.Black;

                SolidColorBrush c = ZisApplication.Current.Themes[theme].ResourceDictionary[name] as SolidColorBrush;
                if (c == null)
                    return Colors.Black;

                return c.Color;
            }
            set
            {
                // Writes only to an existing key in a registered theme. The old entry is removed
                // and a new SolidColorBrush is added under the same name, whatever type the old
                // entry had.
                if (!ZisApplication.Current.Themes.Contains(theme))
                    return;
                if (!ZisApplication.Current.Themes[theme].ResourceDictionary.Contains(name))
                    return;

                SolidColorBrush color = new SolidColorBrush(value);
                ZisApplication.Current.Themes[theme].ResourceDictionary.Remove(name);
                ZisApplication.Current.Themes[theme].ResourceDictionary.Add(name, color);

            }
        }

        public ZisThemeElement(string theme, string name)
        {
            this.name = name;
            this.theme = theme;
        }

      
    }

    public class ZisTheme
    {
        private string key;
        private string name;
        private string location;
        private ResourceDictionary resourceDictionary;
        private ObservableCollection<ZisThemeElement> editableElements = new ObservableCollection<ZisThemeElement>();

        public ObservableCollection<ZisThemeElement > EditableElements
        {
            get { return editableElements; }
            set { editableElements = value; }
        }

        public ResourceDictionary ResourceDictionary
        {
            get { return resourceDictionary; }
            set
            {
                resourceDictionary  = value;
            }
        }

        internal void SetApplicationResources(ResourceDictionary resources)
        {
            if (resources == null)
            {
                // A null argument means this theme's own dictionary; ThemeCollection uses this to
                // apply a newly current theme.
                resources = ResourceDictionary;
            }

           ZisApplication.Current.SetApplicationResources(resources);
        }

        public ZisTheme(string key, ResourceDictionary resourceDictionary)
        {
            this.key = key;
            this.resourceDictionary = resourceDictionary;
        }

        public override string ToString()
        {
            // This value is the key that ThemeCollection files the theme under.
            return key;
        }

        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        public string Name
        {
            get
            {
                // Falls back to the key while no name has been set. The setter assigns both
                // fields, so setting Name also changes what ToString returns.
                if (string.IsNullOrEmpty(name))
                {
                    return key;
                }
                return name;
            }
            set
            {
                name = value;
                key = value;
            }
        }
    }
}
