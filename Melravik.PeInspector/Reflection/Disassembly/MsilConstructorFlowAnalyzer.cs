using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// Provides Flow analysis for object constructors.
    /// </summary>
    internal class MsilConstructorFlowAnalyzer : MsilMethodFlowAnalyzer
    {
        private ConstructorInfo constructor;
        private IEnumerable<Expression> constructorArguments;
        private bool initializesObject;

        public MsilConstructorFlowAnalyzer(MsilDisassemblyContext context, int length)
            : base(context, length)
        {
        }

        public ConstructorInfo Constructor
        {
            get
            {
                return this.constructor;
            }

            private set
            {
                this.constructor = value;
            }
        }

        public IEnumerable<Expression> ConstructorArguments
        {
            get
            {
                return this.constructorArguments;
            }

            private set
            {
                this.constructorArguments = value;
            }
        }

        public bool InitializesObject
        {
            get
            {
                return this.initializesObject;
            }

            private set
            {
                this.initializesObject = value;
            }
        }

        protected override void AnalyzeRecord()
        {
            MsilDisassemblyContext context = this.Context;
            MsilRecord record = context.CurrentRecord;
            // A call whose operand is a constructor is either a base or chained constructor call
            // on 'this' or an ordinary call; only the first is handled here.
            if (record.OpCode == OpCodes.Call && record.Operand is ConstructorInfo)
            {
                // Found a constructor invocation. Check to see if the item at the top of the stack after we count the parameters
                // is the 'this' reference.
                ConstructorInfo constructor = (ConstructorInfo)record.Operand;
                // With N parameters on top, the expression N slots down is the target; for example
                // a constructor taking two arguments puts 'this' at depth 2.
                Expression tentative = context.PeekExpression(constructor.GetParameters().Count());

                if (tentative is InstanceReferenceExpression)
                {
                    // Corroborated, consume the parameters. We need to handle them manually so that this 'this' reference
                    // doesn't accidentally get chewed up.
                    int parameterCount = constructor.GetParameters().Length;
                    Expression[] parameters = new Expression[parameterCount];
                    // Arguments are popped last-first, so filling the array from the end restores
                    // declaration order; 'this' below them is then popped as the call consumes it.
                    for (int n = parameterCount - 1; n >= 0; n--)
                    {
                        parameters[n] = context.PopExpression();
                    }

                    context.PopExpression();

                    // Store the results, make sure to advance since we are otherwise running normally.
                    this.ConstructorArguments = parameters;
                    this.Constructor = constructor;
                    // The call is consumed without producing a statement; its target and arguments
                    // are exposed through Constructor and ConstructorArguments instead.
                    context.Advance();
                }
                else
                {
                    // A constructor call on anything other than 'this' is analyzed like any other
                    // call.
                    base.AnalyzeRecord();
                }
            }
            else if (record.OpCode == OpCodes.Initobj && this.Context.PeekExpression() is InstanceReferenceExpression)
            {
                // Found a value type initializer, it's familiar, we're not prepared to handle all of the code, but we do want
                // to note that the object was constructed.
                context.PopExpression();

                context.Advance();
                // Initobj on 'this' zero-initializes a value type, so the instance reference is
                // popped and only the fact of initialization is recorded.
                this.InitializesObject = true;
            }
            else
            {
                base.AnalyzeRecord();
            }
        }
    }
}
