using System;
using System.Diagnostics;
using System.Reflection;
namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Provides access to well-known runtime instances from the Common Language Runtime Library (mscorlib).
    /// </summary>
    /// <subsystem>Metadata and Reference Model</subsystem>
    /// <permission>This class is thread-safe.</permission>
    internal class ClrTypes
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type valueType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type intPtrType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type booleanType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type charType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type sByteType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type byteType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type int16Type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type uInt16Type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type int32Type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type uInt32Type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type int64Type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type uInt64Type;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type singleFloatType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type doubleFloatType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type uIntPtrType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type objectType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type stringType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type voidType;
        /// <summary>
        /// Resolves the built-in types from the given assembly rather than from the running
        /// runtime, so the returned Type objects belong to the inspected library.
        /// </summary>
        internal ClrTypes(Assembly clrAssembly)
        {
            // The assembly is required up front; every property below is resolved from it and
            // nothing is resolved later.
            if (clrAssembly == null)
                throw new ArgumentNullException("clrAssembly");

            // All types are loaded once here; after construction the properties only read fields,
            // since the setters are private.
            LoadSystemTypes(clrAssembly);
        }

        /// <summary>
        /// Each lookup uses the full name of the host runtime's type to find the matching type in
        /// the given assembly. Assembly.GetType with a name only returns null when no such type
        /// exists, so any property may be null if the assembly does not define that type.
        /// </summary>
        private void LoadSystemTypes(Assembly clrAssembly)
        {
            // The list covers ValueType and the primitive types; the order of the lookups does not
            // matter because each one is independent.
            this.ValueType = clrAssembly.GetType(SystemTypes.ValueType.FullName);
            this.IntPtrType = clrAssembly.GetType(SystemTypes.IntPtr.FullName);
            this.BooleanType = clrAssembly.GetType(SystemTypes.Boolean.FullName);
            this.CharType = clrAssembly.GetType(SystemTypes.Char.FullName);
            this.SByteType = clrAssembly.GetType(SystemTypes.SByte.FullName);
            this.ByteType = clrAssembly.GetType(SystemTypes.Byte.FullName);
            this.Int16Type = clrAssembly.GetType(SystemTypes.Int16.FullName);
            this.UInt16Type = clrAssembly.GetType(SystemTypes.UInt16.FullName);
            this.Int32Type = clrAssembly.GetType(SystemTypes.Int32.FullName);
            this.UInt32Type = clrAssembly.GetType(SystemTypes.UInt32.FullName);
            this.Int64Type = clrAssembly.GetType(SystemTypes.Int64.FullName);
            this.UInt64Type = clrAssembly.GetType(SystemTypes.UInt64.FullName);
            this.SingleFloatType = clrAssembly.GetType(SystemTypes.Single.FullName);
            this.DoubleFloatType = clrAssembly.GetType(SystemTypes.Double.FullName);
            this.UIntPtrType = clrAssembly.GetType(SystemTypes.UIntPtr.FullName);

            // Object, String and Void are reference or special types, kept apart from the
            // primitive value types above.
            this.ObjectType = clrAssembly.GetType(SystemTypes.Object.FullName);
            this.StringType = clrAssembly.GetType(SystemTypes.String.FullName);
            this.VoidType = clrAssembly.GetType(SystemTypes.Void.FullName);
        }

        /// <summary>
        /// Gets the system type for System.ValueType.
        /// </summary>
        public Type ValueType { get => valueType; private set => valueType = value; }

        /// <summary>
        /// Gets the system type for System.IntPtr.
        /// </summary>
        public Type IntPtrType { get => intPtrType; private set => intPtrType = value; }

        /// <summary>
        /// Gets the system type for System.Boolean.
        /// </summary>
        public Type BooleanType { get => booleanType; private set => booleanType = value; }

        /// <summary>
        /// Gets the system type for System.Char.
        /// </summary>
        public Type CharType { get => charType; private set => charType = value; }

        /// <summary>
        /// Gets the system type for System.SByte.
        /// </summary>
        public Type SByteType { get => sByteType; private set => sByteType = value; }

        /// <summary>
        /// Gets the system type for System.Byte.
        /// </summary>
        public Type ByteType { get => byteType; private set => byteType = value; }

        /// <summary>
        /// Gets the system type for System.Int16.
        /// </summary>
        public Type Int16Type { get => int16Type; private set => int16Type = value; }

        /// <summary>
        /// Gets the system type for System.UInt16.
        /// </summary>
        public Type UInt16Type { get => uInt16Type; private set => uInt16Type = value; }

        /// <summary>
        /// Gets the system type for System.Int32.
        /// </summary>
        public Type Int32Type { get => int32Type; private set => int32Type = value; }

        /// <summary>
        /// Gets the system type for System.UInt32.
        /// </summary>
        public Type UInt32Type { get => uInt32Type; private set => uInt32Type = value; }

        /// <summary>
        /// Gets the system type for System.Int64.
        /// </summary>
        public Type Int64Type { get => int64Type; private set => int64Type = value; }

        /// <summary>
        /// Gets the system type for System.UInt64.
        /// </summary>
        public Type UInt64Type { get => uInt64Type; private set => uInt64Type = value; }

        /// <summary>
        /// Gets the system type for System.Single.
        /// </summary>
        public Type SingleFloatType { get => singleFloatType; private set => singleFloatType = value; }

        /// <summary>
        /// Gets the system type for System.Double.
        /// </summary>
        public Type DoubleFloatType { get => doubleFloatType; private set => doubleFloatType = value; }

        /// <summary>
        /// Gets the system type for System.UIntPtr.
        /// </summary>
        public Type UIntPtrType { get => uIntPtrType; private set => uIntPtrType = value; }

        /// <summary>
        /// Gets the system type for System.Object.
        /// </summary>
        public Type ObjectType { get => objectType; private set => objectType = value; }

        /// <summary>
        /// Gets the system type for System.String
        /// </summary>
        public Type StringType { get => stringType; private set => stringType = value; }

        /// <summary>
        /// Gets the system type for System.Void.
        /// </summary>
        public Type VoidType { get => voidType; private set => voidType = value; }
    }
}
