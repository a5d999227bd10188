using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Zenlelio.Micro.FiniteStateMachine
{
  /// <summary>
  /// Exceptions of the finite state machine engine
  /// </summary>
  [Serializable]
  public class FsmException : Exception
  {
    /// <summary> 
    /// Initializes a new instance of the <see cref="FsmException"/> class with a specified 
    /// error message and a reference to the inner exception that is the cause of this 
    /// exception. 
    /// </summary> 
    public FsmException()
        : base()
    {
    }

    /// <summary> 
    /// Initializes a new instance of the <see cref="FsmException"/> class with a specified 
    /// error message and a reference to the inner exception that is the cause of this 
    /// exception. 
    /// </summary> 
    /// <param name="msg">The error message that explains the reason for the exception.</param> 
    public FsmException(string msg)
        : base(msg)
    {
    }

    /// <summary> 
    /// Initializes a new instance of the <see cref="FsmException"/> class with a specified 
    /// error message and a reference to the inner exception that is the cause of this 
    /// exception. 
    /// </summary> 
    /// <param name="msg">The error message that explains the reason for the exception.</param> 
    /// <param name="innerException">The exception that is the cause of the current exception. If the
    /// innerException parameter is not a null reference, the current exception is raised in a catch block 
    /// that handles the inner exception.</param> 
    public FsmException(string msg, Exception innerException)
        : base(msg, innerException)
    {
    }

    /// <summary> 
    /// Initializes a new instance of the <see cref="FsmException"/> class with a specified 
    /// error message and the name of a state. 
    /// </summary> 
    /// <param name="msg">The error message that explains the reason for the exception.</param> 
    public FsmException(string msg, string state)
        : this(msg, state, null)
    {
    }

    /// <summary> 
    /// Initializes a new instance of the <see cref="FsmException"/> class with a specified 
    /// error message and the name of a state. 
    /// </summary> 
    /// <param name="msg">The error message that explains the reason for the exception.</param> 
    /// <param name="innerException">The exception that is the cause of the current exception. If the
    /// innerException parameter is not a null reference, the current exception is raised in a catch block 
    /// that handles the inner exception.</param> 
    public FsmException(string msg, string state, Exception innerException)
        : base(msg, innerException)
    {
      // The state name is kept for ToString and for serialization. The constructors without a
      // state leave it null.
      this.State = state;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FsmException" /> class.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    protected FsmException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Reads the "State" entry written by GetObjectData. The two key names must stay the same.
      State = info.GetString("State");
    }


    /// <summary>
    /// Gets the current state of the finite state machine.
    /// </summary>
    public string State { get; private set; }

    /// <summary>
    /// Gets the object data.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Added beside the base entries, so a deserialized exception gets its State back.
      info.AddValue("State", State);

      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Creates and returns a string representation of the current exception.
    /// </summary>
    /// <returns>A string representation of the current exception.</returns>
    public override string ToString()
    {
      // The state is added on a line of its own. It is empty when no state was given.
      return base.ToString() + "\n Current state: " + this.State;
    }

  }
}
