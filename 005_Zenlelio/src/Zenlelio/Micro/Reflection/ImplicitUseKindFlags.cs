using System;

namespace Zenlelio.Micro.Reflection;

/// <inheritdoc />
/// <summary>
///     Specify how symbol (class, property, method) which is marked with
///     <see cref="T:Zenlelio.Micro.Reflection.UsedImplicitllyAttribute" /> or <see cref="T:Zenlelio.Micro.Reflection.MeansImplicitUseAttribute" />
///     is used.
///     Should be used on attributes and causes ReSharper
///     to not mark symbols as unused (as well as by other usage inspections)
/// </summary>
[Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>Access, assignment and instantiation with fixed constructor signature.</summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    /// <summary>Only entity marked with attribute considered used.</summary>
    Access = 0x1,

    /// <summary>Indicates implicit assignment to a member.</summary>
    Assign = 0x2,

    /// <summary>
    ///     Indicates implicit instantiation of a type with fixed constructor signature.
    ///     That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 0x4,

    /// <summary>Indicates implicit instantiation of a type.</summary>
    InstantiatedNoFixedConstructorSignature = 0x8
}
