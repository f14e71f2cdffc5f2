/*
 * Recognizes, within a constructor body, a call to another constructor on the current instance and
 * an initobj of that instance, and handles every other instruction through the base method
 * analyzer. A matching call pops its arguments and the instance, then records the constructor and
 * its arguments. A matching initobj pops the instance and sets a flag.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Melravik.Lexical.Expressions;
using System.Reflection;
using System.Reflection.Emit;

#endregion

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
  #region Classes

  /// <summary>Analyzes a constructor's control flow.</summary>
  internal class ConstructorFlowAnalyzer : MethodFlowAnalyzer
  {
    #region Methods

    protected override void AnalyzeInstruction()
    {
      var context = Context;
      var instruction = context.CurrentInstruction;

      if ((instruction.OpCode == OpCodes.Call) && (instruction.Operand is ConstructorInfo))
      {
        var ctor = (ConstructorInfo)instruction.Operand;
        // The depth is the parameter count, so with two arguments on top this looks past them to
        // the call's target.
        var objExp = context.Stack.PeekExpression(ctor.GetParameters().Count());

        if (objExp is InstanceReferenceExpression)
        {
          var paramCount = ctor.GetParameters().Length;
          var ctorArgs = new Expression[paramCount];

          // The last argument is on top, so filling indices from last to first restores
          // declaration order.
          for (int i = paramCount - 1; i >= 0; --i)
          {
            ctorArgs[i] = context.Stack.PopExpression();
          }
          // The call consumes the instance below the arguments too (ECMA-335 III.3.19), so it
          // does not stay on the stack to be returned at the end of the body.
          context.Stack.PopExpression();

          ConstructorArguments = ctorArgs;
          Constructor = ctor;
          // The call is fully handled here, so the cursor is moved past it explicitly.
          context.Advance();
        }
        else
        {
          base.AnalyzeInstruction();
        }
      }
      else if ((instruction.OpCode == OpCodes.Initobj) && (Context.Stack.PeekExpression() is
        InstanceReferenceExpression))
      {
        // No expression results; only the flag records the initialization.
        context.Stack.PopExpression();
        context.Advance();
        InitializesObject = true;
      }
      else
      {
        base.AnalyzeInstruction();
      }
    }

    #endregion

    #region Properties

    public ConstructorInfo Constructor { get; private set; }
    public IList<Expression> ConstructorArguments { get; private set; }
    public bool InitializesObject { get; private set; }

    #endregion

    #region Constructors

    public ConstructorFlowAnalyzer(MsilDecompilationContext context, int length)
      : base(context, length)
    {
      // Do nothing
    }

    #endregion
  }

  #endregion

} // End of namespace
