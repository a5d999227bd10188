/*
 * The permissions that script commands can require.
 */
namespace Zenlelio.Micro.Scripting
{
    public enum CategoryPermissions
    {
        Acquisition,
    }
}
