using System;
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A dependency on a method or constructor definition.
    /// </summary>
    public class MsilMethodDependency : MsilMemberDependency
    {
        public MsilMethodDependency(Module targetModule, int metadataToken, MsilMethodUsage usage, int offset)
            : base(targetModule, metadataToken, offset)
        {
            Usage = usage;
        }

        public MsilMethodUsage Usage { get; private set; }

        /// <summary>
        /// The callee when its token names no row (the Get, Set and Address methods of an array
        /// type), which is kept as it is.
        /// </summary>
        private MethodBase _method;

        /// <summary>
        /// A dependency on the method that defines <paramref name="method"/>: the definition of a
        /// generic method instance. A method of a generic type instance has its definition's token.
        /// A method without a row of its own is kept.
        /// </summary>
        public static MsilMethodDependency FromMethod(MethodBase method, MsilMethodUsage usage, int offset)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            var methodInfo = method as MethodInfo;
            if (methodInfo != null && methodInfo.IsGenericMethod && !methodInfo.IsGenericMethodDefinition)
                method = methodInfo.GetGenericMethodDefinition();
            return new MsilMethodDependency(method.Module, method.MetadataToken, usage, offset) { _method = (method.MetadataToken & 0x00FFFFFF) == 0 ? method : null };
        }

        public MethodBase GetMethodDependency()
        {
            return _method ?? TargetModule.ResolveMethod(MetadataToken);
        }
    }
}
