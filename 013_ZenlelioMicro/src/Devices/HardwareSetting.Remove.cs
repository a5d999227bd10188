/*
 * Removes the parameter collection of one component from the setting, as the legacy loader does
 * when it merges the collections of two AOTFs into the MDS controller's.
 */
namespace Zenlelio.Micro.Devices
{
    public partial class HardwareSetting
    {
        public void Remove(ComponentId id)
        {
            this.ParameterCollections.Remove(id);
        }
    }
}
