/*
 * Pairs an expression with its type as one stack entry whose values only the constructor sets; the
 * constructor rejects nulls, but a default instance still holds null in both.
 */
namespace Melravik.PeInspector.Reflection.Disassembly
{
  using System;
  using System.Diagnostics;
  using Melravik.Lexical.Expressions;

  public struct MsilEvaluationStackEntry
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Expression expression;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Type expressionType;

    public Expression Expression
    {
      get
      {
        return this.expression;
      }

      private set
      {
        this.expression = value;
      }
    }

    public Type ExpressionType
    {
      get
      {
        return this.expressionType;
      }

      private set
      {
        this.expressionType = value;
      }
    }

    /// <summary>
    /// Chaining to this() assigns every field first, which a struct constructor needs before it may
    /// call its own property setters.
    /// </summary>
    public MsilEvaluationStackEntry(Expression expression, Type expressionType)
      : this()
    {
      if ( expression == null )
        throw new ArgumentNullException("expression");

      if ( expressionType == null )
        throw new ArgumentNullException("expressionType");

      Expression = expression;
      ExpressionType = expressionType;
    }

    public override string ToString()
    {
      // Puts the type first, then a colon, then the expression, each rendered by its own ToString.
      return string.Format("{0}: {1}", ExpressionType, Expression);
    }
  }
}
