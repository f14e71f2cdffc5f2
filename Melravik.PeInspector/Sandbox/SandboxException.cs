using System;
using System.Runtime.Serialization;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// An exception that was caused or thrown within the Sandbox.
  /// </summary>
  [Serializable]
  public class SandboxException : Exception
  {
    /// <summary>
    /// Initializes a blank new instance of the <see cref="SandboxException"/> class.
    /// </summary>
    public SandboxException() :  base() { }
    /// <summary>
    /// Initializes a new instance of the <see cref="SandboxException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public SandboxException(string message) : base(message) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="SandboxException"/> class with the specified detailed description and the exception the caused it.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
    public SandboxException(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="SandboxException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
    protected SandboxException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // Reads the reference back under the same key that GetObjectData writes, so the two keys
      // must stay identical or deserialization fails.
      ExceptionRef = (SandboxObjectRef)info.GetValue("ExceptionRef", typeof(SandboxObjectRef));
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SandboxException"/> class with the exception that caused this one.
    /// </summary>
    /// <param name="innerException">The innerException in the sandbox to encapsulated in the outer exception.</param>
    public SandboxException(Exception innerException)
      : base(innerException.Message)
    {
      // Only a reference to the sandboxed exception is kept, and only its message is copied into
      // this exception.
      var innerSandboxRef = new SandboxObject(innerException);
      ExceptionRef = innerSandboxRef.CreateRef();
    }

    /// <summary>
    /// Gets or sets the object reference to the inner exception from within the Sandbox.
    /// </summary>
    public SandboxObjectRef ExceptionRef
    {
      get;
      private set;
    }
	
    /// <summary>
    /// Writes ExceptionRef after the base data, so the sandbox reference survives serialization
    /// across the domain boundary. Constructors that take no exception leave it null, and null is
    /// stored as is.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("ExceptionRef", ExceptionRef);
    }
  }
}
