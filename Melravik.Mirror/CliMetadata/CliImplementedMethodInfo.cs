using iam = Melravik.Mirror.Ia32;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Tables;
using Melravik.Mirror.CliMetadata.Signatures;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A MethodInfo that represents a method which has an implementation of some kind rather
    /// than a blank synthetic or TypeSpec method.
    /// </summary>
    abstract class CliImplementedMethodInfo : CliMethodInfoBase, IMirrorMethodInfo, IMirrorMethodBase, IMatchable<MethodInfo>, IMatchable
    {
        protected internal MethodDefRow methodDefRow;

        public CliImplementedMethodInfo(CliMemberBasicInfo basicInfo, string name, MethodDefRow methodDefRow) : base(basicInfo, name)
        {
            this.methodDefRow = methodDefRow;
        }

        protected internal MethodDefSignature GetSignature()
        {
            return (MethodDefSignature)basicInfo.module.GetSignature(methodDefRow.Signature);
        }

        public override MethodAttributes Attributes
        {
            get { return methodDefRow.Flags; }
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return methodDefRow.ImplFlags;
        }

        MethodBody LoadMethodBody()
        {
            // A native method has no IL body, so null is returned; use GetNativeImplementation
            // instead.
            if (methodDefRow.ImplFlags.HasFlag(MethodImplAttributes.Native))
                return null;
            return basicInfo.module.LoadMethodBody(this, this.Rva);
        }

        public override MethodBody GetMethodBody()
        {
            return LoadMethodBody();
        }

        protected override ParameterInfo[] LoadParameters(out ParameterInfo returnParameter)
        {
            return basicInfo.module.QueryParameters(CodedIndex.FromToken(MetadataToken).RowNumber, this, GetSignature(), out returnParameter);
        }

        public uint Rva
        {
            get { return methodDefRow.Rva; }
        }

        /// <summary>
        /// If the receiving method has a native implementation, return an object which represents the procedure directly
        /// rather than its metadata. For example, the procedure can be disassembled and instrumented.
        /// If the method has no native code in the image, as an internal call (implemented by the
        /// runtime) or an IL method, or if its native implementation has no Rva, this member
        /// returns null.
        /// </summary>
        public iam.NativeProcedureInfo GetNativeImplementation()
        {
            // The code type is two bits: Runtime (3) contains the Native bit (1) as well.
            if ((methodDefRow.ImplFlags & MethodImplAttributes.CodeTypeMask) != MethodImplAttributes.Native)
                return null;
            uint rva = this.Rva;
            // An RVA of 0 means there is no code in the image, so null is returned rather than an
            // exception.
            if (rva == 0)
                return null;
            return basicInfo.module.peModule.GetProcedureAtRva(rva);
        }

        /// <summary>
        /// Return the number of parameters expected by this method.
        /// </summary>
        public int ParameterCount
        {
            get
            {
                // The count comes from the signature, so it includes any parameter that has no
                // Param row.
                return GetSignature().parameters.Length;
            }
        }

        public MethodSemanticsAttributes Semantics
        {
            get
            {
                var methodSemanticsRow = basicInfo.module.QueryMethodSemantics(MetadataToken);
                // A method with no MethodSemantics row reports None.
                return methodSemanticsRow != null ? methodSemanticsRow.Semantics : MethodSemanticsAttributes.None;
            }
        }

        public PropertyInfo Property
        {
            get
            {
                var methodSemanticsRow = basicInfo.module.QueryMethodSemantics(MetadataToken);
                PropertyInfo result = null;
                if (methodSemanticsRow != null)
                {
                    CodedIndex assoc = methodSemanticsRow.Association;
                    // The association can point at a property or an event; each accessor returns
                    // null for the other kind.
                    if (assoc.TableNumber == MetadataTableNumber.Property)
                    {
                        result = basicInfo.module.LoadProperty(assoc.RowNumber, DeclaringType, ReflectedType);
                    }
                }
                return result;
            }
        }

        public EventInfo Event
        {
            get
            {
                var methodSemanticsRow = basicInfo.module.QueryMethodSemantics(MetadataToken);
                EventInfo result = null;
                if (methodSemanticsRow != null)
                {
                    CodedIndex assoc = methodSemanticsRow.Association;
                    if (assoc.TableNumber == MetadataTableNumber.Event)
                    {
                        result = basicInfo.module.LoadEvent(assoc.RowNumber, DeclaringType, ReflectedType);
                    }
                }
                return result;
            }
        }

        public bool Matches(MethodInfo other)
        {
            // Identity is the metadata token plus the module, since tokens are unique only within
            // one module.
            return other != null && other.MetadataToken == MetadataToken && other.Module == Module;
        }

        public bool Matches(object obj)
        {
            return Matches(obj as MethodInfo);
        }
    }
}
