using System;
using System.Collections.Generic;
using System.Linq;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The evaluation stack of a method being decompiled: each slot holds the expression that
    /// computes the value and the value's type. Depth 0 is the top.
    /// </summary>
    internal class MsilEvaluationStack
    {
        private readonly Stack<MsilEvaluationStackEntry> _entries = new Stack<MsilEvaluationStackEntry>();

        public int ExpressionCount
        {
            get { return _entries.Count; }
        }

        public Expression PopExpression()
        {
            return _entries.Pop().Expression;
        }

        public MsilEvaluationStackEntry PopStackEntry()
        {
            return _entries.Pop();
        }

        public Expression PeekExpression()
        {
            return _entries.Peek().Expression;
        }

        public Expression PeekExpression(int depth)
        {
            return PeekStackEntry(depth).Expression;
        }

        public MsilEvaluationStackEntry PeekStackEntry(int depth)
        {
            // Stack enumeration starts at the top, so depth 0 is the same entry Peek returns.
            return _entries.ElementAt(depth);
        }

        public void PushStackEntry(MsilEvaluationStackEntry stackEntry)
        {
            _entries.Push(stackEntry);
        }

        public void PushStackEntry(Expression expression, Type expressionType)
        {
            PushStackEntry(new MsilEvaluationStackEntry(expression, expressionType));
        }

        public void Clear()
        {
            _entries.Clear();
        }
    }
}
