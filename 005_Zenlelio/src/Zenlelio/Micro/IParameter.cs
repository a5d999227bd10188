using System.ComponentModel;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A named setting whose Value is always a string; persistable, change-notifying and able to
    /// suppress its events.
    /// </summary>
    public interface IParameter : INotifyPropertyChanged, IFreezeEvents, IXPersistable
    {
        string Name { get; }
        string Value { get; set; }
		bool IsDirty { get; set; }

        IParameter Clone();

        /// <summary>
        /// Merging this parameter with another parameter.
        /// </summary>
        /// <param name="other">The other parameter.</param>
        void Merge(IParameter other);

        void Freeze();
    }
}
