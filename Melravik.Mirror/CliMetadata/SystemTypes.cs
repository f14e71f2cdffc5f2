using System;
namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Encapsulates System namespace identifiers.
    /// </summary>
    /// <subsystem>Metadata and Reference Model</subsystem>
    public static class SystemTypes
    {
        /// <summary>
        /// The Void type.
        /// </summary>
        public static readonly Type Void = typeof(void);

        /// <summary>
        /// The IntPtr type.
        /// </summary>
        public static readonly Type IntPtr = typeof(IntPtr);

        /// <summary>
        /// The UIntPtr type.
        /// </summary>
        public static readonly Type UIntPtr = typeof(UIntPtr);

        /// <summary>
        /// The Boolean type.
        /// </summary>
        public static readonly Type Boolean = typeof(Boolean);

        /// <summary>
        /// The Char type.
        /// </summary>
        public static readonly Type Char = typeof(Char);

        /// <summary>
        /// The Single type.
        /// </summary>
        public static readonly Type Single = typeof(Single);

        /// <summary>
        /// The Double type.
        /// </summary>
        public static readonly Type Double = typeof(Double);

        /// <summary>
        /// The Byte type.
        /// </summary>
        public static readonly Type Byte = typeof(Byte);

        /// <summary>
        /// The SByte type.
        /// </summary>
        public static readonly Type SByte = typeof(SByte);

        /// <summary>
        /// The Int16 type.
        /// </summary>
        public static readonly Type Int16 = typeof(Int16);

        /// <summary>
        /// The UInt16 type.
        /// </summary>
        public static readonly Type UInt16 = typeof(UInt16);

        /// <summary>
        /// The Int32 type.
        /// </summary>
        public static readonly Type Int32 = typeof(Int32);

        /// <summary>
        /// The UInt32 type.
        /// </summary>
        public static readonly Type UInt32 = typeof(UInt32);

        /// <summary>
        /// The Int64 type.
        /// </summary>
        public static readonly Type Int64 = typeof(Int64);

        /// <summary>
        /// The UInt64 type.
        /// </summary>
        public static readonly Type UInt64 = typeof(UInt64);

        /// <summary>
        /// The string type.
        /// </summary>
        public static readonly Type String = typeof(String);

        /// <summary>
        /// The decimal type.
        /// </summary>
        public static readonly Type Decimal = typeof(Decimal);

        /// <summary>
        /// The object type.
        /// </summary>
        public static readonly Type Object = typeof(Object);

        /// <summary>
        /// The Array type.
        /// </summary>
        public static readonly Type Array = typeof(Array);

        /// <summary>
        /// The Delegate type.
        /// </summary>
        public static readonly Type Delegate = typeof(Delegate);

        /// <summary>
        /// The Enum type.
        /// </summary>
        public static readonly Type Enum = typeof(Enum);

        /// <summary>
        /// The ValueType type.
        /// </summary>
        public static readonly Type ValueType = typeof(ValueType);

        /// <summary>
        /// The Nullable type.
        /// </summary>
        public static readonly Type Nullable = typeof(Nullable<System.Byte>).GetGenericTypeDefinition();

        /// <summary>
        /// The Type Reference type.
        /// </summary>
        public static readonly Type TypedReference = typeof(TypedReference);

        /// <summary>
        /// The Type type.
        /// </summary>
        public static readonly Type Type = typeof(Type);

        /// <summary>
        /// The DBNull type.
        /// </summary>
        public static readonly Type DBNull = typeof(DBNull);

        /// <summary>
        /// The DateTime type.
        /// </summary>
        public static readonly Type DateTime = typeof(DateTime);

        /// <summary>
        /// The DllImportAttribute type.
        /// </summary>
        public static readonly Type DllImportAttribute = typeof(System.Runtime.InteropServices.DllImportAttribute);

        /// <summary>
        /// The GuidAttribute type.
        /// </summary>
        public static readonly Type GuidAttribute = typeof(System.Runtime.InteropServices.GuidAttribute);

        /// <summary>
        /// The ExtensionAttribute type.
        /// </summary>
        public static readonly Type ExtensionAttribute = typeof(System.Runtime.CompilerServices.ExtensionAttribute);

        /// <summary>
        /// The DependencyProperty type.
        /// </summary>
        public static readonly Type DependencyProperty = typeof(System.Windows.DependencyProperty);

        /// <summary>
        /// The RuntimeTypeHandle type.
        /// </summary>
        public static readonly Type RuntimeTypeHandle = typeof(System.RuntimeTypeHandle);

        /// <summary>
        /// The RuntimeFieldHandle type.
        /// </summary>
        public static readonly Type RuntimeFieldHandle = typeof(System.RuntimeFieldHandle);

        /// <summary>
        /// The RuntimeMethodHandle type.
        /// </summary>
        public static readonly Type RuntimeMethodHandle = typeof(System.RuntimeMethodHandle);

        /// <summary>
        /// The Queryable type.
        /// </summary>
        public static readonly Type Queryable = typeof(System.Linq.Queryable);
    }
}
