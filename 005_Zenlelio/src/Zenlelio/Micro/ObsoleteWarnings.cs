namespace Zenlelio.Micro;

/// <summary>
/// Shared constants for Obsolete attributes that mark legacy-only code.
/// </summary>
public static class ObsoleteWarnings
{
    /// <summary>
    /// ID for marking code only usable by legacy code.
    /// </summary>
    public const string Id = "JALBEREX_LegacyOnly";

    /// <summary>
    /// Message for using auto-generated code that uses application wide service provider in a non-prism based application (this uses manual instance creation).
    /// </summary>
    public const string ReplaceInstanceByDi =
        "Do not use for new code! Prefer constructor injection from the DI container instead.\r\n" +
        "If this is not applicable with reasonable effort use ApplicationServiceProvider.GetService<...>().\r\n" +
        "\r\n" +
        "See https://devwiki.example/wiki/Instance-Creation-with-AutoFac-DI-Container";
}
