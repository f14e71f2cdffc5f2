using System;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Signatures;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A local variable of a method body, read from its local variable signature. Its type is
    /// resolved with the generic arguments of the method and of the method's declaring type.
    /// </summary>
    internal class CliLocalInfo : LocalVariableInfo
    {
        private readonly VariableSignature _signature;
        private readonly MethodBase _method;
        private readonly int _index;
        private readonly bool _pinned;
        private Type _type;

        public CliLocalInfo(VariableSignature signature, MethodBase method, int index, bool pinned)
        {
            if (signature == null) throw new ArgumentNullException("signature");
            if (method == null) throw new ArgumentNullException("method");
            _signature = signature;
            _method = method;
            _index = index;
            _pinned = pinned;
        }

        public override int LocalIndex { get { return _index; } }
        public override bool IsPinned { get { return _pinned; } }

        /// <summary>
        /// By-ref locals come back as by-ref types.
        /// </summary>
        public override Type LocalType
        {
            get
            {
                if (_type == null)
                {
                    Type declaringType = _method.DeclaringType;
                    Type[] typeArguments = declaringType != null ? declaringType.GetGenericArguments() : Type.EmptyTypes;
                    Type[] methodArguments = _method.IsGenericMethod ? _method.GetGenericArguments() : Type.EmptyTypes;
                    _type = _signature.ResolveType(_method.Module, true, typeArguments, methodArguments);
                }
                return _type;
            }
        }
    }
}
