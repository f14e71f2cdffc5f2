using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// A dotted name held as an ordered list of segments, e.g. elements "a" and "b" print as "a.b".
    /// </summary>
    public class Identifier
    {
        /// <summary>
        /// Gets the text elements that make up the identifier in secuence order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<string> Elements { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Identifier"/> class.
        /// </summary>
        public Identifier()
        {
            Elements = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Identifier"/> class.
        /// </summary>
        /// <param name="name">The name to initialize the identifier.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
        public Identifier(string name)
            : this()
        {
            ArgumentValidation.CheckNullArgument("name", name);

            AppendName(name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Identifier"/> class.
        /// </summary>
        /// <param name="elements">One or more elements that make up the identifier in sequential order.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is null.</exception>
        public Identifier(IEnumerable<string> elements)
        {
            ArgumentValidation.CheckNullArgument("elements", elements);

            // The sequence is copied, so later changes to the source do not affect the identifier.
            Elements = new List<string>(elements);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Join(".", Elements);
        }

        /// <summary>
        /// Appends the specified name to the identifier.
        /// </summary>
        /// <param name="name">The name to add to the identifier.</param>
        public void AppendName(string name)
        {
            // No null check is made here. Only the string constructor and the + operator reject
            // null names.
            Elements.Add(name);
        }

        /// <summary>
        /// Joins the second element as a suffix to the first element of the path.
        /// </summary>
        /// <param name="identifier">The base identifier.</param>
        /// <param name="element">The additional element to join.</param>
        /// <returns>
        /// An identifier instance that includes the original segments plus the newly specified element.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="identifier"/> is null; or <paramref name="element"/> is null.</exception>
        public static Identifier operator +(Identifier identifier, string element)
        {
            ArgumentValidation.CheckNullArgument("identifier", identifier);
            ArgumentValidation.CheckNullArgument("element", element);

            // The operator returns a new identifier and leaves the left operand unchanged.
            return new Identifier(identifier.Elements.Concat(new string[] { element }));
        }

        /// <summary>
        /// A string converts to a single-segment identifier. The dots are not split, so "a.b"
        /// becomes one element.
        /// </summary>
        public static implicit operator Identifier(string name)
        {
            return new Identifier(name);
        }
    }
}
