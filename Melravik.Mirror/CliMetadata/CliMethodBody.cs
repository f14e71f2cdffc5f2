/*
 * Holds a method body's IL bytes, local signature token, locals, stack size, init-locals flag and
 * exception clauses, all fixed at construction and handed back unchanged by the MethodBody
 * overrides.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
  class CliMethodBody : MethodBody
  {
    private byte[] _bytes;
    private int _localSigToken;
    private CliLocalInfo[] _locals;
    private bool _initLocals;
    private int _maxStackSize;
    private ExceptionHandlingClause[] _clauses;

    public CliMethodBody(int maxStackSize, bool initLocals, byte[] bytes, int localSignatureToken, CliLocalInfo[] locals, ExceptionHandlingClause[] clauses)
      : base()
    {
      // Only the IL bytes are required; null locals or clauses are stored and later returned as
      // null.
      if (bytes == null) throw new ArgumentNullException("bytes");

      _maxStackSize = maxStackSize;
      _bytes = bytes;
      _localSigToken = localSignatureToken;
      _locals = locals;
      _initLocals = initLocals;
      _clauses = clauses;
    }

    public override byte[] GetILAsByteArray()
    {
      // The stored array itself is returned, so changes made by a caller are seen by later
      // callers.
      return _bytes;
    }

    public override int LocalSignatureMetadataToken
    {
      get { return _localSigToken; }
    }

    public override System.Collections.Generic.IList<System.Reflection.LocalVariableInfo> LocalVariables
    {
      // The array is returned as a list; arrays are fixed-size, so Add or Remove through it throws
      // NotSupportedException.
      get { return _locals; }
    }

    public override bool InitLocals
    {
      get { return _initLocals; }
    }

    public override int MaxStackSize
    {
      get { return _maxStackSize; }
    }

    public override System.Collections.Generic.IList<ExceptionHandlingClause> ExceptionHandlingClauses
    {
      get { return _clauses; }
    }
  }
}
