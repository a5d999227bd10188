/*
 * Asks whether the setting holds one parameter of one component (the smart setup keeps an explicit
 * choice of the user that way).
 */
namespace Zenlelio.Micro.Devices
{
    public partial class HardwareSetting
    {
        /// <summary>
        /// The setting holds the parameter <paramref name="parameterName"/> of the component <paramref name="id"/>.
        /// </summary>
        public bool Contains(ComponentId id, string parameterName)
        {
            return this.ParameterCollections.Contains(id, parameterName);
        }
    }
}
