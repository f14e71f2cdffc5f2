using System;
using System.Reflection;

using Melravik.Grammar;

namespace Melravik.Lexical.Grammar
{
    /// <summary>
    /// Implements an implicit rules body.
    /// </summary>
    internal class ImplicitRuleBody : RuleBody
    {
        /// <summary>
        /// Gets the tag to be implicitly converted from.
        /// </summary>
        public string MatchTag { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ImplicitRuleBody class.
        /// </summary>
        /// <param name="matchTag">The tag to implicitly convert from.</param>
        public ImplicitRuleBody(string matchTag)
        {
            ArgumentValidation.CheckNullArgument("matchTag", matchTag);
            MatchTag = matchTag;
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns>A string context describing this object.</returns>
        public override string ToString()
        {
            return "implicit";
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current item.</returns>
        public override int GetHashCode()
        {
            // All instances hash alike, which is consistent with Equals treating every
            // ImplicitRuleBody as equal.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Determines if this object is equivalent to another.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns>True if the two items are equivalent, and false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // MatchTag is ignored, so two implicit bodies with different tags compare equal.
            return obj is ImplicitRuleBody;
        }

        /// <summary>
        /// Processes a rule body before it is added to the grammar.
        /// </summary>
        /// <param name="context">The grammar context for the body.</param>
        /// <param name="resultTag">The result tag of the rule using this body.</param>
        public override void Prepare(GrammarContext context, string resultTag)
        {
            // Passing false presumably lets resolution return null for an unknown tag instead of
            // failing, which the null checks below depend on.
            var resultType = context.ResolveType(resultTag, false);
            var matchType = context.ResolveType(MatchTag, false);

            if (resultType != null || matchType == null) return;
        }

        /// <summary>
        /// Creates delegates for rules methods using this body.
        /// </summary>
        /// <param name="context">The grammar context for the body.</param>
        /// <param name="resultTag">The result tag of the rule using this body.</param>
        /// <param name="scope">The scope for type resolution.</param>
        public override void Realize(GrammarContext context, string resultTag, string scope)
        {
            // Passing true here resolves both types strictly, since a conversion cannot be built
            // without them.
            var matchType = context.ResolveType(MatchTag, true);
            var resultType = context.ResolveType(resultTag, true);
            // Only a conversion from the match type to the result type makes this rule valid;
            // otherwise the missing op_Implicit is reported against the match type.
            var function = ReflectionExtensions.FindConversion(matchType, resultType, true);

            if (function == null)
            {
                throw new MissingMethodException(matchType, "op_Implicit", BindingFlags.Static | BindingFlags.Public, new[] { new RuleElement(MatchTag) } );
            }

            // The conversion becomes the reduce step, turning a value tagged MatchTag into one
            // tagged with the result tag.
            var reduceDelegate = new Func<object, object>(function.Convert);
            var member = new ConversionRule(MatchTag, resultTag, reduceDelegate);
            
            context.AddRule(member, this);
        }
    }
}
