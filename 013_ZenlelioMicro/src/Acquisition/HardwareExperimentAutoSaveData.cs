/*
 * Where and how an experiment saves its images on its own: whether auto save is on, the file name
 * and folder (optionally a sub folder per run), whether the image is closed when the run is
 * complete, and the single-file export with its folder, format and the dimensions that get a
 * folder of their own. The dimensions are kept as one string of "dimension:selected" entries
 * separated by ";" in their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Every setter goes through Set, so a change event is raised only when a value really differs;
    /// Clone, LoadFromXml and SaveToXml share the same nine element names, so a new setting must be
    /// added to both XML methods to survive a clone.
    /// </summary>
    public class HardwareExperimentAutoSaveData : BindableObject, IXPersistable, ICloneable
    {
        private bool isActivated;
        /// <summary>
        /// The string fields start as empty strings, so a fresh instance and one loaded without
        /// these elements both read back as empty rather than null.
        /// </summary>
        private string name = string.Empty;
        private string storageFolder = string.Empty;
        private bool isAutoSubFolder;
        private bool isClosedOnCompletion;
        private bool enableSingleFileSave;
        private string singleFileSaveDestinationFolder = string.Empty;
        private string singleFileSaveFormat = string.Empty;
        /// <summary>
        /// Holds the raw "dimension:selected" text; the property never converts it, callers use the
        /// two static methods to turn it into pairs and back.
        /// </summary>
        private string dimensionsForSeparateFolders = string.Empty;

        public bool IsActivated
        {
            get { return this.isActivated; }
            set { this.Set(ref this.isActivated, value, "IsActivated"); }
        }

        public string Name
        {
            get { return this.name; }
            set { this.Set(ref this.name, value, "Name"); }
        }

        public string StorageFolder
        {
            get { return this.storageFolder; }
            set { this.Set(ref this.storageFolder, value, "StorageFolder"); }
        }

        public bool IsAutoSubFolder
        {
            get { return this.isAutoSubFolder; }
            set { this.Set(ref this.isAutoSubFolder, value, "IsAutoSubFolder"); }
        }

        public bool IsClosedOnCompletion
        {
            get { return this.isClosedOnCompletion; }
            set { this.Set(ref this.isClosedOnCompletion, value, "IsClosedOnCompletion"); }
        }

        public bool EnableSingleFileSave
        {
            get { return this.enableSingleFileSave; }
            set { this.Set(ref this.enableSingleFileSave, value, "EnableSingleFileSave"); }
        }

        /// <summary>
        /// The folder single files are saved into while none is chosen: the application's image auto-save folder.
        /// </summary>
        public static string GetDefaultDirectoryForSingleFileSaveDestinationFolder()
        {
            return ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ImageAutoSave);
        }

        public string SingleFileSaveDestinationFolder
        {
            get { return this.singleFileSaveDestinationFolder; }
            set { this.Set(ref this.singleFileSaveDestinationFolder, value, "SingleFileSaveDestinationFolder"); }
        }

        public string SingleFileSaveFormat
        {
            get { return this.singleFileSaveFormat; }
            set { this.Set(ref this.singleFileSaveFormat, value, "SingleFileSaveFormat"); }
        }

        public string DimensionsForSeparateFolders
        {
            get { return this.dimensionsForSeparateFolders; }
            set { this.Set(ref this.dimensionsForSeparateFolders, value, "DimensionsForSeparateFolders"); }
        }

        /// <summary>
        /// Writes dimensions with their selection as "dimension:selected" entries separated by ";",
        /// e.g. "Channel:True;Time:False".
        /// </summary>
        public static string EnumerationToSeparateFoldersForDimensionsString(IEnumerable<Tuple<bool, ImageDimension>> dimensions)
        {
            // A null sequence gives an empty string, the same text an empty sequence produces
            // through Join, so both read back as no dimensions.
            if (dimensions == null)
            {
                return string.Empty;
            }

            // The tuple holds the flag first but each entry writes the dimension first: (true,
            // Channel) and (false, Time) become "Channel:True;Time:False", with the flag formatted
            // as True or False.
            return string.Join(";", dimensions.Select(d => string.Format("{0}:{1}", d.Item2, d.Item1)));
        }

        /// <summary>
        /// Reads the string written by EnumerationToSeparateFoldersForDimensionsString; entries
        /// that name no dimension are skipped, and an entry without selection counts as selected.
        /// </summary>
        public static IEnumerable<Tuple<bool, ImageDimension>> SeparateFoldersForDimensionsStringToEnumeration(string dimensions)
        {
            List<Tuple<bool, ImageDimension>> result = new List<Tuple<bool, ImageDimension>>();
            // Null, empty or blank text gives an empty list rather than null, so callers can
            // enumerate the result directly.
            if (string.IsNullOrWhiteSpace(dimensions))
            {
                return result;
            }

            // RemoveEmptyEntries drops doubled or trailing separators: "Channel:True;;Time:False;"
            // yields two entries; duplicate dimensions are kept in their order.
            foreach (string entry in dimensions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                ImageDimension dimension;
                // The name is trimmed and parsed case sensitively, so "channel:True" or an unknown
                // name is skipped without error; any part after the second, as in "Time:False:x",
                // is ignored.
                if (!Enum.TryParse(parts[0].Trim(), out dimension))
                {
                    continue;
                }

                // An entry with no colon, such as "Channel", keeps this default and counts as
                // selected.
                bool selected = true;
                // bool.TryParse accepts True or False in any case, but on failure it sets its out
                // value to false, which is why the next line restores true: "Time:maybe" is read
                // as selected.
                if ((parts.Length > 1) && !bool.TryParse(parts[1].Trim(), out selected))
                {
                    selected = true;
                }

                result.Add(new Tuple<bool, ImageDimension>(selected, dimension));
            }

            return result;
        }

        public object Clone()
        {
            // Copies by a round trip through a fresh storage: SaveToXml writes the fields, then
            // LoadFromXml reads them into the new instance through its setters.
            HardwareExperimentAutoSaveData clone = new HardwareExperimentAutoSaveData();
            XStorage st = new XStorage("AutoSave");
            this.SaveToXml(st);
            clone.LoadFromXml(st);
            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Each value goes through its property, so listeners get a change event for every
            // value that differs; an element missing from the storage falls back to false or an
            // empty string.
            this.IsActivated = st.GetElementValue("IsActivated", false);
            this.Name = st.GetElementValue("Name", string.Empty);
            this.StorageFolder = st.GetElementValue("StorageFolder", string.Empty);
            this.IsAutoSubFolder = st.GetElementValue("IsAutoSubFolder", false);
            this.IsClosedOnCompletion = st.GetElementValue("IsClosedOnCompletion", false);
            this.EnableSingleFileSave = st.GetElementValue("EnableSingleFileSave", false);
            this.SingleFileSaveDestinationFolder = st.GetElementValue("SingleFileSaveDestinationFolder", string.Empty);
            this.SingleFileSaveFormat = st.GetElementValue("SingleFileSaveFormat", string.Empty);
            this.DimensionsForSeparateFolders = st.GetElementValue("DimensionsForSeparateFolders", string.Empty);
        }

        public void SaveToXml(IXStorage st)
        {
            // Fields are written directly, so saving raises no events; these names must match the
            // ones read in LoadFromXml.
            st.SetElementValue("IsActivated", this.isActivated);
            st.SetElementValue("Name", this.name);
            st.SetElementValue("StorageFolder", this.storageFolder);
            st.SetElementValue("IsAutoSubFolder", this.isAutoSubFolder);
            st.SetElementValue("IsClosedOnCompletion", this.isClosedOnCompletion);
            st.SetElementValue("EnableSingleFileSave", this.enableSingleFileSave);
            st.SetElementValue("SingleFileSaveDestinationFolder", this.singleFileSaveDestinationFolder);
            st.SetElementValue("SingleFileSaveFormat", this.singleFileSaveFormat);
            st.SetElementValue("DimensionsForSeparateFolders", this.dimensionsForSeparateFolders);
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The static object.Equals handles null on either side and compares strings by value,
            // so assigning the text already held raises nothing.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // The event is raised after the field is written, so a handler reading the property
            // sees the new value.
            this.OnRoutedPropertyChanged(propertyName, this);
        }
    }
}
