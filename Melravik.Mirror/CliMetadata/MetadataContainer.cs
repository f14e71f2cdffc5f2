/*
 * Holds a module's four metadata heaps as raw byte arrays and one table object per supported
 * metadata table, and turns heap offsets into strings, blobs, user strings, GUIDs and parsed
 * signatures. The constructor checks the heaps. InitializeTables then creates each table,
 * registers it in both Tables and TablesByNumber, and finally links the list-style parent/child
 * relations over those same table objects. Strings are decoded on first request and cached per
 * offset, while blobs and user strings are copied out anew on each call. A bad heap offset either
 * throws BadImageFormatException or yields null, depending on the flags in the options value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
  /// <summary>
  /// The heaps and tables of a module's CLI metadata.
  /// </summary>
  public class MetadataContainer
  {
    /// <summary>
    /// Raw #Strings heap; GetString decodes zero-terminated UTF-8 from it, starting at whatever
    /// offset it is given.
    /// </summary>
    private byte[] _stringData;
    /// <summary>
    /// Raw #US heap, read only by GetUserString.
    /// </summary>
    private byte[] _userStringData;
    /// <summary>
    /// Raw #Blob heap, where each entry is a compressed length prefix followed by that many bytes.
    /// </summary>
    private byte[] _blobData;
    /// <summary>
    /// Raw #GUID heap of consecutive 16-byte entries addressed by a 1-based index.
    /// </summary>
    private byte[] _guidData;
    /// <summary>
    /// Flag set that InvalidIndex tests, one bit per heap, to choose between returning null and
    /// throwing.
    /// </summary>
    private MetadataOptions _options;
    /// <summary>
    /// Decoded strings keyed by the offset they were requested at. A hit is returned before any
    /// range check is made.
    /// </summary>
    private Dictionary<int, string> _stringTable;

    public MetadataContainer(bool hasLargeStringHeap, byte[] stringData, bool hasLargeUserStringHeap, byte[] userStringData, bool hasLargeBlobHeap, byte[] blobData, bool hasLargeGuidHeap, byte[] guidData, MetadataOptions options)
    {
      // Each heap must be non-null, even when empty, because the lookups read its Length and index
      // into it directly.
      if (stringData == null)
        throw new ArgumentNullException("stringData");
      if (userStringData == null)
        throw new ArgumentNullException("userStringData");
      if (blobData == null)
        throw new ArgumentNullException("blobData");
      if (guidData == null)
        throw new ArgumentNullException("guidData");
      this.HasLargeStringHeap = hasLargeStringHeap;
      this._stringData = stringData;
      // #US is never indexed from a table, so the width of its indexes does not matter.
      this._userStringData = userStringData;
      this._options = options;
      this.HasLargeBlobHeap = hasLargeBlobHeap;
      this._blobData = blobData;
      this.HasLargeGuidHeap = hasLargeGuidHeap;
      this._guidData = guidData;
      this._stringTable = new Dictionary<int, string>();
      // This class adds no rows itself; it only creates the tables and the relations over them.
      this.InitializeTables();
    }

    private void InitializeTables()
    {
      // Both collections must exist before the first GetTable<TRecord> call, because that call
      // adds to them.
      this.Tables = new List<MetadataTable>();
      this.TablesByNumber = new Dictionary<MetadataTableNumber, MetadataTable>();
      // Tables enter the Tables list in the order of these calls. Registering a table number twice
      // would make Dictionary.Add throw.
      this.AssemblyTable = this.GetTable<AssemblyRow>(MetadataTableNumber.Assembly);
      this.AssemblyOsTable = this.GetTable<AssemblyOsRow>(MetadataTableNumber.AssemblyOS);
      this.AssemblyProcessorTable = this.GetTable<AssemblyProcessorRow>(MetadataTableNumber.AssemblyProcessor);
      this.AssemblyRefTable = this.GetTable<AssemblyRefRow>(MetadataTableNumber.AssemblyRef);
      this.AssemblyRefOsTable = this.GetTable<AssemblyRefOsRow>(MetadataTableNumber.AssemblyRefOS);
      this.AssemblyRefProcessorTable = this.GetTable<AssemblyRefProcessorRow>(MetadataTableNumber.AssemblyRefProcessor);
      this.ClassLayoutTable = this.GetTable<ClassLayoutRow>(MetadataTableNumber.ClassLayout);
      this.ConstantTable = this.GetTable<ConstantRow>(MetadataTableNumber.Constant);
      this.CustomAttributeTable = this.GetTable<CustomAttributeRow>(MetadataTableNumber.CustomAttribute);
      this.DeclSecurityTable = this.GetTable<DeclSecurityRow>(MetadataTableNumber.DeclSecurity);
      this.EventMapTable = this.GetTable<EventMapRow>(MetadataTableNumber.EventMap);
      this.EventTable = this.GetTable<EventRow>(MetadataTableNumber.Event);
      this.ExportedTypeTable = this.GetTable<ExportedTypeRow>(MetadataTableNumber.ExportedType);
      this.FieldTable = this.GetTable<FieldRow>(MetadataTableNumber.Field);
      this.FieldLayoutTable = this.GetTable<FieldLayoutRow>(MetadataTableNumber.FieldLayout);
      this.FieldMarshalTable = this.GetTable<FieldMarshalRow>(MetadataTableNumber.FieldMarshal);
      this.FieldRvaTable = this.GetTable<FieldRvaRow>(MetadataTableNumber.FieldRva);
      this.FileTable = this.GetTable<FileRow>(MetadataTableNumber.File);
      this.GenericParamTable = this.GetTable<GenericParamRow>(MetadataTableNumber.GenericParam);
      this.GenericParamConstraintTable = this.GetTable<GenericParamConstraintRow>(MetadataTableNumber.GenericParamConstraint);
      this.ImplMapTable = this.GetTable<ImplMapRow>(MetadataTableNumber.ImplMap);
      this.InterfaceImplTable = this.GetTable<InterfaceImplRow>(MetadataTableNumber.InterfaceImpl);
      this.ManifestResourceTable = this.GetTable<ManifestResourceRow>(MetadataTableNumber.ManifestResource);
      this.MemberRefTable = this.GetTable<MemberRefRow>(MetadataTableNumber.MemberRef);
      this.MethodDefTable = this.GetTable<MethodDefRow>(MetadataTableNumber.MethodDef);
      this.MethodImplTable = this.GetTable<MethodImplRow>(MetadataTableNumber.MethodImpl);
      this.MethodSemanticsTable = this.GetTable<MethodSemanticsRow>(MetadataTableNumber.MethodSemantics);
      this.MethodSpecTable = this.GetTable<MethodSpecRow>(MetadataTableNumber.MethodSpec);
      this.ModuleTable = this.GetTable<ModuleRow>(MetadataTableNumber.Module);
      this.ModuleRefTable = this.GetTable<ModuleRefRow>(MetadataTableNumber.ModuleRef);
      this.NestedClassTable = this.GetTable<NestedClassRow>(MetadataTableNumber.NestedClass);
      this.ParamTable = this.GetTable<ParamRow>(MetadataTableNumber.Param);
      this.PropertyTable = this.GetTable<PropertyRow>(MetadataTableNumber.Property);
      this.PropertyMapTable = this.GetTable<PropertyMapRow>(MetadataTableNumber.PropertyMap);
      this.StandAloneSigTable = this.GetTable<StandAloneSigRow>(MetadataTableNumber.StandAloneSig);
      this.TypeDefTable = this.GetTable<TypeDefRow>(MetadataTableNumber.TypeDef);
      this.TypeRefTable = this.GetTable<TypeRefRow>(MetadataTableNumber.TypeRef);
      this.TypeSpecTable = this.GetTable<TypeSpecRow>(MetadataTableNumber.TypeSpec);
      // Relations are built last because each one needs the parent and child table objects created
      // above, plus the parent column that holds the first child's row number.
      this.TypeDef_MethodDef = new MetadataListRelation<TypeDefRow, MethodDefRow>(this.TypeDefTable, r => r.MethodList, this.MethodDefTable);
      this.TypeDef_Field = new MetadataListRelation<TypeDefRow, FieldRow>(this.TypeDefTable, r => r.FieldList, this.FieldTable);
      this.MethodDef_Param = new MetadataListRelation<MethodDefRow, ParamRow>(this.MethodDefTable, r => r.ParamList, this.ParamTable);
      this.EventMap_Event = new MetadataListRelation<EventMapRow, EventRow>(this.EventMapTable, r => r.EventList, this.EventTable);
      this.PropertyMap_Property = new MetadataListRelation<PropertyMapRow, PropertyRow>(this.PropertyMapTable, r => r.PropertyList, this.PropertyTable);
    }

    public string GetString(StringRef stringRef)
    {
      // Forwards the raw heap offset. An offset into the middle of a string yields its tail,
      // because decoding simply starts there.
      return this.GetString(stringRef.HeapIndex);
    }

    public string GetString(int initialHeapIndex)
    {
      string str;
      // The cache is checked first, so a repeated offset costs one dictionary lookup.
      if (this._stringTable.TryGetValue(initialHeapIndex, out str))
        return str;
      // An offset equal to the heap length or beyond is rejected, and InvalidIndex then returns
      // null or throws.
      if (initialHeapIndex < 0 || initialHeapIndex >= this._stringData.Length)
        return this.InvalidIndex<string>(MetadataOptions.ResolveInvalidStringsToNull, "string");
      StringBuilder stringBuilder = new StringBuilder();
      int startIndex = initialHeapIndex;
      bool flag = false;
      // Each pass of the outer loop yields one character. The loop ends at the first decoded '\0',
      // which is not appended.
      while (!flag)
      {
        // A new decoder is created for each character, so no decoder state carries from one
        // character to the next.
        Decoder decoder = Encoding.UTF8.GetDecoder();
        char[] chars = new char[1];
        int bytesUsed;
        int charsUsed;
        bool flag1;
        do
        {
          // Feeds the decoder one byte at a time until it reports completion, advancing startIndex
          // by the bytes it consumed.
          decoder.Convert(this._stringData, startIndex, 1, chars, 0, 1, false, out bytesUsed, out charsUsed, out flag1);
          startIndex = startIndex + bytesUsed;
        }
        while (!flag1);
        char chr = chars[0];
        if (chr == '\0')
          break;
        stringBuilder.Append(chr);
      }
      str = stringBuilder.ToString();
      // Cached under the starting offset, so later calls with the same offset return this same
      // instance.
      this._stringTable[initialHeapIndex] = str;
      return str;
    }

    public bool HasLargeStringHeap { get; private set; }

    /// <summary>
    /// Returns the blob's bytes, or null for the null blob (heap index 0).
    /// </summary>
    public byte[] GetBlob(BlobRef blobRef)
    {
      return blobRef.IsNull ? null : this.GetBlob(blobRef.HeapIndex);
    }

    public byte[] GetBlob(int heapIndex)
    {
      // This only range-checks the position of the length prefix. GetBlob(heapData, offset) then
      // checks that the whole payload fits in the heap.
      if (heapIndex < 0 || heapIndex >= this._blobData.Length)
        return this.InvalidIndex<byte[]>(MetadataOptions.ResolveInvalidBlobsToNull, "blob");
      byte[] numArray = this.GetBlob(this._blobData, heapIndex);
      return numArray;
    }

    /// <summary>
    /// Returns a string of the #US heap, which ldstr loads: a blob of UTF-16 characters whose odd
    /// last byte is a flag.
    /// </summary>
    public string GetUserString(int heapIndex)
    {
      if (heapIndex < 0 || heapIndex >= this._userStringData.Length)
        return this.InvalidIndex<string>(MetadataOptions.ResolveInvalidUserStringsToNull, "user string");
      // A #US entry uses the same compressed-length framing as a #Blob entry.
      byte[] data = this.GetBlob(this._userStringData, heapIndex);
      // Masking with ~1 drops the odd trailing flag byte: a 7-byte blob becomes 6 bytes, which
      // decode as 3 UTF-16LE characters.
      return Encoding.Unicode.GetString(data, 0, data.Length & ~1);
    }

    private T InvalidIndex<T>(MetadataOptions option, string heap) where T : class
    {
      // Options is a bit set, so several heaps' null-resolving flags can be combined, and only the
      // flag for this heap is tested.
      if ((this._options & option) != 0)
        return null;
      throw new BadImageFormatException("Invalid " + heap + " heap index");
    }

    protected byte[] GetBlob(byte[] heapData, int blobOffset)
    {
      // blobOffset comes back moved past the 1-, 2- or 4-byte length prefix, so it now points at
      // the payload.
      int blobLength = this.GetBlobLength(heapData, ref blobOffset);
      // Rejects a payload that runs past the end of the heap. The check is written as a
      // subtraction so that a length near int.MaxValue cannot overflow the sum.
      if (blobOffset < 0 || blobOffset > heapData.Length || blobLength > heapData.Length - blobOffset)
        throw new ArgumentException("Blob length exceeds heap size");
      // Returns a new array, so callers may change it without touching the heap.
      byte[] numArray = new byte[blobLength];
      Array.Copy(heapData, blobOffset, numArray, 0, blobLength);
      return numArray;
    }

    /// <summary>
    /// Decodes the ECMA-335 compressed unsigned integer in front of each blob and advances
    /// blobOffset past it.
    /// </summary>
    protected int GetBlobLength(byte[] heapData, ref int blobOffset)
    {
      byte[] numArray = heapData;
      int num1 = blobOffset;
      int num2 = num1 + 1;
      blobOffset = num2;
      byte num3 = numArray[num1];
      int blobLength;
      // High bit clear: a single byte holding 0 to 127, so 0x05 gives 5.
      if (((int) num3 & 128) == 0)
      {
        blobLength = (int) num3;
      }
      else
      {
        // Top bits 10: a 14-bit big-endian value over two bytes, so 0x81 0x02 gives (0x01 << 8) |
        // 0x02 = 258.
        if (((int) num3 & 192) == 128)
        {
          int num4 = ((int) num3 & 63) << 8;
          byte[] numArray1 = heapData;
          int num5 = blobOffset;
          int num6 = num5 + 1;
          blobOffset = num6;
          int num7 = (int) numArray1[num5];
          blobLength = num4 | num7;
        }
        else
        {
          // Top bits 110: a 29-bit value over four bytes, so 0xC0 00 40 00 gives 0x4000 = 16384.
          // Any other first byte, such as 0xE0 or 0xFF, is rejected.
          if (((int) num3 & 224) != 192)
            throw new ArgumentException("Unknown length encoding");
          int num4 = ((int) num3 & 31) << 24;
          byte[] numArray1 = heapData;
          int num5 = blobOffset;
          int num6 = num5 + 1;
          blobOffset = num6;
          int num7 = (int) numArray1[num5] << 16;
          int num8 = num4 | num7;
          byte[] numArray2 = heapData;
          int num9 = blobOffset;
          int num10 = num9 + 1;
          blobOffset = num10;
          int num11 = (int) numArray2[num9] << 8;
          int num12 = num8 | num11;
          byte[] numArray3 = heapData;
          int num13 = blobOffset;
          int num14 = num13 + 1;
          blobOffset = num14;
          int num15 = (int) numArray3[num13];
          blobLength = num12 | num15;
        }
      }
      return blobLength;
    }

    public bool HasLargeBlobHeap { get; private set; }

    /// <summary>
    /// Parses the signature blob a column points at, as the kind its column holds. The result is
    /// not cached.
    /// </summary>
    public Signature GetSignature(SignatureRef signatureRef)
    {
      return SignatureReader.ReadSignature(signatureRef.SignatureKind, this.GetBlob(signatureRef));
    }

    public Guid GetGuid(int heapIndex)
    {
      // Index 0 is the null GUID and maps to Guid.Empty without reading the heap.
      if (heapIndex == 0)
        return default(Guid);
      byte[] b = new byte[16];
      // Indexes are 1-based over 16-byte slots, so index 2 copies heap bytes 16 through 31.
      Array.Copy(this._guidData, (heapIndex - 1) * 16, b, 0, b.Length);
      // The Guid(byte[]) constructor reads the first three groups of these bytes as little-endian.
      Guid guid = new Guid(b);
      return guid;
    }

    public bool HasLargeGuidHeap { get; private set; }

    public List<MetadataTable> Tables { get; private set; }

    public Dictionary<MetadataTableNumber, MetadataTable> TablesByNumber { get; private set; }

    /// <summary>
    /// Returns the table, or null for a table this container does not hold (the Ptr and Enc tables).
    /// </summary>
    public MetadataTable GetTable(MetadataTableNumber tableNumber)
    {
      MetadataTable table;
      this.TablesByNumber.TryGetValue(tableNumber, out table);
      return table;
    }

    /// <summary>
    /// Returns the row an index points at, or null for a null index, a table this container does
    /// not hold or a row past the table's end.
    /// </summary>
    public MetadataRow GetRow(CodedIndex index)
    {
      MetadataTable table = this.GetTable(index.TableNumber);
      // RowNumber is 1-based, so a value equal to RowCount still names the last row.
      if (index.IsNull || table == null || index.RowNumber > table.RowCount)
        return null;
      // Converts to the 0-based position that GetItem expects: row 1 is item 0.
      return (MetadataRow)table.GetItem(index.RowNumber - 1);
    }

    protected MetadataTable<TRecord> GetTable<TRecord>(MetadataTableNumber tableNumber) where TRecord : MetadataRow, new()
    {
      // Creates the table and registers it in both lookups at once, so the list and the dictionary
      // are filled together.
      MetadataTable<TRecord> metadataTable = new MetadataTable<TRecord>(tableNumber);
      this.Tables.Add(metadataTable);
      this.TablesByNumber.Add(tableNumber, metadataTable);
      return metadataTable;
    }

    public int GetRowCount(MetadataTableNumber tableNumber)
    {
      MetadataTable table = this.GetTable(tableNumber);
      // A table number with no registered table counts as zero rows instead of failing.
      return table != null ? table.RowCount : 0;
    }

    public MetadataTable<AssemblyRow> AssemblyTable { get; private set; }

    public MetadataTable<AssemblyOsRow> AssemblyOsTable { get; private set; }

    public MetadataTable<AssemblyProcessorRow> AssemblyProcessorTable { get; private set; }

    public MetadataTable<AssemblyRefRow> AssemblyRefTable { get; private set; }

    public MetadataTable<AssemblyRefOsRow> AssemblyRefOsTable { get; private set; }

    public MetadataTable<AssemblyRefProcessorRow> AssemblyRefProcessorTable { get; private set; }

    public MetadataTable<ClassLayoutRow> ClassLayoutTable { get; private set; }

    public MetadataTable<ConstantRow> ConstantTable { get; private set; }

    public MetadataTable<CustomAttributeRow> CustomAttributeTable { get; private set; }

    public MetadataTable<DeclSecurityRow> DeclSecurityTable { get; private set; }

    public MetadataTable<EventMapRow> EventMapTable { get; private set; }

    public MetadataTable<EventRow> EventTable { get; private set; }

    public MetadataTable<ExportedTypeRow> ExportedTypeTable { get; private set; }

    public MetadataTable<FieldRow> FieldTable { get; private set; }

    public MetadataTable<FieldLayoutRow> FieldLayoutTable { get; private set; }

    public MetadataTable<FieldMarshalRow> FieldMarshalTable { get; private set; }

    public MetadataTable<FieldRvaRow> FieldRvaTable { get; private set; }

    public MetadataTable<FileRow> FileTable { get; private set; }

    public MetadataTable<GenericParamRow> GenericParamTable { get; private set; }

    public MetadataTable<GenericParamConstraintRow> GenericParamConstraintTable { get; private set; }

    public MetadataTable<ImplMapRow> ImplMapTable { get; private set; }

    public MetadataTable<InterfaceImplRow> InterfaceImplTable { get; private set; }

    public MetadataTable<ManifestResourceRow> ManifestResourceTable { get; private set; }

    public MetadataTable<MemberRefRow> MemberRefTable { get; private set; }

    public MetadataTable<MethodDefRow> MethodDefTable { get; private set; }

    public MetadataTable<MethodImplRow> MethodImplTable { get; private set; }

    public MetadataTable<MethodSemanticsRow> MethodSemanticsTable { get; private set; }

    public MetadataTable<MethodSpecRow> MethodSpecTable { get; private set; }

    public MetadataTable<ModuleRow> ModuleTable { get; private set; }

    public MetadataTable<ModuleRefRow> ModuleRefTable { get; private set; }

    public MetadataTable<NestedClassRow> NestedClassTable { get; private set; }

    public MetadataTable<ParamRow> ParamTable { get; private set; }

    public MetadataTable<PropertyRow> PropertyTable { get; private set; }

    public MetadataTable<PropertyMapRow> PropertyMapTable { get; private set; }

    public MetadataTable<StandAloneSigRow> StandAloneSigTable { get; private set; }

    public MetadataTable<TypeDefRow> TypeDefTable { get; private set; }

    public MetadataTable<TypeRefRow> TypeRefTable { get; private set; }

    public MetadataTable<TypeSpecRow> TypeSpecTable { get; private set; }

    /// <summary>
    /// The methods of each type (TypeDef.MethodList).
    /// </summary>
    public MetadataListRelation<TypeDefRow, MethodDefRow> TypeDef_MethodDef { get; private set; }

    /// <summary>
    /// The fields of each type (TypeDef.FieldList).
    /// </summary>
    public MetadataListRelation<TypeDefRow, FieldRow> TypeDef_Field { get; private set; }

    /// <summary>
    /// The parameter rows of each method (MethodDef.ParamList).
    /// </summary>
    public MetadataListRelation<MethodDefRow, ParamRow> MethodDef_Param { get; private set; }

    /// <summary>
    /// The events of each EventMap row (EventMap.EventList).
    /// </summary>
    public MetadataListRelation<EventMapRow, EventRow> EventMap_Event { get; private set; }

    /// <summary>
    /// The properties of each PropertyMap row (PropertyMap.PropertyList).
    /// </summary>
    public MetadataListRelation<PropertyMapRow, PropertyRow> PropertyMap_Property { get; private set; }
  }
}
