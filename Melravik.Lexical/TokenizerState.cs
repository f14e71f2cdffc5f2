using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melravik.Lexical
{
    /// <summary>
    /// Represents a tokenizer state.
    /// </summary>
    public class TokenizerState
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TokenizerState _basedOn;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TokenizerTransitionCollection _transitions;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TokenPattern> _patterns;

        /// <summary>
        /// Gets the name of the state.
        /// </summary>
        public string Name {
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        /// Gets the state which this state is based on.
        /// </summary>
        public TokenizerState BasedOn {
            get { return _basedOn; }
            private set { _basedOn = value; }
        }

        /// <summary>
        /// Gets the collection of transitions associated with this state.
        /// </summary>
        public TokenizerTransitionCollection Transitions {
            get { return _transitions; }
            private set { _transitions = value; }
        }

        /// <summary>
        /// Gets the collection of tokenizer patterns associated with this state.
        /// </summary>
        public List<TokenPattern> Patterns {
            get { return _patterns; }
            private set { _patterns = value; }
        }

        /// <summary>
        /// Creates a new instance of the Melravik.Lexical.TokenizerState type.
        /// </summary>
        /// <param name="name">The state name.</param>
        /// <param name="basedOn">The state which this state is based on.</param>
        public TokenizerState(string name, TokenizerState basedOn = null)
        {
            // The name is stored as given, without a null check; the name indexer of
            // TokenizerStateCollection compares it with ==, so a null name matches only a null
            // lookup.
            Name = name;
            // Null means this state builds on no other state. The constructor does not check for a
            // chain of BasedOn references that loops back to this state.
            BasedOn = basedOn;
            // Both collections start empty and are never replaced, because the setters are
            // private, so callers may add to them directly.
            Transitions = new TokenizerTransitionCollection();
            Patterns = new List<TokenPattern>();
        }

        public override string ToString()
        {
            // Reports only the counts of patterns and transitions, so states with equal names and
            // counts print the same.
            return String.Format("Name={0}, Patterns=[{1}], Transitions=[{2}]", Name, Patterns.Count, Transitions.Count);
        }

        /// <summary>
        /// Only the tag is checked; a null target state is accepted and stored. Duplicate tags are
        /// not rejected, so each call appends another transition.
        /// </summary>
        public TokenizerTransition AddTransition(string tag, TokenizerState targetState)
        {
            if (tag == null) throw new ArgumentNullException("tag");
            
            TokenizerTransition t = new TokenizerTransition(tag, targetState);

            Transitions.Add(t);

            return t;
        }
    }
}
