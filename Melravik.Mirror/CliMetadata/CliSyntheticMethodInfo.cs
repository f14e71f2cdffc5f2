using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A method that has no metadata of its own, such as the Get, Set and Address methods the
    /// runtime provides on array types. It has no body and overrides nothing.
    /// </summary>
    internal class CliSyntheticMethodInfo : CliMethodInfoBase
    {
        private readonly CliParameterInfo[] _parameters;
        private readonly CliParameterInfo _returnParameter;
        private readonly MethodAttributes _attributes;
        private readonly MethodImplAttributes _implAttributes;

        /// <summary>
        /// <paramref name="returnParameter"/> is null for a method that returns nothing.
        /// </summary>
        public CliSyntheticMethodInfo(CliMemberBasicInfo basicInfo, string name, CliParameterInfo[] parameters, CliParameterInfo returnParameter, MethodAttributes attributes, MethodImplAttributes implAttributes)
            : base(basicInfo, name)
        {
            _parameters = parameters;
            _returnParameter = returnParameter;
            _attributes = attributes;
            _implAttributes = implAttributes;
            foreach (var parameter in parameters)
                parameter.owner = this;
            if (returnParameter != null)
                returnParameter.owner = this;
        }

        protected override ParameterInfo[] LoadParameters(out ParameterInfo returnParameter)
        {
            returnParameter = _returnParameter;
            return _parameters;
        }

        public override MethodAttributes Attributes
        {
            get { return _attributes; }
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return _implAttributes;
        }

        public override MethodBody GetMethodBody()
        {
            return null;
        }

        public override MethodInfo GetBaseDefinition()
        {
            return this;
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return new CustomAttributeData[0];
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }
    }
}
