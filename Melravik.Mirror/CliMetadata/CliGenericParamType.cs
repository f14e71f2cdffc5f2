using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A generic parameter of a type or method, read from its GenericParam row.
    /// </summary>
    internal class CliGenericParamType : CliTypeBase
    {
        private readonly GenericParamRow _genericParamRow;
        private readonly CliMethodInfo _declaringMethod;

        public CliGenericParamType(GenericParamRow genericParamRow, CliMemberBasicInfo basicInfo, CliMethodInfo declaringMethod)
            : base(basicInfo)
        {
            if (genericParamRow == null) throw new ArgumentNullException("genericParamRow");
            _genericParamRow = genericParamRow;
            _declaringMethod = declaringMethod;
        }

        public override string Name
        {
            get { return CliModule.Metadata.GetString(_genericParamRow.Name); }
        }

        /// <summary>
        /// The namespace of the type that declares the parameter or its method.
        /// </summary>
        public override string Namespace
        {
            get { return DeclaringType != null ? DeclaringType.Namespace : null; }
        }

        /// <summary>
        /// A generic parameter has no full name, as at runtime.
        /// </summary>
        public override string FullName
        {
            get { return null; }
        }

        /// <summary>
        /// For a method's parameter, the method's declaring type.
        /// </summary>
        public override Type DeclaringType
        {
            get { return _declaringMethod != null ? _declaringMethod.DeclaringType : base.DeclaringType; }
        }

        public override MethodBase DeclaringMethod
        {
            get { return _declaringMethod; }
        }

        public override bool IsGenericParameter
        {
            get { return true; }
        }

        public override bool ContainsGenericParameters
        {
            get { return true; }
        }

        public override int GenericParameterPosition
        {
            get { return _genericParamRow.Number; }
        }

        public override GenericParameterAttributes GenericParameterAttributes
        {
            get { return _genericParamRow.Flags; }
        }

        /// <summary>
        /// The constraint types, resolved with the owner's generic parameters (a constraint may
        /// name them, as in where T : IComparable&lt;T&gt;).
        /// </summary>
        public override Type[] GetGenericParameterConstraints()
        {
            Type declaringType = DeclaringType;
            return CliModule.QueryGenericParamConstraints(MetadataToken,
                declaringType != null ? declaringType.GetGenericArguments() : Type.EmptyTypes,
                _declaringMethod != null ? _declaringMethod.GetGenericArguments() : Type.EmptyTypes);
        }

        public override Type[] GetInterfaces()
        {
            return GetGenericParameterConstraints().Where(c => c.IsInterface).ToArray();
        }

        /// <summary>
        /// The class constraint, else ValueType with the struct constraint, else Object.
        /// </summary>
        public override Type BaseType
        {
            get
            {
                Type classConstraint = GetGenericParameterConstraints().FirstOrDefault(c => !c.IsInterface);
                if (classConstraint != null)
                    return classConstraint;
                string baseName = GenericParameterAttributes.HasFlag(GenericParameterAttributes.NotNullableValueTypeConstraint) ? "System.ValueType" : "System.Object";
                return CliModule.CliAssembly.LoadContext.GetType(baseName);
            }
        }

        public override Type[] GetGenericArguments()
        {
            return Type.EmptyTypes;
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return CliModule.GetCustomAttributesFor(MetadataToken);
        }

        protected override TypeAttributes GetAttributeFlagsImpl()
        {
            return TypeAttributes.Public;
        }

        public override Type Reflect()
        {
            Type[] arguments = _declaringMethod != null
                ? CliReflector.Reflect((MethodInfo)_declaringMethod).GetGenericArguments()
                : DeclaringType.Reflect().GetGenericArguments();
            return arguments[GenericParameterPosition];
        }
    }
}
