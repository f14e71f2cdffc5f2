namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// A variable reference identified only by name and resolved against the scope each time it is
    /// determined.
    /// </summary>
    public class UnboundVariableReferenceExpression : VariableReferenceExpression
    {
        private string _variableName;

        public override string VariableName
        {
            get { return _variableName; }
        }

        public UnboundVariableReferenceExpression(string variableName)
        {
            ArgumentValidation.CheckNullArgument("variableName", variableName);

            _variableName = variableName;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return VariableName.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return VariableName;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var reference = obj as UnboundVariableReferenceExpression;

            // Names are compared ordinally and are case-sensitive, matching the string hash code.
            return reference != null && VariableName == reference.VariableName;
        }

        protected override Variable DetermineVariable(IScope scope, out bool isRecursive)
        {
            // Whatever the scope returns, including null for an unknown name, is passed through
            // unchanged; without a scope the name resolves to nothing.
            var variable = scope == null ? null : scope.ResolveVariable(VariableName);

            isRecursive = false;

            return variable;
        }
    }
}
