/*
 * Abstract SignatureElement whose subclasses turn themselves into a reflection Type, given a
 * module and the type and method generic arguments.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    public abstract class TypedElement : SignatureElement
    {
        protected TypedElement()
        {
        }

        public abstract Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs);
    }
}
