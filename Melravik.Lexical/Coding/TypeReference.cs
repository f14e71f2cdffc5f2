/*
 * Abstract base for a named type reference that resolves to a runtime type through a scope and
 * prints as its name.
 */
namespace Melravik.Lexical.Coding
{
    public abstract class TypeReference : Element
    {
        public abstract string TypeName { get; }

        public abstract System.Type Resolve(Expressions.IScope scope);

        public override string ToString()
        {
            return TypeName;
        }

        protected TypeReference()
        { }
    }
}
