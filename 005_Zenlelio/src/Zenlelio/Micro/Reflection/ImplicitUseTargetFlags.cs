using System;

namespace Zenlelio.Micro.Reflection;

/// <inheritdoc />
/// <summary>
///     Specify what is considered implicitly used when marked
///     with <see cref="T:Zenlelio.Micro.Reflection.MeansImplicitUseAttribute" /> or <see cref="T:Zenlelio.Micro.Reflection.UsedImplicitllyAttribute" />.
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
    /// <summary>Represents itself.</summary>
    Default = 0x1,

    /// <summary>Represents itself.</summary>
    Itself = 0x1,

    /// <summary>Represents the type members.</summary>
    Members = 0x2,

    /// <summary>Represents itself and the type members.</summary>
    WithMembers = 0x2 | Default
}
