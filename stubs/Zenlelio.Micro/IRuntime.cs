// Stand-in for the script-editor library's runtime interface (absent assembly): the script runtime an editor completes and checks code against.
namespace Zenlelio.Micro
{
    public interface IRuntime
    {
    }
}
