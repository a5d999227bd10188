/*
 * Base for writer option objects that are persisted to XML and report changes through
 * INotifyPropertyChanged. Clone, LoadFromXml and SaveToXml are fixed public entry points that
 * forward to protected Core methods, which each format's options override. Derived setters call
 * NotifyPropertyChanged only when a value actually changes.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using Zenlelio.Micro;
    using CyriTix;

    /// <summary>
    /// Base class for options that can be serialized into the application settings.
    /// </summary>
    public abstract class ExportImageWriterOptions : INotifyPropertyChanged, ICloneable, IXPersistable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [SuppressMessage("Microsoft.Interoperability", "CA1405:COMVisibleTypeBaseTypesShouldBeComVisible"), SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        public object Clone()
        {
            return this.CloneCore();
        }

        public void LoadFromXml(IXStorage st)
        {
            this.LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        /// <summary>
        /// Notifies PropertyChanged (ExportOptions class)
        /// </summary>
        /// <param name="info">name of the property that changed</param>
        protected void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The overriding shall clone its own class and return value of type object -- as defined in IClonable.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1405:COMVisibleTypeBaseTypesShouldBeComVisible"), SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual object CloneCore()
        {
            // MemberwiseClone is shallow: reference fields are shared with the original, and the
            // PropertyChanged backing field is copied too, so the clone notifies the same
            // subscribers as the original.
            var other = (ExportImageWriterOptions)this.MemberwiseClone();
            return other;
        }

        /// <summary>
        /// Derived classes read each value with the current one as default, so constructor defaults
        /// remain for elements absent from storage.
        /// </summary>
        protected abstract void LoadFromXmlCore(IXStorage st);
        protected abstract void SaveToXmlCore(IXStorage st);
    }
}
