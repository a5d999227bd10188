/*
 * Exception type for state machine errors that also records the name of the state involved. The
 * state name is carried through binary serialization under the key "State" and appended by
 * ToString, so logs show where a machine failed; constructors without a state argument leave it
 * null.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Exception of defined type thrown when FSM has to deal with errors.
  /// </summary>
  [Serializable]
  public class FsmException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FsmException"/> class.
    /// </summary>
    public FsmException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FsmException"/> class.
    /// </summary>
    /// <param name="msg">The message for this exception.</param>
    public FsmException(string msg) : base(msg)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FsmException"/> class.
    /// </summary>
    /// <param name="msg">Exception message.</param>
    /// <param name="state">The state of the state machine when the exception was thrown.</param>
    public FsmException(string msg, string state) : this(msg, state, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FsmException"/> class.
    /// </summary>
    /// <param name="msg">The message for this exception.</param>
    /// <param name="state">The state of the state machine when the exception was thrown.</param>
    /// <param name="innerException">The inner exception.</param>
    public FsmException(string msg, string state, Exception innerException) : base(msg, innerException)
    {
      // Only this constructor, also reached from the (msg, state) one, sets State.
      this.State = state;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FsmException"/> class.
    /// </summary>
    /// <param name="msg">The message for this exception.</param>
    /// <param name="innerException">The inner exception.</param>
    public FsmException(string msg, Exception innerException) : base(msg, innerException)
    {
    }

    /// <summary>
    /// Protected constructor for the FsmException class.
    /// Constructs an <see cref="FsmException"/> from a serialized object.
    /// </summary>
    /// <param name="info">The serialized info.</param>
    /// <param name="context">The streaming context.</param>
    protected FsmException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // Reads the value written by GetObjectData, so the key must match "State" there.
      this.State = info.GetString("State");
    }

    /// <summary>
    /// The name of the state when the exception occured.
    /// </summary>
    public string State
    {
      get;
      // Set only in constructors, so the recorded state cannot change after the exception is
      // created.
      private set;
    }

    /// <summary>
    /// Serializes the object on which this is called for this object and all base objects.
    /// </summary>
    /// <param name="info">The serialization info object.</param>
    /// <param name="context">The streaming context for the serialization.</param>
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Stores State before the base data; the protected deserializing constructor reads it back
      // under the same key.
      info.AddValue("State", State);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Returns the string representation of the <see cref="FsmException"/>.
    /// </summary>
    /// <returns>
    /// The fully qualified name of this exception, the error message, the inner exceptions and the stack trace.
    /// </returns>
    public override string ToString()
    {
      // When no state was given, concatenating null adds nothing after "Current state: ".
      return base.ToString() + "\n Current state: " + this.State;
    }
  } //FsmException
} // Zenlelio.Micro.Acquisition
