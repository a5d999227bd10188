using System.Runtime.InteropServices;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Scripting.Recorder
{
    /// <summary>
    /// Interface required for plugins providing code generation.
    /// </summary>
    [ComVisibleAttribute(false)]
    public interface ICodeGenerator
    {
        /// <summary>
        /// Generate script for recorded action.
        /// </summary>
        /// <param name="action">Recorded action, generate for.</param>
        /// <returns>Code.</returns>
        string GenerateCode(RecordedAction action);
    }
}
