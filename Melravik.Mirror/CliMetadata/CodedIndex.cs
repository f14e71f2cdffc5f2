using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A reference to one row of one metadata table, as a token holds it or as an index column
    /// encodes it. Row numbers count from 1; row 0 is the null reference.
    /// </summary>
    public struct CodedIndex
    {
        /// <summary>
        /// Stands for the tags that a coded index kind leaves unused.
        /// </summary>
        private const MetadataTableNumber NoTable = (MetadataTableNumber)0xFF;

        /// <summary>
        /// The tables of each coded index kind, in tag order (ECMA-335 II.24.2.6), indexed by
        /// <see cref="CodedIndexType"/>.
        /// </summary>
        private static readonly MetadataTableNumber[][] tagTables =
        {
            null,
            new[] { MetadataTableNumber.TypeDef, MetadataTableNumber.TypeRef, MetadataTableNumber.TypeSpec },
            new[] { MetadataTableNumber.Field, MetadataTableNumber.Param, MetadataTableNumber.Property },
            new[]
            {
                MetadataTableNumber.MethodDef, MetadataTableNumber.Field, MetadataTableNumber.TypeRef, MetadataTableNumber.TypeDef,
                MetadataTableNumber.Param, MetadataTableNumber.InterfaceImpl, MetadataTableNumber.MemberRef, MetadataTableNumber.Module,
                MetadataTableNumber.DeclSecurity, MetadataTableNumber.Property, MetadataTableNumber.Event, MetadataTableNumber.StandAloneSig,
                MetadataTableNumber.ModuleRef, MetadataTableNumber.TypeSpec, MetadataTableNumber.Assembly, MetadataTableNumber.AssemblyRef,
                MetadataTableNumber.File, MetadataTableNumber.ExportedType, MetadataTableNumber.ManifestResource, MetadataTableNumber.GenericParam,
                MetadataTableNumber.GenericParamConstraint, MetadataTableNumber.MethodSpec
            },
            new[] { MetadataTableNumber.Field, MetadataTableNumber.Param },
            new[] { MetadataTableNumber.TypeDef, MetadataTableNumber.MethodDef, MetadataTableNumber.Assembly },
            new[] { MetadataTableNumber.TypeDef, MetadataTableNumber.TypeRef, MetadataTableNumber.ModuleRef, MetadataTableNumber.MethodDef, MetadataTableNumber.TypeSpec },
            new[] { MetadataTableNumber.Event, MetadataTableNumber.Property },
            new[] { MetadataTableNumber.MethodDef, MetadataTableNumber.MemberRef },
            new[] { MetadataTableNumber.Field, MetadataTableNumber.MethodDef },
            new[] { MetadataTableNumber.File, MetadataTableNumber.AssemblyRef, MetadataTableNumber.ExportedType },
            new[] { NoTable, NoTable, MetadataTableNumber.MethodDef, MetadataTableNumber.MemberRef, NoTable },
            new[] { MetadataTableNumber.Module, MetadataTableNumber.ModuleRef, MetadataTableNumber.AssemblyRef, MetadataTableNumber.TypeRef },
            new[] { MetadataTableNumber.TypeDef, MetadataTableNumber.MethodDef }
        };

        /// <summary>
        /// The number of tag bits of each coded index kind, indexed by <see cref="CodedIndexType"/>.
        /// </summary>
        private static readonly int[] tagBits = { 0, 2, 2, 5, 1, 2, 3, 1, 1, 1, 2, 3, 2, 1 };

        public CodedIndex(MetadataTableNumber tableNumber, int rowNumber)
            : this()
        {
            this.TableNumber = tableNumber;
            this.RowNumber = rowNumber;
        }

        public MetadataTableNumber TableNumber { get; private set; }

        public int RowNumber { get; private set; }

        public int Token
        {
            get { return TokenFromTableRow(TableNumber, RowNumber); }
        }

        public bool IsNull
        {
            get { return RowNumber == 0; }
        }

        public static CodedIndex FromToken(int token)
        {
            return new CodedIndex((MetadataTableNumber)((uint)token >> 24), RowNumberFromToken(token));
        }

        /// <summary>
        /// Decodes an index column's value: the low bits tag the table, the rest is the row.
        /// </summary>
        public static CodedIndex FromRawValue(int rawValue, CodedIndexType type)
        {
            var bits = GetTagBits(type);
            var tables = GetTables(type);
            var tag = rawValue & ((1 << bits) - 1);
            return new CodedIndex(tag < tables.Length ? tables[tag] : NoTable, (int)((uint)rawValue >> bits));
        }

        public static int TokenFromTableRow(MetadataTableNumber tableNumber, int rowNumber)
        {
            return ((int)tableNumber << 24) | rowNumber;
        }

        public static bool IsNullToken(int token)
        {
            return RowNumberFromToken(token) == 0;
        }

        public static int RowNumberFromToken(int token)
        {
            return token & 0x00FFFFFF;
        }

        /// <summary>
        /// Tells whether the token refers to something defined elsewhere: a TypeRef, MemberRef,
        /// TypeSpec, MethodSpec, ModuleRef or AssemblyRef.
        /// </summary>
        public static bool IsReferenceToken(int token)
        {
            switch (FromToken(token).TableNumber)
            {
                case MetadataTableNumber.TypeRef:
                case MetadataTableNumber.MemberRef:
                case MetadataTableNumber.TypeSpec:
                case MetadataTableNumber.MethodSpec:
                case MetadataTableNumber.ModuleRef:
                case MetadataTableNumber.AssemblyRef:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsGenericParamToken(int token)
        {
            return FromToken(token).TableNumber == MetadataTableNumber.GenericParam;
        }

        /// <summary>
        /// The tables a coded index kind can point into, in tag order; unused tags hold a value
        /// that names no table.
        /// </summary>
        internal static MetadataTableNumber[] GetTables(CodedIndexType type)
        {
            var tables = (int)type > 0 && (int)type < tagTables.Length ? tagTables[(int)type] : null;
            if (tables == null)
                throw new ArgumentException("Unknown coded index type " + type, nameof(type));
            return tables;
        }

        internal static int GetTagBits(CodedIndexType type)
        {
            GetTables(type);
            return tagBits[(int)type];
        }

        public override string ToString()
        {
            return TableNumber + "[" + RowNumber + "]";
        }
    }
}
