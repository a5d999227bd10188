// Stand-in for the script-editor library's view interface (absent assembly): the editor control that a script edit view model serves.
namespace Zenlelio.Micro
{
    public interface IScriptEditView
    {
    }
}
