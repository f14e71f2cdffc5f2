/*
 * Stands in for a constructor that has no metadata row. It is built entirely from the values
 * passed to its constructor. It claims each given parameter by setting that parameter's owner, so
 * the parameter types resolve against this constructor's declaring type. It hands out copies of
 * its parameter array. Asking for its body or attributes yields nothing, while invoking it, asking
 * for its handle or asking for attribute objects throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A constructor that has no metadata of its own, such as the constructors the runtime
    /// provides on array types. It has no body and no attributes.
    /// </summary>
    internal class CliSyntheticConstructorInfo : ConstructorInfo
    {
        private readonly CliModule _module;
        private readonly Type _declaringType;
        private readonly string _name;
        private readonly MethodAttributes _attributes;
        private readonly MethodImplAttributes _implAttributes;
        private readonly CliParameterInfo[] _parameters;

        public CliSyntheticConstructorInfo(CliModule module, Type declaringType, string name, MethodAttributes attributes, MethodImplAttributes implAttributes, CliParameterInfo[] parameters)
        {
            _module = module;
            _declaringType = declaringType;
            _name = name;
            _attributes = attributes;
            _implAttributes = implAttributes;
            _parameters = parameters;
            // Ownership moves here, so a parameter object passed to two members keeps only the
            // last owner; each member needs its own parameter objects. The array must not be null,
            // because the loop reads every element.
            foreach (var parameter in parameters)
                parameter.owner = this;
        }

        public override string Name { get { return _name; } }
        public override Module Module { get { return _module; } }
        public override Type DeclaringType { get { return _declaringType; } }
        /// <summary>
        /// No separate reflected type is tracked, so the constructor always reports the type it was
        /// built for.
        /// </summary>
        public override Type ReflectedType { get { return _declaringType; } }
        public override MethodAttributes Attributes { get { return _attributes; } }

        /// <summary>
        /// A MethodDef token with row 0: the constructor has no row.
        /// </summary>
        public override int MetadataToken { get { return (int)MetadataTokenType.MethodDef; } }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return _implAttributes;
        }

        public override CallingConventions CallingConvention
        {
            // HasThis is fixed, without checking the Static flag in the given attributes.
            get { return CallingConventions.Standard | CallingConventions.HasThis; }
        }

        public override ParameterInfo[] GetParameters()
        {
            // Returns a copy, so callers cannot reorder or replace the parameters this constructor
            // keeps.
            return (ParameterInfo[])_parameters.Clone();
        }

        public override MethodBody GetMethodBody()
        {
            // Null, because there is no IL to return.
            return null;
        }

        public override RuntimeMethodHandle MethodHandle
        {
            get { throw new NotSupportedException(); }
        }

        public override object Invoke(BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            // Returns an empty list rather than throwing, since there is no row for attributes to
            // belong to.
            return new CustomAttributeData[0];
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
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
