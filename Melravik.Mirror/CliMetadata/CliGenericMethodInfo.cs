/*
 * Represents a generic method instantiated with concrete type arguments. It shares its
 * definition's metadata row, so attributes, body and signature come from that row.
 * GetGenericArguments returns the stored arguments, and GetGenericMethodDefinition returns the
 * definition.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    class CliGenericMethodInfo : CliImplementedMethodInfo
    {
        CliMethodInfo _definition;
        Type[] _genericArguments;

        internal CliGenericMethodInfo(CliMemberBasicInfo basicInfo, CliMethodInfo definition, string name, Type[] genericArguments)
            : base(basicInfo, name, definition.methodDefRow)
        {
            _definition = definition;
            // GetGenericArguments hands this same array to callers, without a copy.
            _genericArguments = genericArguments;
        }

        public override bool IsGenericMethod
        {
            get { return true; }
        }

        public override Type[] GetGenericArguments()
        {
            return _genericArguments;
        }

        protected override ParameterInfo[] LoadParameters(out ParameterInfo returnParameter)
        {
            return basicInfo.module.QueryParameters(CodedIndex.FromToken(MetadataToken).RowNumber, this, GetSignature(), out returnParameter);
        }

        public override MethodInfo GetGenericMethodDefinition()
        {
            return _definition;
        }
    }

}
