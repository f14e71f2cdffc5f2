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
        /// A dependency on the method that defines <paramref name="method"/>: the definition of a
        /// generic method instance. A method of a generic type instance has its definition's token.
        /// </summary>
        public static MsilMethodDependency FromMethod(MethodBase method, MsilMethodUsage usage, int offset)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            var methodInfo = method as MethodInfo;
            if (methodInfo != null && methodInfo.IsGenericMethod && !methodInfo.IsGenericMethodDefinition)
                method = methodInfo.GetGenericMethodDefinition();
            return new MsilMethodDependency(method.Module, method.MetadataToken, usage, offset);
        }

        public MethodBase GetMethodDependency()
        {
            return TargetModule.ResolveMethod(MetadataToken);
        }
    }
}
