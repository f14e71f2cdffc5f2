using System;
using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// An attribute that specifies that a method is capable of implementing an expression action.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ExpressionActionAttribute : Attribute
	{
        /// <summary>
        /// Gets or sets the expression action name supported by the method.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _actionName;

        /// <summary>
        /// Gets or sets the expression action name supported by the method.
        /// </summary>
        public string ActionName
        {
            get => _actionName;
            private set => _actionName = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionActionAttribute" /> class.
        /// </summary>
        /// <param name="actionName">Name of the action.</param>
        public ExpressionActionAttribute(string actionName)
		{
			// An empty action name is accepted; only null is rejected.
			if (actionName == null) {
				throw new ArgumentNullException("actionName");
			}

			ActionName = actionName;
		}
	}
}
