/*
 * Holds an array of statements and validates them as a group, recording an error for each null
 * entry and handing every other entry to its own validation.
 */
using System.Diagnostics;

namespace Melravik.Lexical.Coding
{
    public class StatementBlock : Statement
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Statement[] statements;

        public Statement[] Statements { get => statements; set => statements = value; }

        public StatementBlock()
        {
        }

        protected override void ValidateCore(CodingContext context)
        {
            // A null array is accepted and gives no errors. The loop keeps going past null
            // entries, so each null entry gets its own error.
            if (Statements != null)
            {
                foreach (Statement e in Statements)
                {
                    if (e == null)
                    {
                        context.RecordError(new ValidationError(this, nameof(Statements),
                            "Contains null statement"));
                    }
                    else
                    {
                        e.Validate(context);
                    }
                }
            }
        }
    }
}
