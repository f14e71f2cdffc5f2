/*
 * Keeps a stack of parser states for one scope and counts how many of them carry a real token.
 * States enter and leave only through PushState and PopState, which apply the same "$skip" test to
 * the count, so the two stay in step. Enumeration runs newest state first, and GetTokens restores
 * input order and drops skip markers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Melravik.Lexical
{
    public class ParserFrame: IEnumerable<ParserState>
    {
#region Required Stuff
        #region Scope
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _scope;
        public String Scope
        {
            get { return this._scope; }
            private set { this._scope = value; }
        }
        #endregion
        #region ctor
        public ParserFrame()
        {
            this.StateStack = new Stack<ParserState>();
        }
        public ParserFrame(String scope)
            :this()
        {
            this.Scope = scope;
        }
        #endregion
        #region StateStack
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Stack<ParserState> _data;
        protected Stack<ParserState> StateStack
        {
            get { return this._data; }
            private set { this._data = value; }
        }
        #region TokenCount
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _tokenCount;
        /// <summary>
        /// Counts only states whose NextToken tag is not "$skip", so it can be lower than
        /// StateCount.
        /// </summary>
        public Int32 TokenCount
        {
            get { return this._tokenCount; }
            private set { this._tokenCount = value; }
        }
        #endregion
        #region StateCount
        public Int32 StateCount
        {
            get { return this.StateStack.Count; }
        }
        #endregion
        #region Pop
        /// <summary>
        /// Throws InvalidOperationException from Stack when empty; a push then pop of the same
        /// state leaves TokenCount unchanged.
        /// </summary>
        internal ParserState PopState()
        {
            ParserState discard = this.StateStack.Pop();
            if (discard.NextToken.Tag != "$skip")
                this.TokenCount--;
            return discard;
        }
        #endregion
        #region Peek
        /// <summary>
        /// Leaves TokenCount untouched and throws like PopState on an empty stack.
        /// </summary>
        internal ParserState PeekState()
        {
            return this.StateStack.Peek();
        }
        #endregion
        #region Push
        internal void PushState(ParserState currentState)
        {
            // Checked before NextToken is read, so no null reaches the stack and PopState can
            // dereference freely.
            if (currentState == null)
                throw new ArgumentNullException("currentState");
            if (currentState.NextToken.Tag != "$skip")
                this.TokenCount++;
            this.StateStack.Push(currentState);
        }
        #endregion
        #endregion
        #region IEnumerable
#region IEnumerable<ParserState> Members
        public IEnumerator<ParserState> GetEnumerator()
        {
            // Stack enumeration yields the most recently pushed state first, which is reverse
            // input order.
            return this.StateStack.GetEnumerator();
        }
#endregion
#region IEnumerable Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
#endregion
#endregion
        #region GetTokens()
        /// <summary>
        /// Produces an ordered list of Token objects that were part of
        /// the input that resulted in this frame.
        /// </summary>
        public IEnumerable<Token> GetTokens()
        {
            //Linq: L0 = take tokens from stack in order, L1 = remove "empty" tokens
            IEnumerable<Token> tokens = from s in this.StateStack where s.NextToken.Tag != "$skip" select s.NextToken;
            //...but they're still in reverse order, so flip them
            return tokens.Reverse();
        }
        #endregion
#endregion
    }
}
