/*
 * Declares internal enums: OME channel illumination types, and image dimensions Z, C, T, S, P
 * numbered two to six.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyriTix.Codecs
{
    internal enum OmeChannelIlluminationType
    {
        Transmitted,
        Epifluorescence,
        Oblique,
        NonLinear,
        Other
    }

    internal enum ZiplImageDimension
    {
        Z = 2,
        C = 3,
        T = 4,
        S = 5,
        P = 6
    }
}
