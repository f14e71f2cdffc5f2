using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Melravik.Mirror.CliMetadata.Signatures;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A field read from its Field row, with its constant (Constant row), its initial data in the
    /// image (FieldRVA row) and its explicit offset (FieldLayout row). Values can be read only for
    /// constants.
    /// </summary>
    internal class CliFieldInfo : FieldInfo, IMirrorFieldInfo
    {
        private readonly FieldRow _fieldRow;
        private readonly CliMemberBasicInfo basicInfo;

        public CliFieldInfo(FieldRow fieldRow, CliMemberBasicInfo basicInfo)
        {
            if (fieldRow == null) throw new ArgumentNullException("fieldRow");
            _fieldRow = fieldRow;
            this.basicInfo = basicInfo;
        }

        public override string Name { get { return basicInfo.module.Metadata.GetString(_fieldRow.Name); } }
        public override int MetadataToken { get { return basicInfo.token; } }
        public override Module Module { get { return basicInfo.module; } }
        public override Type DeclaringType { get { return basicInfo.declaringType; } }
        public override Type ReflectedType { get { return basicInfo.reflectedType; } }
        public override FieldAttributes Attributes { get { return _fieldRow.Flags; } }

        /// <summary>
        /// The signature's type, resolved with the declaring type's generic arguments.
        /// </summary>
        public override Type FieldType
        {
            get
            {
                var signature = (FieldSignature)basicInfo.module.GetSignature(_fieldRow.Signature);
                Type[] typeArguments = DeclaringType != null ? DeclaringType.GetGenericArguments() : Type.EmptyTypes;
                return signature.FieldType.ResolveType(basicInfo.module, true, typeArguments, Type.EmptyTypes);
            }
        }

        public override object GetRawConstantValue()
        {
            object value = basicInfo.module.QueryConstantValue(MetadataToken);
            if (value == DBNull.Value) throw new InvalidOperationException("The field has no constant value.");
            return value;
        }

        /// <summary>
        /// Only the values of constants can be read.
        /// </summary>
        public override object GetValue(object obj)
        {
            if (!IsLiteral) throw new NotSupportedException();
            return GetRawConstantValue();
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override RuntimeFieldHandle FieldHandle
        {
            get { throw new NotSupportedException(); }
        }

        public int? Rva
        {
            get { return basicInfo.module.QueryFieldRva(MetadataToken); }
        }

        /// <summary>
        /// Reads the field's initial data at its RVA: as many bytes as its type takes (a primitive,
        /// an enum's underlying type, or a value type's ClassLayout size). Null without an RVA.
        /// </summary>
        public byte[] GetRawData()
        {
            int? rva = Rva;
            if (rva == null) return null;
            var data = new byte[SizeOf(FieldType)];
            uint? fileOffset = basicInfo.module.peModule.RvaToFileOffset((uint)rva.Value);
            if (fileOffset == null) throw new BadImageFormatException("The field's RVA lies in no section.");
            using (Stream stream = basicInfo.module.peModule.GetStream())
            {
                stream.Position = fileOffset.Value;
                if (stream.Read(data, 0, data.Length) != data.Length)
                    throw new BadImageFormatException("The field's data runs past the end of the image.");
            }
            return data;
        }

        private int SizeOf(Type type)
        {
            if (type.IsEnum)
                type = type.GetEnumUnderlyingType();
            switch (type.FullName)
            {
                case "System.Boolean": case "System.Byte": case "System.SByte": return 1;
                case "System.Char": case "System.Int16": case "System.UInt16": return 2;
                case "System.Int32": case "System.UInt32": case "System.Single": return 4;
                case "System.Int64": case "System.UInt64": case "System.Double": return 8;
                case "System.IntPtr": case "System.UIntPtr": return basicInfo.module.peModule.Is64Bit ? 8 : 4;
            }
            var module = type.Module as CliModule;
            ClassLayoutRow classLayout = module != null ? module.QueryClassLayout(type.MetadataToken) : null;
            return classLayout != null ? (int)classLayout.ClassSize : 0;
        }

        /// <summary>
        /// A list the caller may change, with a FieldOffsetAttribute on the runtime's constructor
        /// added for a field with an explicit offset, as runtime reflection reports it.
        /// </summary>
        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            var attributes = new List<CustomAttributeData>(basicInfo.module.GetCustomAttributesFor(MetadataToken));
            var layouts = new BinaryListSearcher<FieldLayoutRow, int>(basicInfo.module.Metadata.FieldLayoutTable.Rows, r => r.Field.RowNumber);
            FieldLayoutRow layout = layouts.FindItem(CodedIndex.RowNumberFromToken(MetadataToken));
            if (layout != null)
                attributes.Add(new CliCustomAttributeData(typeof(FieldOffsetAttribute).GetConstructor(new[] { SystemTypes.Int32 }),
                    new[] { new CustomAttributeTypedArgument(SystemTypes.Int32, (int)layout.Offset) }));
            return attributes;
        }

        /// <summary>
        /// NonSerializedAttribute is a flag of the field, not a CustomAttribute row.
        /// </summary>
        public override bool IsDefined(Type attributeType, bool inherit)
        {
            if (IsNotSerialized && MemberEqualityComparer.Equal(attributeType, typeof(NonSerializedAttribute)))
                return true;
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

        public override bool Equals(object obj)
        {
            var other = obj as CliFieldInfo;
            return other != null && ReferenceEquals(other.basicInfo.module, basicInfo.module) && other.MetadataToken == MetadataToken
                && object.Equals(other.DeclaringType, DeclaringType);
        }

        public override int GetHashCode()
        {
            return basicInfo.module.GetHashCode() ^ MetadataToken;
        }

        /// <summary>
        /// Returns the runtime field with this token on the runtime declaring type.
        /// </summary>
        public FieldInfo Reflect()
        {
            return CliReflector.Reflect(DeclaringType)
                .GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(f => f.MetadataToken == MetadataToken);
        }
    }
}
