using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Builds the delegate that reads one row of a table into its row object. Each property with a
    /// public setter is a column, read in declaration order; its type and attributes say how
    /// (ECMA-335 II.24.2.6):
    /// <list type="bullet">
    /// <item>StringRef, BlobRef, SignatureRef, GuidRef: a heap index of two or four bytes, as the
    /// heap sizes say;</item>
    /// <item>CodedIndex with <see cref="CodedIndexAttribute"/>: two bytes while every table of the
    /// kind has fewer than 2^(16 − tag bits) rows, else four;</item>
    /// <item>CodedIndex with <see cref="SimpleIndexAttribute"/>: two bytes while the table has fewer
    /// than 65536 rows, else four;</item>
    /// <item>integers as they are; enums as wide as their <see cref="ConstantFieldAttribute"/> says,
    /// else as their underlying type.</item>
    /// </list>
    /// Index widths depend on the row counts of all tables, so every table must be populated
    /// before the first delegate is built.
    /// </summary>
    internal class MetadataRowReaderBuilder
    {
        private readonly MetadataContainer container;
        private readonly Type rowType;
        private readonly List<PropertyInfo> columns = new List<PropertyInfo>();

        public MetadataRowReaderBuilder(MetadataContainer container, Type rowType)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (rowType == null) throw new ArgumentNullException(nameof(rowType));
            this.container = container;
            this.rowType = rowType;
        }

        /// <summary>
        /// Adds the property as a column, unless it has no public setter.
        /// </summary>
        public void ReadProperty(PropertyInfo property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.GetSetMethod() != null)
                columns.Add(property);
        }

        public Action<MetadataReader, MetadataRow> GetDelegate()
        {
            var reader = Expression.Parameter(typeof(MetadataReader), "reader");
            var row = Expression.Parameter(typeof(MetadataRow), "row");
            var typedRow = Expression.Variable(rowType, "typedRow");

            var body = new List<Expression> { Expression.Assign(typedRow, Expression.Convert(row, rowType)) };
            // GetProperties does not promise declaration order; metadata tokens follow it.
            foreach (var column in columns.OrderBy(p => p.MetadataToken))
                body.Add(Expression.Assign(Expression.Property(typedRow, column), ReadColumn(column, reader)));

            var lambda = Expression.Lambda<Action<MetadataReader, MetadataRow>>(Expression.Block(new[] { typedRow }, body), reader, row);
            return lambda.Compile();
        }

        private Expression ReadColumn(PropertyInfo column, ParameterExpression reader)
        {
            var type = column.PropertyType;
            if (type == typeof(StringRef))
                return CallReader(container.HasLargeStringHeap ? "ReadLongStringRef" : "ReadShortStringRef", reader);
            if (type == typeof(BlobRef))
                return CallReader(container.HasLargeBlobHeap ? "ReadLongBlobRef" : "ReadShortBlobRef", reader);
            if (type == typeof(GuidRef))
                return CallReader(container.HasLargeGuidHeap ? "ReadLongGuidRef" : "ReadShortGuidRef", reader);
            if (type == typeof(SignatureRef))
            {
                var signature = column.GetCustomAttribute<SignatureAttribute>();
                if (signature == null)
                    throw new InvalidOperationException("Signature column " + column.Name + " of " + rowType.Name + " has no Signature attribute");
                return CallReader(container.HasLargeBlobHeap ? "ReadLongSignatureRef" : "ReadShortSignatureRef", reader, signature.Kind);
            }

            if (type == typeof(CodedIndex))
            {
                var codedIndex = column.GetCustomAttribute<CodedIndexAttribute>();
                if (codedIndex != null)
                {
                    var maxRows = CodedIndex.GetTables(codedIndex.Type).Max(table => container.GetRowCount(table));
                    var isLong = maxRows >= 1 << (16 - CodedIndex.GetTagBits(codedIndex.Type));
                    return CallReader(isLong ? "ReadLongIndex" : "ReadShortIndex", reader, codedIndex.Type);
                }

                var simpleIndex = column.GetCustomAttribute<SimpleIndexAttribute>();
                if (simpleIndex != null)
                    return CallReader(container.GetRowCount(simpleIndex.Table) >= 0x10000 ? "ReadLongIndex" : "ReadShortIndex", reader, simpleIndex.Table);

                throw new InvalidOperationException("Index column " + column.Name + " of " + rowType.Name + " has no index attribute");
            }

            if (type.IsEnum)
            {
                // Flags are read unsigned, so that a top bit of a two-byte column does not spread into
                // a wider enum.
                var constantField = column.GetCustomAttribute<ConstantFieldAttribute>();
                var storageType = constantField != null ? constantField.StorageType : Enum.GetUnderlyingType(type);
                Expression value = ReadPrimitive(reader, UnsignedOfSize(storageType));
                return Expression.Convert(Expression.Convert(value, Enum.GetUnderlyingType(type)), type);
            }

            return ReadPrimitive(reader, type);
        }

        private static Expression CallReader(string methodName, ParameterExpression reader, params object[] arguments)
        {
            var argumentTypes = new[] { typeof(MetadataReader) }.Concat(arguments.Select(a => a.GetType())).ToArray();
            var method = typeof(MetadataReader).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic, null, argumentTypes, null);
            return Expression.Call(method, new Expression[] { reader }.Concat(arguments.Select(a => Expression.Constant(a))));
        }

        private static Expression ReadPrimitive(ParameterExpression reader, Type type)
        {
            var method = typeof(BinaryReader).GetMethod("Read" + type.Name, Type.EmptyTypes);
            if (method == null || !type.IsPrimitive || method.ReturnType != type)
                throw new NotSupportedException("Cannot read a metadata column of type " + type);
            return Expression.Call(Expression.Property(reader, nameof(MetadataReader.BinaryReader)), method);
        }

        private static Type UnsignedOfSize(Type storageType)
        {
            switch (Type.GetTypeCode(storageType))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                    return typeof(byte);
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return typeof(ushort);
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return typeof(uint);
                default:
                    throw new NotSupportedException("Cannot read an enum column stored as " + storageType);
            }
        }
    }
}
