/*
 * Holds a constructed generic type from a GENERICINST element: the generic definition and the
 * argument specs that SignatureReader.ReadType parsed. It resolves by resolving every part in one
 * module and generic context and then constructing the type. It can be matched against a runtime
 * Type or against another spec, part by part: the argument count first, then the definition, then
 * each argument in position.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// An instance of a generic type (GENERICINST): the generic type and its type arguments.
    /// </summary>
    internal class GenericInstTypeSpec : TypeSpec
    {
        public GenericInstTypeSpec(TypeSpec genericType, TypeSpec[] arguments)
        {
            // Both parts are required, because IsComplete, ResolveType and both Matches overloads
            // use them without null checks.
            if (genericType == null) throw new ArgumentNullException("genericType");
            if (arguments == null) throw new ArgumentNullException("arguments");
            this.GenericType = genericType;
            this.Arguments = arguments;
        }

        public TypeSpec GenericType { get; private set; }

        public TypeSpec[] Arguments { get; private set; }

        public override bool IsComplete
        {
            // The spec is complete only if every argument is; the definition is not consulted, and
            // with no arguments the result is true.
            get { return this.Arguments.All(a => a.IsComplete); }
        }

        public override Type ResolveType(Module module, bool throwOnError, Type[] genericTypeArgs, Type[] genericMethodArgs)
        {
            Type definition = this.GenericType.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs);
            Type[] arguments = Array.ConvertAll(this.Arguments, a => a.ResolveType(module, throwOnError, genericTypeArgs, genericMethodArgs));
            // ConvertAll runs before this test, so every argument is resolved even when the
            // definition failed. Any null part gives null instead of reaching MakeGenericType.
            if (definition == null || arguments.Contains(null)) return null;
            return definition.MakeGenericType(arguments);
        }

        /// <summary>
        /// Compares part by part, so that arguments that are generic parameters match unbound
        /// parameters as well as the context's arguments.
        /// </summary>
        public override bool Matches(Type type, Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            if (type == null) throw new ArgumentNullException("type");
            // A non-generic type or an open definition such as List<> cannot be an instance, so it
            // fails before any part is compared.
            if (!type.IsGenericType || type.IsGenericTypeDefinition) return false;
            Type[] arguments = type.GetGenericArguments();
            // Comparing the counts first keeps the argument loop within both arrays.
            if (arguments.Length != this.Arguments.Length) return false;
            if (!this.GenericType.Matches(type.GetGenericTypeDefinition(), module, genericTypeArguments, genericMethodArguments)) return false;
            for (int i = 0; i < arguments.Length; i++)
                if (!this.Arguments[i].Matches(arguments[i], module, genericTypeArguments, genericMethodArguments)) return false;
            return true;
        }

        public override bool Matches(Module ownerModule, TypeSpec other, Module otherModule)
        {
            var spec = other as GenericInstTypeSpec;
            // When matching against another spec, each part is compared with its counterpart, and
            // each side is resolved in its own module.
            if (spec == null || spec.Arguments.Length != this.Arguments.Length) return false;
            if (!this.GenericType.Matches(ownerModule, spec.GenericType, otherModule)) return false;
            for (int i = 0; i < this.Arguments.Length; i++)
                if (!this.Arguments[i].Matches(ownerModule, spec.Arguments[i], otherModule)) return false;
            return true;
        }
    }
}
