using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Security;

/// <summary>
///     Service for fetching the logged in user.
///     Compared to the INativeUserManagementService, this service is suited to be bound very early on in the startup process of ZEN Core.
///     Consumers should prefer this interface, because it's binding happens earlier and thus more services can take advantage of consuming this service.
/// </summary>
public interface ISimpleUserManagementService : IService
{
    /// <summary>
    ///     Returns a <see cref="ISimpleUser" /> for the logged in user, if any.
    /// </summary>
    /// <returns></returns>
    ISimpleUser GetLoggedInUser();
}
