/*
 * Looks up a hardware setting by name and returns a clone of its parameter collections, or a new
 * empty group when the name is not found, so callers never get null and their edits do not reach
 * the pool.
 */
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    public static class HardwareSettingCollectionExtensions
    {
        public static ParameterCollectionGroup GetParameterCollectionsByName(this HardwareSettingCollection pool, string name)
        {
            if (pool == null)
                throw new System.NullReferenceException();

            if (pool.TryFindItemByName(name) != null)
            {
                return pool.TryFindItemByName(name).ParameterCollections.Clone();
            }
            return new ParameterCollectionGroup();
        }
    }
}
