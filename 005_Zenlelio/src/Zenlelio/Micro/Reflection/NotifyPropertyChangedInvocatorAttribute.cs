using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Indicates that the marked method raises <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    ///     for the property whose name it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
