using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A type defined by a TypeDef row: the generic definition itself, or, when built with type
    /// arguments, an instance of it that shares the definition's row and token.
    /// </summary>
    internal class CliType : CliImplementedType
    {
        private readonly TypeDefRow _typeDefRow;
        private readonly Type[] _genericArguments;
        private readonly Lazy<Type[]> _genericParameters;
        private readonly Lazy<Type> _baseType;

        public CliType(TypeDefRow typeDefRow, CliMemberBasicInfo basicInfo)
            : this(typeDefRow, basicInfo, null)
        {
        }

        /// <summary>
        /// <paramref name="genericArguments"/> is null for the definition.
        /// </summary>
        public CliType(TypeDefRow typeDefRow, CliMemberBasicInfo basicInfo, Type[] genericArguments)
            : base(basicInfo)
        {
            if (typeDefRow == null) throw new ArgumentNullException("typeDefRow");
            _typeDefRow = typeDefRow;
            _genericArguments = genericArguments;
            // Loaded once, so every call hands out the same parameter objects.
            _genericParameters = new Lazy<Type[]>(() => CliModule.QueryGenericParams(this, this));
            _baseType = new Lazy<Type>(LoadBaseType);
        }

        internal override TypeDefRow TypeDefRow
        {
            get { return _typeDefRow; }
        }

        public override string Name
        {
            get { return CliModule.Metadata.GetString(_typeDefRow.TypeName); }
        }

        /// <summary>
        /// Nested types report the namespace of their outermost declaring type, as the runtime does.
        /// </summary>
        public override string Namespace
        {
            get { return IsNested ? DeclaringType.Namespace : CliModule.Metadata.GetString(_typeDefRow.TypeNamespace); }
        }

        /// <summary>
        /// An instance adds its arguments, assembly-qualified, as the runtime writes them; it has
        /// no full name when an argument is a generic parameter.
        /// </summary>
        public override string FullName
        {
            get
            {
                string definitionName = base.FullName;
                if (_genericArguments == null)
                    return definitionName;
                string[] arguments = _genericArguments.Select(a => a.AssemblyQualifiedName).ToArray();
                if (arguments.Contains(null))
                    return null;
                return definitionName + "[" + string.Join(",", arguments.Select(a => "[" + a + "]")) + "]";
            }
        }

        private Type LoadBaseType()
        {
            CodedIndex extends = _typeDefRow.Extends;
            return extends.IsNull ? null : CliModule.ResolveType(extends.Token, GetGenericArguments(), null);
        }

        /// <summary>
        /// The Extends type, resolved with this type's generic arguments; null for interfaces and
        /// System.Object.
        /// </summary>
        public override Type BaseType
        {
            get { return _baseType.Value; }
        }

        protected override TypeAttributes GetAttributeFlagsImpl()
        {
            return _typeDefRow.Flags;
        }

        /// <summary>
        /// Value types derive from System.ValueType or System.Enum; System.Enum itself does not
        /// count.
        /// </summary>
        protected override bool IsValueTypeImpl()
        {
            Type baseType = BaseType;
            return baseType != null && (baseType.FullName == "System.Enum" || baseType.FullName == "System.ValueType" && FullName != "System.Enum");
        }

        /// <summary>
        /// The definition's generic parameters, or the instance's arguments.
        /// </summary>
        public override Type[] GetGenericArguments()
        {
            return _genericArguments ?? _genericParameters.Value;
        }

        public override bool IsGenericType
        {
            get { return GetGenericArguments().Length > 0; }
        }

        public override bool IsGenericTypeDefinition
        {
            get { return _genericArguments == null && IsGenericType; }
        }

        public override bool ContainsGenericParameters
        {
            get { return GetGenericArguments().Any(a => a.ContainsGenericParameters); }
        }

        public override Type GetGenericTypeDefinition()
        {
            if (!IsGenericType) throw new InvalidOperationException();
            return _genericArguments == null ? this : CliModule.ResolveType(MetadataToken);
        }

        /// <summary>
        /// Returns an instance with the definition's row and token, so its members load from the
        /// same rows.
        /// </summary>
        public override Type MakeGenericType(params Type[] typeArguments)
        {
            if (typeArguments == null) throw new ArgumentNullException("typeArguments");
            if (!IsGenericTypeDefinition) throw new InvalidOperationException();
            if (typeArguments.Length != GetGenericArguments().Length) throw new ArgumentException("Incorrect number of type arguments", "typeArguments");
            return new CliType(_typeDefRow, basicInfo, (Type[])typeArguments.Clone());
        }

        /// <summary>
        /// Layout kind and character set from the flags, packing and size from the ClassLayout row
        /// (a packing of 0 reads as the default, 8). Interfaces have none.
        /// </summary>
        public override StructLayoutAttribute StructLayoutAttribute
        {
            get
            {
                if (IsInterface) return null;
                TypeAttributes flags = _typeDefRow.Flags;
                LayoutKind layout = (flags & TypeAttributes.LayoutMask) == TypeAttributes.ExplicitLayout ? LayoutKind.Explicit
                    : (flags & TypeAttributes.LayoutMask) == TypeAttributes.SequentialLayout ? LayoutKind.Sequential : LayoutKind.Auto;
                CharSet charSet = (flags & TypeAttributes.StringFormatMask) == TypeAttributes.UnicodeClass ? CharSet.Unicode
                    : (flags & TypeAttributes.StringFormatMask) == TypeAttributes.AutoClass ? CharSet.Auto : CharSet.Ansi;
                ClassLayoutRow classLayout = CliModule.QueryClassLayout(MetadataToken);
                return new StructLayoutAttribute(layout)
                {
                    CharSet = charSet,
                    Pack = classLayout == null || classLayout.PackingSize == 0 ? 8 : classLayout.PackingSize,
                    Size = classLayout == null ? 0 : (int)classLayout.ClassSize
                };
            }
        }

        /// <summary>
        /// Loads the runtime type through the runtime assembly, by token; instances are built from
        /// the runtime definition and arguments.
        /// </summary>
        public override Type Reflect()
        {
            Type definition = CliModule.CliAssembly.Reflect().GetModule(CliModule.Name).ResolveType(MetadataToken);
            return _genericArguments == null ? definition : definition.MakeGenericType(_genericArguments.Select(CliReflector.Reflect).ToArray());
        }
    }
}
