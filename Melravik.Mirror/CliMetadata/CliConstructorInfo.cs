/*
 * Presents a constructor read from metadata through the reflection API. Its name, token, module
 * and declaring and reflected types come from the shared CliMemberBasicInfo, while its flags, RVA
 * and signature come from the MethodDef row. The module builds the parameters once, on first
 * request, from the row number and the decoded signature, and callers receive copies. Invocation,
 * handles and object-returning attribute calls throw NotSupportedException; attribute data and
 * IsDefined are answered by the module by token. Reflect maps back to the runtime constructor by
 * matching the token on the runtime declaring type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Signatures;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An instance or static constructor (.ctor, .cctor) read from its MethodDef row. It carries the
    /// same mirror data as methods, so a constructor shows its RVA too.
    /// </summary>
    internal class CliConstructorInfo : ConstructorInfo, IMirrorMethodInfo
    {
        private readonly MethodDefRow _methodDefRow;
        private readonly CliMemberBasicInfo basicInfo;
        private readonly string _name;
        /// <summary>
        /// Lazy, so the signature is decoded and the parameters queried only on the first
        /// GetParameters call.
        /// </summary>
        private readonly Lazy<ParameterInfo[]> _parameters;

        public CliConstructorInfo(MethodDefRow methodDefRow, CliMemberBasicInfo basicInfo, string name)
        {
            if (methodDefRow == null) throw new ArgumentNullException("methodDefRow");
            _methodDefRow = methodDefRow;
            this.basicInfo = basicInfo;
            _name = name;
            // MetadataToken is read when the lambda first runs, not here; the return parameter is
            // discarded because a constructor returns nothing.
            _parameters = new Lazy<ParameterInfo[]>(() =>
            {
                ParameterInfo returnParameter;
                // The row number is the token's low 24 bits, so token 0x06000012 gives MethodDef
                // row 18.
                return basicInfo.module.QueryParameters(CodedIndex.RowNumberFromToken(MetadataToken), this, GetSignature(), out returnParameter);
            });
        }

        private MethodDefSignature GetSignature()
        {
            // A MethodDef row's signature blob holds a method signature; if the module returns
            // another kind, this cast throws InvalidCastException.
            return (MethodDefSignature)basicInfo.module.GetSignature(_methodDefRow.Signature);
        }

        public override string Name { get { return _name; } }
        public override int MetadataToken { get { return basicInfo.token; } }
        public override Module Module { get { return basicInfo.module; } }
        public override Type DeclaringType { get { return basicInfo.declaringType; } }
        public override Type ReflectedType { get { return basicInfo.reflectedType; } }
        public override MethodAttributes Attributes { get { return _methodDefRow.Flags; } }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return _methodDefRow.ImplFlags;
        }

        public override CallingConventions CallingConvention
        {
            // IsStatic reads the Static flag of Attributes, so only instance constructors get
            // HasThis.
            get { return IsStatic ? CallingConventions.Standard : CallingConventions.Standard | CallingConventions.HasThis; }
        }

        public override ParameterInfo[] GetParameters()
        {
            // The copy keeps callers from changing the cached array that later calls return.
            return (ParameterInfo[])_parameters.Value.Clone();
        }

        public override MethodBody GetMethodBody()
        {
            return basicInfo.module.LoadMethodBody(this, this.Rva);
        }

        public uint Rva
        {
            get { return _methodDefRow.Rva; }
        }

        /// <summary>
        /// Constructors are never native, so there is no native procedure.
        /// </summary>
        public Ia32.NativeProcedureInfo GetNativeImplementation()
        {
            return null;
        }

        public int ParameterCount
        {
            // Counts from the signature alone, so it does not force the lazy parameter list to be
            // built.
            get { return GetSignature().parameters.Length; }
        }

        public bool HasReturnValue
        {
            // A constructor's return type is void, so there is never a return value to report.
            get { return false; }
        }

        public MethodSemanticsAttributes Semantics
        {
            get { return MethodSemanticsAttributes.None; }
        }

        public PropertyInfo Property
        {
            get { return null; }
        }

        public EventInfo Event
        {
            get { return null; }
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
        /// Equal when module, token and declaring type agree (== calls Equals for constructors not
        /// made by the runtime).
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as CliConstructorInfo;
            // Tokens are unique only within one module, so the module is compared by reference.
            // Comparing the declaring type as well makes the same row, reached through two
            // different declaring types, compare unequal.
            return other != null && ReferenceEquals(other.basicInfo.module, basicInfo.module) && other.MetadataToken == MetadataToken
                && object.Equals(other.DeclaringType, DeclaringType);
        }

        public override int GetHashCode()
        {
            // The declaring type is left out of the hash, which stays consistent with Equals
            // because equal constructors share both module and token.
            return basicInfo.module.GetHashCode() ^ MetadataToken;
        }

        /// <summary>
        /// Returns the runtime constructor with this token on the runtime declaring type.
        /// </summary>
        public ConstructorInfo Reflect()
        {
            // Static constructors are included in the search; First throws
            // InvalidOperationException when no runtime constructor carries this token.
            return CliReflector.Reflect(DeclaringType)
                .GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(c => c.MetadataToken == MetadataToken);
        }
    }
}
