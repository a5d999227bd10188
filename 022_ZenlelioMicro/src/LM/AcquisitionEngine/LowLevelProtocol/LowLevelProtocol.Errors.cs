/*
 * The errors a built protocol holds: calls of sub routines (LowLevelProtocolUseSubSequenceCommand)
 * whose key names no sub routine of the protocol, as when the sequence of a missing component was
 * never added. The dispatcher checks them before it sends the protocol to the server.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using System.Collections.Generic;
  using System.Linq;

  public partial class LowLevelProtocol
  {
    /// <summary>
    /// Whether any sequence of the protocol calls a sub routine that the protocol lacks.
    /// </summary>
    public bool HasErrorCommands
    {
      get { return this.GetErrorCommands().Any(); }
    }

    /// <summary>
    /// One line for each call of a missing sub routine; empty without such calls.
    /// </summary>
    public string ErrorDescriptionOfCommands
    {
      get
      {
        return string.Join("\n", this.GetErrorCommands().Select(c =>
          string.Format("Command '{0}' of '{1}' calls the unknown sub routine '{2}'.", c.Name, c.Owner, c.SubRoutineKey)));
      }
    }

    private IEnumerable<LowLevelProtocolUseSubSequenceCommand> GetErrorCommands()
    {
      var sequences = new Stack<LowLevelProtocolSequence>(this.SubRoutines.Values.Where(s => s != null));
      var visited = new HashSet<LowLevelProtocolSequence>();
      while (sequences.Count > 0)
      {
        LowLevelProtocolSequence sequence = sequences.Pop();
        if (!visited.Add(sequence))
        {
          continue;
        }

        foreach (LowLevelProtocolCommand command in sequence.Commands)
        {
          var call = command as LowLevelProtocolUseSubSequenceCommand;
          if (call != null && (string.IsNullOrEmpty(call.SubRoutineKey) || !this.SubRoutines.ContainsKey(call.SubRoutineKey)))
          {
            yield return call;
          }

          var nested = command as LowLevelProtocolSequence;
          if (nested != null)
          {
            sequences.Push(nested);
          }
        }
      }
    }
  }
}
