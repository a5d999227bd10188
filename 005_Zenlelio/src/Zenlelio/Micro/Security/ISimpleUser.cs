namespace Zenlelio.Micro.Security;

/// <summary>
///     Simple NativeUserInfo on the user.
/// </summary>
public interface ISimpleUser
{
    /// <summary>
    ///     Unique identifier of the user.
    /// </summary>
    GenId Id { get; }

    /// <summary>
    ///     Display name of the user.
    /// </summary>
    string Name { get; }
}
