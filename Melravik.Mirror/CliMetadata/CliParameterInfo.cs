using System;
using System.Collections.Generic;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Signatures;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A parameter (or return value) read from metadata. Its name, flags and token come from its
    /// Param row, when it has one; its type comes from the method signature, resolved with the
    /// generic arguments of its method and the method's declaring type.
    /// </summary>
    internal class CliParameterInfo : ParameterInfo
    {
        private readonly CliMemberBasicInfo basicInfo;
        private readonly string _name;
        private readonly ParameterAttributes _attributes;
        private readonly int _sequence;
        private readonly Param _signature;
        private Type _type;

        /// <summary>
        /// The method the parameter belongs to; set by whoever builds the method's parameters.
        /// </summary>
        internal MethodBase owner;

        /// <summary>
        /// <paramref name="sequence"/> is the Param row's sequence number: 0 for the return value,
        /// 1 for the first parameter. <paramref name="typeOrNull"/>, when given, is the type, and
        /// the signature is not resolved.
        /// </summary>
        public CliParameterInfo(CliMemberBasicInfo basicInfo, string name, ParameterAttributes attributes, int sequence, Param signature, Type typeOrNull)
        {
            this.basicInfo = basicInfo;
            _name = name;
            _attributes = attributes;
            _sequence = sequence;
            _signature = signature;
            _type = typeOrNull;
        }

        public override string Name { get { return _name; } }
        public override ParameterAttributes Attributes { get { return _attributes; } }

        /// <summary>
        /// Zero-based; -1 for the return value.
        /// </summary>
        public override int Position { get { return _sequence - 1; } }
        public override MemberInfo Member { get { return owner; } }

        /// <summary>
        /// The Param token; its row is 0 when the parameter has no Param row.
        /// </summary>
        public override int MetadataToken { get { return basicInfo.token; } }

        public override Type ParameterType
        {
            get
            {
                if (_type == null)
                {
                    Type declaringType = owner != null ? owner.DeclaringType : basicInfo.declaringType;
                    Type[] typeArguments = declaringType != null ? declaringType.GetGenericArguments() : Type.EmptyTypes;
                    Type[] methodArguments = owner != null && owner.IsGenericMethod ? owner.GetGenericArguments() : Type.EmptyTypes;
                    _type = _signature.ResolveType(basicInfo.module, true, typeArguments, methodArguments);
                }
                return _type;
            }
        }

        private object QueryDefaultValue()
        {
            return CodedIndex.IsNullToken(MetadataToken) ? DBNull.Value : basicInfo.module.QueryConstantValue(MetadataToken);
        }

        /// <summary>
        /// The Constant row's value; DBNull.Value when there is none.
        /// </summary>
        public override object DefaultValue { get { return QueryDefaultValue(); } }
        public override object RawDefaultValue { get { return QueryDefaultValue(); } }
        public override bool HasDefaultValue { get { return QueryDefaultValue() != DBNull.Value; } }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return CodedIndex.IsNullToken(MetadataToken) ? new CustomAttributeData[0] : basicInfo.module.GetCustomAttributesFor(MetadataToken);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return !CodedIndex.IsNullToken(MetadataToken) && basicInfo.module.IsAttributeDefinedOn(MetadataToken, attributeType, inherit);
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new NotSupportedException();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            throw new NotSupportedException();
        }
    }
}
