/*
 * Wraps a DisplaySetting so scripts can load it from and save it to files, take it from clipboard
 * XML, clone it and read or change single channel properties by name. File access goes through a
 * short-lived DisplaySettingDocument that is opened or saved and then disposed, while the wrapper
 * keeps the DisplaySetting and the last used file name. Names without an existing directory are
 * moved below the display-setting folder's subfolder, and a missing extension becomes the
 * display-setting extension. Parameter access uses reflection on ChannelSetting properties and
 * raises change notifications on the core and on this wrapper.
 */
namespace Zenlelio.Micro.Scripting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;

    using Microsoft.Win32;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using CyriTix.View;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Document that represents representing display setting object that is required for any calculations in MTB.
    /// </summary>
    public class ZenDisplaySetting : StandardOleMarshalObject
    {
        // =============================================
        // Private fields

        /// <summary>  
        /// Object of the <see cref="DisplaySetting"/> class
        /// </summary>
        private DisplaySetting displaySetting;

        /// <summary>  
        /// The private fileName.
        /// </summary>
        private string fileName;

        /// <summary>  
        /// Gets the PropertyChanged.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDisplaySetting"/> class.
        /// </summary>
        public ZenDisplaySetting()
        {
            this.displaySetting = new DisplaySetting();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDisplaySetting"/> class.
        /// </summary>
        /// <param name="fileName">Filename</param>
        public ZenDisplaySetting(string fileName)
        {
            // The core is taken from the loaded file instead of being created empty.
            this.Load(fileName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDisplaySetting"/> class.
        /// </summary>
        /// <param name="displaySetting">The display setting object</param>
        internal ZenDisplaySetting(DisplaySetting displaySetting)
        {
            // Wraps the given object itself, so changes made through this wrapper affect every
            // other holder of it.
            this.displaySetting = displaySetting;
        }

        /// <summary>
        /// The event triggered when a property of the document has been modified.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // add a new delegate to the event but make sure that we are multithreading save
                PropertyChangedEventHandler handler = this.propertyChanged;
                // Lock-free add: read the current delegate, build a combined one, and publish it
                // with CompareExchange only if the field still holds what was read. If another
                // thread changed it in between, CompareExchange returns that newer value and the
                // loop retries with it, so no subscription is lost.
                PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
#pragma warning disable 618
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, oldHandler);
#pragma warning restore 618
                }
                while (handler != oldHandler);
            }

            remove
            {
                // remove a delegate from the event but make sure that we are multithreading save
                PropertyChangedEventHandler handler = this.propertyChanged;
                // Removal follows the same retry loop, with Delegate.Remove in place of Combine;
                // removing a handler that was never added leaves the field unchanged.
                PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
#pragma warning disable 618
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, oldHandler);
#pragma warning restore 618
                }
                while (handler != oldHandler);
            }
        }

        /// <summary>
        /// Gets Core.
        /// </summary>
        [ComVisible(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DisplaySetting Core
        {
            get
            {
                // Never returns null: an empty DisplaySetting is created and kept when the field
                // is null; the other members use the field directly and do not get this fallback.
                if (this.displaySetting == null)
                {
                    this.displaySetting = new DisplaySetting();
                }

                return this.displaySetting;
            }
        }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        /// <summary>
        /// Loads the specified file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void Load(string fileName)
        {
            // A name without an extension gets the display-setting extension, so "red" becomes
            // "red.czdsp".
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, ".czdsp");
            }

            string directoryName = null;
            // For "red.czdsp" the directory part is empty, Directory.Exists is false, and the file
            // is looked for below the display-setting subfolder. A rooted path in a directory that
            // does not exist comes through Path.Combine unchanged, because a rooted last argument
            // replaces the earlier parts; a relative path with a missing directory is placed below
            // the subfolder with its directory part kept.
            directoryName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directoryName))
            {
                directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.DisplaySetting);
                fileName = Path.Combine(directoryName, DisplaySettingDocumentCollection.SubFolder, fileName);
            }

            // The document only serves to read the file: its DisplaySetting reference is kept, the
            // document is disposed, and the stored name is the resolved one.
            DisplaySettingDocument document = new DisplaySettingDocument();
            try
            {
                document.Open(fileName);

                // store filename
                this.fileName = fileName;

                // copy data
                this.displaySetting = document.DisplaySetting;
            }
            finally
            {
                document.Dispose();
            }
        }

        /// <summary>
        /// Loads display settings from clipboard text.
        /// </summary>
        public void LoadFromClipboard()
        {
            // Only text starting exactly with <DisplaySetting> and ending with </DisplaySetting>
            // is accepted. Leading whitespace, an XML declaration or attributes on the root
            // element make the call do nothing, and rejected text gives no error or return value.
            string xmlString = Clipboard.GetText();

            //// Validate xml string
            if (!string.IsNullOrEmpty(xmlString))
            {
                if (xmlString.StartsWith("<DisplaySetting>") && xmlString.EndsWith("</DisplaySetting>"))
                {
                    this.displaySetting.LoadFromXmlString(xmlString);
                }
            }
        }

        /// <summary>
        /// Saves the document.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(this.fileName))
            {
                // Without a stored name the save becomes interactive, so the user chooses the file
                // in a dialog.
                this.Save(this.fileName, true);
                return;
            }

            string directoryName = null;
            // A stored name whose directory does not exist is resolved below the display-setting
            // subfolder as in Load, and the resolved name is stored back before saving.
            directoryName = Path.GetDirectoryName(this.fileName);
            if (!Directory.Exists(directoryName))
            {
                directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.DisplaySetting);
                this.fileName = Path.Combine(directoryName, DisplaySettingDocumentCollection.SubFolder, this.fileName);
            }

            // The setting is wrapped in a temporary document just for SaveAs and disposed right
            // after.
            DisplaySettingDocument document = new DisplaySettingDocument(this.displaySetting);
            try
            {
                document.SaveAs(this.FileName);
            }
            finally
            {
                document.Dispose();
            }
        }

        /// <summary>
        /// Saves the document with a new name.
        /// </summary>
        /// <param name="fileName">Path filename for with the display setting should be saved.</param>
        public void Save(string fileName)
        {
            // Non-interactive: the resolved name is written to directly.
            this.Save(fileName, false);
        }

        /// <summary>
        /// Saves the document with a new name.
        /// </summary>
        /// <param name="fileName">Path filename for with the display setting should be saved.</param>
        /// <param name="interactive">If true allowed to show a file save dialog to change the file name.
        /// <para>E.g. in case the directory doesn't exist.</para></param>
        public void Save(string fileName, bool interactive)
        {
            // A given name's extension and directory are normalised with the same rules as Load
            // before the interactive and direct branches split.
            if (!string.IsNullOrEmpty(fileName))
            {
                string extension = Path.GetExtension(fileName);
                if (string.IsNullOrEmpty(extension))
                {
                    fileName = Path.ChangeExtension(fileName, ".czdsp");
                }

                string directoryName = null;
                directoryName = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(directoryName))
                {
                    directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.DisplaySetting);
                    fileName = Path.Combine(directoryName, DisplaySettingDocumentCollection.SubFolder, fileName);
                }
            }

            if (interactive)
            {
                SaveFileDialog dialog = new SaveFileDialog();

                // The DisplaySettingPath option is seeded with the default subfolder when it holds
                // no value, and the same key is passed to ShowDialog.
                string path = Options.Instance.GetValue("DisplaySettingPath", null);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.DisplaySetting), DisplaySettingDocumentCollection.SubFolder);
                    Options.Instance.SetValue("DisplaySettingPath", path);
                }

                dialog.Title = Localizer.Instance.GetString("Command_ExportDisplaySetting", "Export display settings");
                string customExt = ".czdsp";

                if (!customExt.StartsWith("."))
                {
                    customExt = "." + customExt;
                }

                string filter = "Display setting file|*" + customExt;

                dialog.Filter = new CommonFileDialogFilterCollection(filter).ToString();
                dialog.FileName = fileName;

                // Only a confirmed dialog saves and updates the stored file name; cancelling
                // writes nothing, leaves the file name as it was and reports nothing to the
                // caller.
                if (dialog.ShowDialog(Application.Current.MainWindow, "DisplaySettingPath") == true)
                {
                    // save
                    DisplaySettingDocument document = new DisplaySettingDocument(this.displaySetting);
                    try
                    {
                        document.SaveAs(dialog.FileName);

                        // store filename
                        this.fileName = dialog.FileName;
                    }
                    finally
                    {
                        document.Dispose();
                    }

                    return;
                }
            }
            else
            {
                // save
                DisplaySettingDocument document = new DisplaySettingDocument(this.displaySetting);
                // The direct branch writes to the resolved name and stores it as the new file
                // name.
                try
                {
                    document.SaveAs(fileName);

                    // store filename
                    this.fileName = fileName;
                }
                finally
                {
                    document.Dispose();
                }
            }
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns>CLoned object.</returns>
        public ZenDisplaySetting Clone()
        {
            // The clone wraps a copy made by DisplaySetting.Clone but gets no file name, so a
            // parameterless Save on the clone opens the save dialog.
            return new ZenDisplaySetting(this.displaySetting.Clone());
        }

        /// <summary>
        /// Gets a string array of all channel ids.
        /// </summary>
        /// <returns>array of channel ids</returns>
        public string[] GetAllChannelIds()
        {
            // Ids come out in the order the Channels collection enumerates them, one slot per
            // channel.
            string[] values = new string[this.displaySetting.Channels.Count];
            int index = 0;
            foreach (ChannelSetting channel in this.displaySetting.Channels)
            {
                values[index] = channel.Id;
                index++;
            }

            return values;
        }

        /// <summary>
        /// Gets a string array of all parameter names.
        /// </summary>
        /// <returns>array of parameter names</returns>
        public string[] GetAllParameterNames()
        {
            // Lists every public property declared on or inherited by ChannelSetting, read-only
            // ones included; SetParameter rejects those, and it looks names up on the channel's
            // runtime type, which may expose more properties than are listed here.
            PropertyInfo[] properties = typeof(ChannelSetting).GetProperties();
            if (properties != null)
            {
                string[] values = new string[properties.Length];
                int index = 0;
                foreach (PropertyInfo property in properties)
                {
                    values[index] = property.Name;
                    index++;
                }

                return values;
            }
            else
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Set the parameter of a channel in the display setting.
        /// </summary>
        /// <param name="channelIdString">Channel Id</param>
        /// <param name="parameterName">Name of the parameter</param>
        /// <param name="value">Value of the parameter</param>
        public void SetParameter(string channelIdString, string parameterName, object value)
        {
            // An unknown channel id makes the call do nothing; only a missing property name
            // throws.
            ChannelSetting channel = this.displaySetting.Channels.FindById(channelIdString);
            if (channel != null)
            {
                PropertyInfo member = channel.GetType().GetProperty(parameterName);
                if (member != null)
                {
                    try
                    {
                        // NOTE:    See XPersistable<TPersistable, TExportSettings>.SetProperty(PropertyInfo property, TExportSettings exportSettings, string value) 
                        //          to convert cDomTColor to IColor
                        if (member.PropertyType == typeof(Color))
                        {
                            // Color properties accept a ZenColor, a Color or a string
                            // ColorConverter understands, such as "#FF00FF00" or "Red"; any other
                            // value type leaves the color Transparent, and that is what gets
                            // stored. An unparsable string throws FormatException, which the
                            // ArgumentException handler below does not catch.
                            Color color = Colors.Transparent;

                            if (value is ZenColor)
                            {
                                color = (value as ZenColor).Core;
                            }
                            else if (value is Color)
                            {
                                color = (Color)value;
                            }
                            else if (value is string)
                            {
                                color = (Color)ColorConverter.ConvertFromString((string)value);
                            }

                            member.SetValue(channel, color, null);
                        }
                        else if (member.PropertyType == typeof(double) && value is string)
                        {
                            member.SetValue(channel, Convert.ToDouble(value), null);
                        }
                        else
                        {
                            // All other values reach SetValue unconverted, so their runtime type
                            // has to fit the property.
                            member.SetValue(channel, value, null);
                        }

                        // Notifications go out only after a successful set: first the core's own
                        // change notification, then this wrapper's event. The handler is copied
                        // into a local first so a concurrent remove cannot null it between the
                        // check and the call.
                        this.displaySetting.RaisePropertyChanged(parameterName);
                        PropertyChangedEventHandler handler = this.propertyChanged;
                        if (handler != null)
                        {
                            handler(this, new PropertyChangedEventArgs(parameterName));
                        }
                    }
                    catch (ArgumentException)
                    {
                        // SetValue throws ArgumentException both for a property without a setter
                        // and for a value whose type does not fit, so both cases end up with this
                        // message.
                        throw new ArgumentException("Parameter '" + parameterName + "' is readonly.");
                    }
                }
                else
                {
                    throw new ArgumentException("Parameter '" + parameterName + "' not exist.");
                }
            }
        }

        /// <summary>
        /// Gets the parameter of the channel.
        /// </summary>
        /// <param name="channelIdString">The channel identifier.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>Returns the parameter value of the channel.</returns>
        public object GetParameter(string channelIdString, string parameterName)
        {
            // Null means no such channel, no such property, or a property whose value is null; the
            // caller cannot tell these apart.
            return this.FindParameter(channelIdString, parameterName);
        }

        /// <summary>
        /// Finds the specified parameter.
        /// </summary>
        /// <param name="channelIdString">Channel Id</param>
        /// <param name="parameterName">Name of the parameter</param>
        /// <returns>Parameter</returns>
        private object FindParameter(string channelIdString, string parameterName)
        {
            ChannelSetting channel = this.displaySetting.Channels.FindById(channelIdString);
            if (channel != null)
            {
                PropertyInfo member = channel.GetType().GetProperty(parameterName);
                if (member != null)
                {
                    return member.GetValue(channel, null);
                }
            }

            return null;
        }
    }
}
