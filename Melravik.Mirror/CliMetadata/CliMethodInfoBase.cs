using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Base of the methods read from metadata. It answers what every method answers the same way:
    /// identity, parameters, return type, calling convention, base definition and attributes.
    /// Invoking and runtime handles are not supported.
    /// </summary>
    internal abstract class CliMethodInfoBase : MethodInfo
    {
        protected CliMemberBasicInfo basicInfo;
        private readonly string _name;
        private readonly Lazy<Tuple<ParameterInfo[], ParameterInfo>> _parameters;

        protected CliMethodInfoBase(CliMemberBasicInfo basicInfo, string name)
        {
            if (basicInfo.module == null) throw new ArgumentNullException("basicInfo.module");
            this.basicInfo = basicInfo;
            _name = name;
            _parameters = new Lazy<Tuple<ParameterInfo[], ParameterInfo>>(() =>
            {
                ParameterInfo returnParameter;
                ParameterInfo[] parameters = LoadParameters(out returnParameter);
                return Tuple.Create(parameters, returnParameter);
            });
        }

        /// <summary>
        /// Builds the parameters, and the return parameter when the method returns a value.
        /// </summary>
        protected abstract ParameterInfo[] LoadParameters(out ParameterInfo returnParameter);

        /// <summary>
        /// Gets a value indicating whether the method returns a value (the return type is not
        /// void).
        /// </summary>
        public virtual bool HasReturnValue
        {
            get { return !IsVoid(ReturnType); }
        }

        private static bool IsVoid(Type type)
        {
            return type.FullName == "System.Void";
        }

        public override string Name { get { return _name; } }
        public override int MetadataToken { get { return basicInfo.token; } }
        public override Module Module { get { return basicInfo.module; } }
        public override Type DeclaringType { get { return basicInfo.declaringType; } }
        public override Type ReflectedType { get { return basicInfo.reflectedType; } }

        /// <summary>
        /// Returns a copy, so callers cannot change the cached parameters.
        /// </summary>
        public override ParameterInfo[] GetParameters()
        {
            return (ParameterInfo[])_parameters.Value.Item1.Clone();
        }

        /// <summary>
        /// Null when the method returns nothing.
        /// </summary>
        public override ParameterInfo ReturnParameter
        {
            get { return _parameters.Value.Item2; }
        }

        /// <summary>
        /// The return parameter's type, or the corlib's void when there is none.
        /// </summary>
        public override Type ReturnType
        {
            get
            {
                ParameterInfo returnParameter = ReturnParameter;
                if (returnParameter != null)
                    return returnParameter.ParameterType;
                return basicInfo.module.CliAssembly.LoadContext.GetType(SystemTypes.Void.FullName) ?? SystemTypes.Void;
            }
        }

        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get { return ReturnParameter; }
        }

        /// <summary>
        /// Standard, with HasThis for instance methods.
        /// </summary>
        public override CallingConventions CallingConvention
        {
            get { return IsStatic ? CallingConventions.Standard : CallingConventions.Standard | CallingConventions.HasThis; }
        }

        public override Type[] GetGenericArguments()
        {
            return Type.EmptyTypes;
        }

        /// <summary>
        /// A generic method definition is its own definition; any other method has none.
        /// </summary>
        public override MethodInfo GetGenericMethodDefinition()
        {
            if (!IsGenericMethodDefinition) throw new InvalidOperationException();
            return this;
        }

        /// <summary>
        /// Returns the method this one overrides at the top of its chain: for a virtual method that
        /// is not a new slot, the nearest base type's virtual method with the same name, generic
        /// arity and parameter types, followed up recursively; otherwise the method itself.
        /// </summary>
        public override MethodInfo GetBaseDefinition()
        {
            if (!IsVirtual || IsStatic || (Attributes & MethodAttributes.NewSlot) != 0 || DeclaringType == null)
                return this;
            Type[] parameterTypes = GetParameters().Select(p => p.ParameterType).ToArray();
            int arity = IsGenericMethod ? GetGenericArguments().Length : 0;
            for (Type type = DeclaringType.BaseType; type != null; type = type.BaseType)
            {
                MethodInfo candidate = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.IsVirtual && m.Name == Name
                        && (m.IsGenericMethod ? m.GetGenericArguments().Length : 0) == arity
                        && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes, MemberEqualityComparer.Instance));
                if (candidate != null)
                    return candidate.GetBaseDefinition();
            }
            return this;
        }

        public override RuntimeMethodHandle MethodHandle
        {
            get { throw new NotSupportedException(); }
        }

        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return basicInfo.module.GetCustomAttributesFor(MetadataToken);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return basicInfo.module.IsAttributeDefinedOn(MetadataToken, attributeType, inherit);
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new NotSupportedException();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Methods are equal when module, token, declaring type and generic arguments agree: the
        /// module caches them only weakly, and == calls Equals for methods not made by the runtime.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as CliMethodInfoBase;
            return other != null && ReferenceEquals(other.basicInfo.module, basicInfo.module) && other.MetadataToken == MetadataToken
                && object.Equals(other.DeclaringType, DeclaringType)
                && other.GetGenericArguments().SequenceEqual(GetGenericArguments());
        }

        public override int GetHashCode()
        {
            return basicInfo.module.GetHashCode() ^ MetadataToken;
        }
    }
}
