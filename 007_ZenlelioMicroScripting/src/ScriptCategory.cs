/*
 * The categories under which script commands are listed.
 */
namespace Zenlelio.Micro.Scripting
{
    public enum ScriptCategory
    {
        Acquisition,
    }
}
