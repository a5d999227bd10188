namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// A reversible command: Execute does (or redoes) it, Undo takes it back.
    /// </summary>
    public interface IUnRedoCommand
    {
        void Execute();

        void Undo();
    }
}
