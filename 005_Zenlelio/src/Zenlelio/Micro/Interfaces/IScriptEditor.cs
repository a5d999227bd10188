/*
 * Script editor that text can be appended to.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IScriptEditor
    {
        void AppendText(string text);
    }
}
