using System;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// What an input form lets the user do with a field.
    /// </summary>
    [Flags]
    public enum FieldAccess
    {
        Read = 1,
        Write = 2,
        Select = 4,
        Add = 8
    }
}
