using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Clipboard access of the views: XML storages and table cells as text, and data objects that
    /// another program may hold the clipboard against.
    /// </summary>
    public static class ClipboardHelper
    {
        /// <summary>
        /// The clipboard text as an XML storage; null when the clipboard holds no text or the text
        /// is no XML.
        /// </summary>
        public static XStorage GetXml()
        {
            string text = GetText();
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return XStorage.Parse(text.Trim()) as XStorage;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Puts the text on the clipboard.
        /// </summary>
        public static void AddText(string text)
        {
            Clipboard.SetText(text ?? string.Empty);
        }

        /// <summary>
        /// Puts the data object on the clipboard (kept after the program ends when copy is true).
        /// Returns false when the clipboard can't be opened, e.g. because another program holds it.
        /// </summary>
        public static bool SetDataObject(object data, bool copy)
        {
            try
            {
                Clipboard.SetDataObject(data, copy);
                return true;
            }
            catch (ExternalException)
            {
                return false;
            }
        }

        /// <summary>
        /// The clipboard text as table cells: one array a line, cells split at tabs (the form that
        /// tables and spreadsheets copy). A closing line break adds no row. Null when the clipboard
        /// holds no text.
        /// </summary>
        public static List<string[]> ParseClipboardData()
        {
            string text = GetText();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int count = lines.Length;
            if (count > 0 && lines[count - 1].Length == 0)
            {
                count--;
            }

            var rows = new List<string[]>(count);
            for (int i = 0; i < count; i++)
            {
                rows.Add(lines[i].Split('\t'));
            }

            return rows;
        }

        private static string GetText()
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText() : null;
            }
            catch (ExternalException)
            {
                return null;
            }
        }
    }
}
