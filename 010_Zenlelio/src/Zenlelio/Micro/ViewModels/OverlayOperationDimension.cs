using System;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The dimensions along which overlay operations are done one plane at a time: time points,
    /// Z planes, scenes and rotations; All alone means across every plane.
    /// </summary>
    [Flags]
    public enum OverlayOperationDimension
    {
        All = 1,
        T = 2,
        Z = 4,
        S = 8,
        R = 16
    }
}
