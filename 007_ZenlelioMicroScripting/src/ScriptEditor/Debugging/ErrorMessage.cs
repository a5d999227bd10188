/*
 * The error a script run ended with: the message to show and the script line it points at (0 when the
 * error names no line).
 */
namespace Zenlelio.Micro.ScriptEditor.Debugging
{
    /// <summary>
    /// Describes the error of a script run.
    /// </summary>
    public class ErrorMessage
    {
        public ErrorMessage(string message, int line)
        {
            this.Message = message;
            this.Line = line;
        }

        public string Message { get; private set; }

        public int Line { get; private set; }
    }
}
