/*
 * Keeps two observable lists of named colors: a fixed set of seven built-in colors, and a user
 * list that is read from the application profile when the table is built. Load walks the "Colors"
 * child of the stored node and turns each child's "Color" text back into a Color with the type
 * converter. Save does the reverse: it writes one child per user color with the color's string
 * form and name, and hands the node to the profile under the same section and key that Load reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.App
{
    /// <summary>
    /// Describes a color.
    /// </summary>
    public class ColorInformation
    {
        Color color;
        public Color Color { get { return color; } }

        string name;
        public string Name { get { return name; } }

        public ColorInformation(Color color, string name)
        {
            this.color = color;
            this.name = name;
        }
    }


    /// <summary>
    /// Manages the color table.
    /// </summary>
    public class ColorTable
    {
        /// <summary>
        /// Filled once in the constructor; nothing here adds to or removes from it later.
        /// </summary>
        ObservableCollection<ColorInformation> predefinedColors = new ObservableCollection<ColorInformation>();
        public ObservableCollection<ColorInformation> PredefinedColors { get { return predefinedColors; } }

        /// <summary>
        /// Only this list is persisted; callers change it and then call Save to store it.
        /// </summary>
        ObservableCollection<ColorInformation> userDefinedColors = new ObservableCollection<ColorInformation>();
        public ObservableCollection<ColorInformation> UserDefinedColors { get { return userDefinedColors; } }


        public ColorTable()
        {
            predefinedColors.Add(new ColorInformation(Colors.Red, "Red"));
            predefinedColors.Add(new ColorInformation(Colors.Green, "Green"));
            predefinedColors.Add(new ColorInformation(Colors.Blue, "Blue"));
            predefinedColors.Add(new ColorInformation(Colors.Yellow, "Yellow"));
            predefinedColors.Add(new ColorInformation(Colors.Cyan, "Cyan"));
            predefinedColors.Add(new ColorInformation(Colors.Magenta, "Magenta"));
            predefinedColors.Add(new ColorInformation(Colors.White, "White"));

            Load();
        }



        private void Load()
        {
            // A null result or a node without children means no user colors were stored, and the
            // list stays empty.
            ConfigNode node = ObbevikApplication.Current.Profile.GetConfigNode("ColorTable", "UserDefinedColors", null);

            if (node == null || node.NodeCount < 1)
                return;

            ConfigNode colorNode = node.ChildNodes["Colors"];
            if (colorNode == null || colorNode.ChildNodes == null)
                return;

            foreach (ConfigNode child in colorNode.ChildNodes)
            {
                string colorString = child.GetStringValue("Color");

                // Children without a color string are skipped, so a stored name without a color is
                // dropped.
                if (String.IsNullOrEmpty(colorString))
                    continue;

                TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));
                if (converter == null)
                    continue;

                // The string must be in a form the Color converter accepts, such as the #AARRGGBB
                // text that Color.ToString writes in Save.
                Color color = (Color)converter.ConvertFromString(colorString);

                string name = child.GetStringValue("Name");
                userDefinedColors.Add(new ColorInformation(color, name));
            }
        }

        public void Save()
        {
            ConfigNode node = new ConfigNode();
            node.Key = "Colors";

            ConfigNode child;
            foreach (ColorInformation info in userDefinedColors)
            {
                child = new ConfigNode();
                // Stored as text so Load can parse it back with the Color type converter.
                child.SetValue("Color", info.Color.ToString());
                child.SetValue("Name", info.Name);
                node.AddChildNode(child);
            }

            ObbevikApplication.Current.Profile.Set("ColorTable", "UserDefinedColors", node);
        }
    }
}
