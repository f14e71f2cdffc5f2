/*
 * Exposes one PE image's CLI metadata as a System.Reflection Module. The constructor reads the
 * metadata tables once and builds lookups and binary searchers keyed by tokens or row numbers. The
 * query, load and resolve methods then read rows through those indexes and wrap them in Cli*
 * reflection objects. Tokens enter through ResolveType, ResolveMethod, ResolveField and
 * ResolveMember, which dispatch on the token's table number to row loaders; TypeRef and
 * AssemblyRef scopes reach other modules and assemblies through the owning CliAssembly and its
 * load context. Types, method definitions, member references, type references, referenced
 * assemblies and signatures are cached per row or heap index, and method bodies are parsed on
 * demand from the PE stream at a method's RVA.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melravik.Mirror.PeFormat;
using Melravik.Mirror.CliMetadata.Tables;
using Melravik.Mirror.CliMetadata.Signatures;

using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Implements the abstract Module members on top of a PeModule and its MetadataContainer. It
    /// also serves the CliAssembly and the Cli* member classes, which call back into the internal
    /// Query*, Load* and Resolve* methods for members, parameters, attributes and bodies. An
    /// instance is bound for life to the CliAssembly and PeModule given to the constructor.
    /// </summary>
    public class CliModule : Module, IMirrorModuleInfo, IHaveMetadata
    {
        public const string ClrModuleName = "mscorlib.dll";
        public const string ClrModuleScopeName = "CommonLanguageRuntime";

        /// <summary>
        /// Hidden from debugger views; the same object is reachable through the CliAssembly
        /// property and, typed as Assembly, through Assembly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CliAssembly assembly;
        internal CliAssembly CliAssembly
        {
            get { return this.assembly; }
            private set { this.assembly = value; }
        }
        /// <summary>
        /// Supplies the Cor20 headers, the RVA-to-file-offset mapping and the raw stream that
        /// LoadMethodBody reads method bodies from.
        /// </summary>
        internal PeModule peModule;
        readonly MetadataContainer _metadata;
        public MetadataContainer Metadata
        {
            get { return _metadata; }
        }
        /// <summary>
        /// Per-AssemblyRef cache filled by ResolveAssemblyRef, indexed by row number minus one. A
        /// null slot means the row has not been resolved yet, so a load that yields null is
        /// attempted again on the next call.
        /// </summary>
        CliAssembly[] _referencedAssemblies;
        /// <summary>
        /// Per-TypeRef cache filled by ResolveTypeRef, indexed by row number minus one. An
        /// unresolved reference is stored as null, which is indistinguishable from an empty slot,
        /// so its resolution is retried on every call.
        /// </summary>
        Type[] _typeRefs;
        ModuleRow _moduleRow;
        string _path;
        /// <summary>
        /// Packs the metadata stream version with the major number in the high 16 bits and the
        /// minor in the low 16, as MDStreamVersion reports it.
        /// </summary>
        int _mdStreamVersion;
        int _metadataToken;

        /// <summary>
        /// Maps an association token (an Event or Property token) to its MethodSemantics rows.
        /// Because a token carries the table number, an event and a property with the same row
        /// number do not collide.
        /// </summary>
        ILookup<int, MethodSemanticsRow> _methodSemanticsLookupByAssociation;
        /// <summary>
        /// Keyed by the implementing type's TypeDef row number rather than its token, so
        /// QueryInterfacesForTypeDef must look it up by row number; the values are interface
        /// tokens.
        /// </summary>
        ILookup<int, int> _interfaceImplTokenLookup;
        /// <summary>
        /// Keyed by the full token of the MethodImpl Class column, which QueryInterfaceMap matches
        /// against a type's MetadataToken.
        /// </summary>
        ILookup<int, MethodImplRow> _methodImplLookup;
        /// <summary>
        /// Maps an owner token (TypeDef or MethodDef) to the 1-based GenericParam row numbers it
        /// owns, in table order.
        /// </summary>
        ILookup<int, int> _genericParamsLookup;
        /// <summary>
        /// Maps an enclosing class's TypeDef row number to the row numbers of the types nested
        /// directly inside it.
        /// </summary>
        ILookup<int, int> _nestedTypeLookup;
        ILookup<int, GenericParamConstraintRow> _genericParamConstraintsLookup;
        ILookup<int, ConstantRow> _constantLookup;
        ILookup<int, ImplMapRow> _implMapLookup;
        ILookup<int, int> _fieldRvaLookup;
        /// <summary>
        /// The four searchers find a row by a key column. FindIndex yields a zero-based position or
        /// a negative value when absent, and FindItem yields the row or null, as the callers test.
        /// NestedClass is keyed by the nested type's row number, EventMap and PropertyMap by the
        /// parent's row number, and ClassLayout by the parent's token.
        /// </summary>
        BinaryListSearcher<NestedClassRow, int> _nestedClassSearcher;
        BinaryListSearcher<EventMapRow, int> _eventMapSearcher;
        BinaryListSearcher<PropertyMapRow, int> _propertyMapSearcher;
        BinaryListSearcher<ClassLayoutRow, int> _classLayoutSearcher;
        /// <summary>
        /// Maps a MethodDef token to one MethodSemantics row (the first in table order), which
        /// QueryMethodSemantics returns.
        /// </summary>
        IDictionary<int, MethodSemanticsRow> _methodSemanticsByMethod;
        ILookup<int, CustomAttributeRow> _customAttributeLookup;
        ILookup<string, int> _typeNameIndex;
        ILookup<string, int> _exportedTypeNameIndex;
        /// <summary>
        /// Strong cache of canonical TypeDef objects keyed by TypeDef row number. It is shared
        /// across threads and guarded by locking the dictionary itself.
        /// </summary>
        IDictionary<int, CliImplementedType> _implementedTypeCache;
        /// <summary>
        /// Weak cache of MethodDef objects keyed by row number. An entry whose target has been
        /// collected counts as a miss, and the method is rebuilt.
        /// </summary>
        Dictionary<int, WeakReference> _implementedMethodCache;
        /// <summary>
        /// Caches resolved MemberRef methods by MemberRef row number as module-plus-token
        /// references, which are turned back into methods on each hit.
        /// </summary>
        Dictionary<int, ModuleMemberReference> _methodRefCache;
        /// <summary>
        /// Weak cache of parsed signatures keyed by blob heap index. Collected entries are re-read
        /// from the blob heap by GetSignature.
        /// </summary>
        Dictionary<int, WeakReference> _signatureTable;

        /// <summary>
        /// Everything is built eagerly here, so construction time and memory grow with the sizes of
        /// the metadata tables. The lookups and searchers are never rebuilt afterwards; they
        /// reflect the tables as read at this point.
        /// </summary>
        public CliModule(CliAssembly assembly, PeModule peModule, int metadataToken)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            if (peModule == null) throw new ArgumentNullException("pe");
            this.CliAssembly = assembly;
            this.peModule = peModule;
            this._path = peModule.FileName;
            this._metadataToken = metadataToken;

            SmallVersion mdVersion = peModule.Cor20MetadataStreamHeader.Version;
            // For example, a version of 1.1 is stored as 0x00010001.
            _mdStreamVersion = (mdVersion.Major << 16 | mdVersion.Minor);

            var m = peModule.MetadataContainer;
            this._metadata = m;

            // Both caches are sized to their tables so that row number minus one is always a valid
            // slot for an in-range row.
            _referencedAssemblies = new CliAssembly[m.AssemblyRefTable.RowCount];
            _typeRefs = new Type[m.TypeRefTable.RowCount];

            // The first Module row supplies the Mvid and Name used by ModuleVersionId and
            // ScopeName.
            _moduleRow = m.ModuleTable[0];

            _signatureTable = new Dictionary<int, WeakReference>();
            // Capacities are presized to the table row counts so the caches need not grow as rows
            // are loaded.
            _implementedTypeCache = new Dictionary<int, CliImplementedType>(_metadata.TypeDefTable.RowCount);
            _implementedMethodCache = new Dictionary<int, WeakReference>(_metadata.MethodDefTable.RowCount);
            _methodRefCache = new Dictionary<int, ModuleMemberReference>(_metadata.MemberRefTable.RowCount);

            this._methodSemanticsLookupByAssociation = m.MethodSemanticsTable.ToLookup(row => row.Association.Token);
            this._interfaceImplTokenLookup = m.InterfaceImplTable.ToLookup(row => row.Class.RowNumber, row => row.Interface.Token);
            this._methodImplLookup = m.MethodImplTable.ToLookup(row => row.Class.Token);
            this._customAttributeLookup = m.CustomAttributeTable.ToLookup(r => r.Parent.Token);
            // The index passed by Select is zero-based, so i + 1 turns it into a 1-based row
            // number; the third GenericParam row is recorded as 3.
            this._genericParamsLookup = m.GenericParamTable.Select((r, i) => new
            {
                Row = r,
                RowNumber = i + 1
            }).ToLookup(r => r.Row.Owner.Token, r => r.RowNumber);
            this._genericParamConstraintsLookup = m.GenericParamConstraintTable.ToLookup(r => r.Owner.Token);
            // The index ignores case and keys each row by namespace plus name only. Nested types
            // get no enclosing-type prefix. When several rows share a key, LookupTypeDefRowNumber
            // takes the lowest top-level row.
            this._typeNameIndex = m.TypeDefTable.Select((row, index) => new
            {
                Row = row,
                RowNumber = index + 1
            }).ToLookup(entry =>
                GetFullTypeName(entry.Row),
                entry => entry.RowNumber,
                StringComparer.InvariantCultureIgnoreCase
            );

            // Uses the same key scheme as the TypeDef index: namespace plus name, compared without
            // regard to case.
            this._exportedTypeNameIndex = m.ExportedTypeTable.Select((row, index) => new
            {
                Row = row,
                RowNumber = index + 1
            }).ToLookup(entry =>
                GetFullTypeName(entry.Row),
                entry => entry.RowNumber,
                StringComparer.InvariantCultureIgnoreCase
            );
            // Groups nested types by their enclosing type; QueryNestedTypesForTypeDef reads one
            // group per call.
            this._nestedTypeLookup = m.NestedClassTable.ToLookup(row => row.EnclosingClass.RowNumber, row => row.NestedClass.RowNumber);
            this._constantLookup = m.ConstantTable.ToLookup(row => row.Parent.Token);
            this._implMapLookup = m.ImplMapTable.ToLookup(row => row.MemberForwarded.Token);
            // Field token to RVA of its initial data; QueryFieldRva reports only the first entry.
            this._fieldRvaLookup = m.FieldRvaTable.ToLookup(row => row.Field.Token, row => row.Rva);

            // The nested-class searcher also decides whether a TypeDef row is nested at all, which
            // LoadTypeDef and LookupTypeDefRowNumber rely on.
            this._nestedClassSearcher = new BinaryListSearcher<NestedClassRow, int>(_metadata.NestedClassTable.Rows, r => r.NestedClass.RowNumber);
            this._eventMapSearcher = new BinaryListSearcher<EventMapRow, int>(_metadata.EventMapTable.Rows, r => r.Parent.RowNumber);
            this._propertyMapSearcher = new BinaryListSearcher<PropertyMapRow, int>(_metadata.PropertyMapTable.Rows, r => r.Parent.RowNumber);
            this._classLayoutSearcher = new BinaryListSearcher<ClassLayoutRow, int>(_metadata.ClassLayoutTable.Rows, r => r.Parent.Token);
            // A method may be an accessor of more than one property or event; its first
            // MethodSemantics row gives its role.
            this._methodSemanticsByMethod = _metadata.MethodSemanticsTable.Rows.GroupBy(r => r.Method.Token).ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Joins the namespace and the name with Type.Delimiter; an empty namespace yields the bare
        /// name. For example, namespace "A.B" with name "C" yields "A.B.C", while a row with no
        /// namespace and name "C" yields "C".
        /// </summary>
        string GetFullTypeName(TypeDefRow typeDefRow)
        {
            string ns = _metadata.GetString(typeDefRow.TypeNamespace);
            string name = _metadata.GetString(typeDefRow.TypeName);
            if (!string.IsNullOrEmpty(ns))
                return ns + Type.Delimiter + name;
            else
                return name;
        }

        /// <summary>
        /// Uses the same joining rule for ExportedType rows, so names from both indexes compare
        /// alike.
        /// </summary>
        string GetFullTypeName(ExportedTypeRow exportedTypeRow)
        {
            string ns = _metadata.GetString(exportedTypeRow.TypeNamespace);
            string name = _metadata.GetString(exportedTypeRow.TypeName);
            if (!string.IsNullOrEmpty(ns))
                return ns + Type.Delimiter + name;
            else
                return name;
        }



        #region Members
        public override Assembly Assembly
        {
            get { return this.CliAssembly; }
        }

        /// <summary>
        /// The file name held by the PeModule, returned unchanged; Name takes only its final path
        /// component.
        /// </summary>
        public override string FullyQualifiedName
        {
            get { return this._path; }
        }

        public override int MDStreamVersion
        {
            get { return this._mdStreamVersion; }
        }

        public override int MetadataToken
        {
            get { return this._metadataToken; }
        }

        public override Guid ModuleVersionId
        {
            get { return this._moduleRow.Mvid.Guid; }
        }

        public override string Name
        {
            get { return Path.GetFileName(this._path); }
        }

        /// <summary>
        /// Read from the module's own metadata, so it can differ from the file name returned by
        /// Name.
        /// </summary>
        public override string ScopeName
        {
            get { return this._metadata.GetString(this._moduleRow.Name); }
        }

        /// <summary>
        /// The header field holds either an entry-point token or, for a native entry point, an RVA;
        /// the raw value is returned either way.
        /// </summary>
        internal int EntryPointToken
        {
            get { return (int)this.peModule.Cor20Header.EntryPointTokenOrRva; }
        }

        /// <summary>
        /// Starts from NotAPortableExecutableImage, whose value is zero, and ORs in a flag for each
        /// header property found. For example, an IL-only image that requires 32-bit in PE32 format
        /// yields ILOnly | Required32Bit, and a PE32+ image adds PE32Plus.
        /// </summary>
        public override void GetPEKind(out PortableExecutableKinds peKind, out System.Reflection.ImageFileMachine machine)
        {
            CorImageFlags flags = this.peModule.Cor20Header.Flags;

            peKind = PortableExecutableKinds.NotAPortableExecutableImage;
            if (flags.HasFlag(CorImageFlags.IlOnly)) peKind |= PortableExecutableKinds.ILOnly;
            if (flags.HasFlag(CorImageFlags.Requires32Bit)) peKind |= PortableExecutableKinds.Required32Bit;
            if (this.peModule.Is64Bit) peKind |= PortableExecutableKinds.PE32Plus;

            // The COFF machine code is cast straight into ImageFileMachine, whose members carry
            // the same numeric values.
            machine = (ImageFileMachine)this.peModule.NewExeFileHeader.Machine;
        }
        #endregion

        #region Metadata querying
        /// <summary>
        /// Returns DBNull.Value when the owner has no Constant row. A null result therefore means a
        /// constant whose stored value is null, not a missing constant.
        /// </summary>
        internal object QueryConstantValue(int ownerToken)
        {
            ConstantRow constantRow = this._constantLookup[ownerToken].FirstOrDefault();
            if (constantRow == null)
                return DBNull.Value;
            else
            {
                // The Type column decides, not the blob index: the empty blob that an empty
                // string constant points at usually sits at index 0.
                object val = constantRow.ToValue(this.Metadata);
                return val;
            }
        }

        /// <summary>
        /// Returns the first RVA recorded for the field, or null when the field has no FieldRVA
        /// row.
        /// </summary>
        internal int? QueryFieldRva(int fieldToken)
        {
            IList<int> rows = _fieldRvaLookup[fieldToken].ToList();
            if (rows.Count > 0)
                return rows[0];
            else
                return null;
        }

        /// <summary>
        /// Interface tokens may be TypeSpecs such as IEnumerable&lt;T&gt;, so they are resolved
        /// with the implementing type's own generic arguments. The lookup uses the TypeDef row
        /// number taken from the type's token.
        /// </summary>
        internal Type[] QueryInterfacesForTypeDef(CliImplementedType type)
        {
            if (type == null) throw new ArgumentNullException("type");
            CodedIndex codedIndex = CodedIndex.FromToken(type.MetadataToken);
            Type[] genericTypeArguments = type.GetGenericArguments();
            var tokens = _interfaceImplTokenLookup[codedIndex.RowNumber].ToArray();
            return Array.ConvertAll(tokens, token =>
                this.ResolveType(token, genericTypeArguments, null)
            );
        }

        /// <summary>
        /// Builds the mapping in three steps. It starts from the base type's map when the base
        /// already implements the interface, or from a fresh mapping otherwise. Explicit overrides
        /// listed in this type's MethodImpl rows are placed next. Any slot still empty is then
        /// filled by a public lookup of a method with the same name and parameter types.
        /// </summary>
        internal InterfaceMapping QueryInterfaceMap(CliImplementedType type, Type interfaceType)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (interfaceType == null) throw new ArgumentNullException("interfaceType");

            MethodInfo[] interfaceMethods = interfaceType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            InterfaceMapping interfaceMap;
            Type baseType = type.BaseType;
            // When the base type implements the interface, the mapping struct is taken from the
            // base and only its TargetMethods is replaced at the end.
            if (baseType != null && baseType.GetInterfaces().Contains(interfaceType))
            {
                interfaceMap = baseType.GetInterfaceMap(interfaceType);
            }
            else
            {
                interfaceMap = new InterfaceMapping() {
                    TargetType = type,
                    InterfaceType = interfaceType,
                    InterfaceMethods = interfaceMethods
                };
            }

            // formulate the target methods array
            var targetMethods = new MethodInfo[interfaceMethods.Length];

            // MethodImpl rows are looked up by this type's token, so overrides declared by base
            // types are not seen here.
            var methodImpls = _methodImplLookup[type.MetadataToken].ToArray(); // only target entries where class = this;

            Type[] genericParameters = interfaceType.GetGenericArguments();
            Type[] genericArguments = type.GetGenericArguments();
            foreach (var methodImplRow in methodImpls)
            {
                // The declaration's owner is resolved with the interface's generic arguments. Rows
                // whose declaration belongs to another interface are skipped by the comparison
                // that follows.
                Type interfaceFromMethodCoded = GetMethodOwner(methodImplRow.MethodDeclaration, genericParameters, null);

                if (MemberEqualityComparer.Equal(interfaceFromMethodCoded, interfaceType))
                {
                    var method = (MethodInfo)this.ResolveMethod(methodImplRow.MethodBody.Token, genericArguments, null);
                    MethodInfo interfaceMethod = (MethodInfo)this.ResolveMethod(methodImplRow.MethodDeclaration.Token, genericArguments, null);
                    // The target slot is found by matching metadata tokens against the interface's
                    // method list, so the order of targetMethods follows interfaceMethods.
                    int interfaceMethodIndex = Array.FindIndex(interfaceMethods, m => m.MetadataToken == interfaceMethod.MetadataToken);
                    targetMethods[interfaceMethodIndex] = method;
                }
            }

            // for missing entries, fill with methods from target type
            for (int i = 0; i < targetMethods.Length; i++)
            {
                if (targetMethods[i] == null)
                {
                    MethodInfo interfaceMethod = interfaceMethods[i];
                    // The fallback matches by name and exact parameter types only; a slot for
                    // which the type has no such method is left as GetMethod returns it.
                    Type[] parameterTypes = Array.ConvertAll(interfaceMethod.GetParameters(), p => p.ParameterType);
                    MethodInfo targetMethod = type.GetMethod(interfaceMethod.Name, parameterTypes);
                    targetMethods[i] = targetMethod;
                }
            }

            interfaceMap.TargetMethods = targetMethods;
            return interfaceMap;
        }

        /// <summary>
        /// A type's methods form one contiguous run of MethodDef rows. For example, a range with
        /// FirstRowNumber 10 and RowCount 3 loads rows 10, 11 and 12. Each is loaded with the given
        /// declaring and reflected types, so whether it is cached depends on LoadMethodDef's rule.
        /// </summary>
        internal MethodBase[] QueryMethodsForTypeDef(CliImplementedType declaringType, Type reflectedType)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            CodedIndex codedIndex = CodedIndex.FromToken(declaringType.MetadataToken);
            MetadataRowRange<MethodDefRow> methodRange = _metadata.TypeDef_MethodDef.GetChildRangeFor(codedIndex.RowNumber);
            var methods = new MethodBase[methodRange.RowCount];
            for (int i = 0; i < methodRange.RowCount; i++)
            {
                MethodBase method = LoadMethodDef(i + methodRange.FirstRowNumber, declaringType, reflectedType);
                methods[i] = method;
            }
            return methods;
        }

        /// <summary>
        /// Events are reached through the type's EventMap row, which maps the type to a run of
        /// Event rows.
        /// </summary>
        internal EventInfo[] QueryEventsForTypeDef(CliImplementedType declaringType, Type reflectedType)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            CodedIndex codedIndex = CodedIndex.FromToken(declaringType.MetadataToken);

            // FindIndex is zero-based, so adding 1 yields the EventMap row number; for example,
            // position 4 gives row 5. A missing entry returns a negative value, which becomes 0
            // and produces an empty result.
            int ownerRowNumber = _eventMapSearcher.FindIndex(codedIndex.RowNumber) + 1;

            if (ownerRowNumber == 0)
                return new EventInfo[0];

            MetadataRowRange<EventRow> eventRange = this._metadata.EventMap_Event.GetChildRangeFor(ownerRowNumber);
            var events = new EventInfo[eventRange.RowCount];
            for (int i = 0; i < eventRange.RowCount; i++)
            {
                EventInfo evt = LoadEvent(i + eventRange.FirstRowNumber, declaringType, reflectedType);
                events[i] = evt;
            }
            return events;
        }

        /// <summary>
        /// Follows the same contiguous-run scheme as QueryMethodsForTypeDef, using the TypeDef to
        /// Field ranges. LoadField caches nothing, so each call builds new FieldInfo objects.
        /// </summary>
        internal FieldInfo[] QueryFieldsForTypeDef(CliImplementedType declaringType, Type reflectedType)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            CodedIndex codedIndex = CodedIndex.FromToken(declaringType.MetadataToken);
            MetadataRowRange<FieldRow> fieldRange = _metadata.TypeDef_Field.GetChildRangeFor(codedIndex.RowNumber);
            var fields = new FieldInfo[fieldRange.RowCount];
            for (int i = 0; i < fieldRange.RowCount; i++)
            {
                FieldInfo field = LoadField(i + fieldRange.FirstRowNumber, declaringType, reflectedType);
                fields[i] = field;
            }
            return fields;
        }

        /// <summary>
        /// Mirrors QueryEventsForTypeDef, going through the PropertyMap table to the run of
        /// Property rows.
        /// </summary>
        internal PropertyInfo[] QueryPropertiesForTypeDef(CliImplementedType declaringType, Type reflectedType)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            CodedIndex codedIndex = CodedIndex.FromToken(declaringType.MetadataToken);
            // As with events, a missing PropertyMap entry turns into 0, and the type then has no
            // properties.
            int ownerRowNumber = _propertyMapSearcher.FindIndex(codedIndex.RowNumber) + 1;

            if (ownerRowNumber == 0)
                return new PropertyInfo[0];

            MetadataRowRange<PropertyRow> propertyRange = this._metadata.PropertyMap_Property.GetChildRangeFor(ownerRowNumber);
            var properties = new PropertyInfo[propertyRange.RowCount];
            for (int i = 0; i < propertyRange.RowCount; i++)
            {
                PropertyInfo prop = LoadProperty(i + propertyRange.FirstRowNumber, declaringType, reflectedType);
                properties[i] = prop;
            }
            return properties;
        }

        /// <summary>
        /// Only directly nested types are returned, in the NestedClass table's order. Passing a
        /// reflectedType that differs from declaringType bypasses the type cache in LoadTypeDef.
        /// </summary>
        internal CliImplementedType[] QueryNestedTypesForTypeDef(CliImplementedType declaringType, Type reflectedType)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            CodedIndex codedIndex = CodedIndex.FromToken(declaringType.MetadataToken);
            int[] rowNumbers = _nestedTypeLookup[codedIndex.RowNumber].ToArray();
            CliImplementedType[] types = new CliImplementedType[rowNumbers.Length];
            for (int i = 0; i < rowNumbers.Length; i++)
            {
                CliImplementedType type = LoadTypeDef(rowNumbers[i], declaringType, reflectedType);
                types[i] = type;
            }
            return types;
        }

        /// <summary>
        /// The signature decides how many parameters there are, while Param rows are optional and
        /// only supply names and flags. For each sequence number, the Param rows in the method's
        /// range are scanned for a match; when several match, the last one wins. Sequence 0 is the
        /// return parameter and is produced only when the signature has a return value, so for a
        /// void method returnParameter stays null.
        /// </summary>
        internal ParameterInfo[] QueryParameters(int methodDefRowNumber, MethodBase declaringMethod, MethodDefSignature methodSignature, out ParameterInfo returnParameter)
        {
            if (methodDefRowNumber < 1) throw new ArgumentNullException("methodDefRowNumber");
            if (methodDefRowNumber > _metadata.MethodDefTable.RowCount) throw new ArgumentOutOfRangeException("methodDefRowNumber", methodDefRowNumber, null);

            var paramRange = _metadata.MethodDef_Param.GetChildRangeFor(methodDefRowNumber);
            var paramRows = paramRange.GetRows();
            int paramCount = methodSignature.parameters.Length;

            returnParameter = null;
            bool hasRetVal = methodSignature.HasReturnValue();
            ParameterInfo[] parameters = new ParameterInfo[paramCount];
            // For example, a void method with two parameters and a single Param row of sequence 2
            // runs seq from 1 to 2. Parameter 1 then gets an empty name and no flags, and
            // parameter 2 gets the row's name and flags.
            for (int seq = hasRetVal ? 0 : 1; seq <= paramCount; seq++)
            {
                ParamRow paramRow = null;
                int paramRowNumber = 0;
                for (int j = 0; j < paramRows.Length; j++)
                {
                    var r = paramRows[j];
                    if (r.Sequence == seq)
                    {
                        // The row number is rebuilt from the range start plus the offset j within
                        // the range.
                        paramRowNumber = paramRange.FirstRowNumber + j;
                        paramRow = r;
                    }
                }

                // Sequence 0 maps to the return type; any other sequence n maps to signature
                // parameter n - 1.
                var parameterTypeSig = seq == 0 ? methodSignature.returnType : methodSignature.parameters[seq - 1];

                var attributes = ParameterAttributes.None;
                var name = string.Empty;

                if (paramRow != null)
                {
                    attributes = paramRow.Flags;
                    name = _metadata.GetString(paramRow.Name);
                }

                // When no Param row matched, paramRowNumber is 0, so the parameter's token has row
                // number 0 in the Param table.
                CliParameterInfo parameter = new CliParameterInfo(
                    new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.Param, paramRowNumber)),
                    name,
                    attributes,
                    seq,
                    parameterTypeSig,
                    null
                ){ owner = declaringMethod };
                if (seq == 0)
                    returnParameter = parameter;
                else
                    parameters[seq - 1] = parameter;
            }
            return parameters;
        }

        /// <summary>
        /// Groups an event's or property's accessor rows by role, such as getter, setter, adder or
        /// remover; the values are MethodDef row numbers.
        /// </summary>
        internal ILookup<MethodSemanticsAttributes, int> LookupMethodSemanticsByAssociation(int ownerToken)
        {
            return this._methodSemanticsLookupByAssociation[ownerToken].ToLookup(r => r.Semantics, r => r.Method.RowNumber);
        }

        internal IEnumerable<MethodSemanticsRow> QueryMethodSemanticsByAssociation(int ownerToken)
        {
            return this._methodSemanticsLookupByAssociation[ownerToken];
        }

        /// <summary>
        /// Returns null when the method is not an accessor of any property or event, since
        /// TryGetValue leaves the row at its default.
        /// </summary>
        internal MethodSemanticsRow QueryMethodSemantics(int methodToken)
        {
            MethodSemanticsRow row;
            _methodSemanticsByMethod.TryGetValue(methodToken, out row);
            return row;
        }

        /// <summary>
        /// The row numbers are collected at once, but the methods are loaded and filtered only when
        /// the result is enumerated. With nonPublic false, non-public accessors are dropped.
        /// </summary>
        internal IEnumerable<MethodInfo> QuerySemanticMethods(int memberToken, Type declaringType, Type reflectedType, MethodSemanticsAttributes semantics, bool nonPublic)
        {
            ILookup<MethodSemanticsAttributes, int> methodSemantics = this.LookupMethodSemanticsByAssociation(memberToken);
            int[] rowNumbers = methodSemantics[semantics].ToArray();
            return rowNumbers.Select(n => (MethodInfo)this.LoadMethodDef(n, declaringType, reflectedType)).Where(m => nonPublic || m.IsPublic);
        }
        /// <summary>
        /// Returns the accessors of every role, with no visibility filter.
        /// </summary>
        internal IEnumerable<MethodInfo> QuerySemanticMethods(int memberToken, Type declaringType, Type reflectedType)
        {
            IEnumerable<MethodSemanticsRow> methodSemantics = this.QueryMethodSemanticsByAssociation(memberToken);
            return methodSemantics.Select(r => (MethodInfo)this.LoadMethodDef(r.Method.RowNumber, declaringType, reflectedType));
        }

        /// <summary>
        /// Returns null when the type has no ClassLayout row, that is, no explicit packing or size.
        /// </summary>
        internal ClassLayoutRow QueryClassLayout(int ownerToken)
        {
            ClassLayoutRow row = _classLayoutSearcher.FindItem(ownerToken);
            return row;
        }

        /// <summary>
        /// Method generic parameters carry the declaring method and no declaring or reflected type.
        /// </summary>
        internal Type[] QueryGenericParams(CliMethodInfo declaringMethod)
        {
            if (declaringMethod == null) throw new ArgumentNullException("declaringMethod");
            return QueryGenericParams(declaringMethod.MetadataToken, null, null, declaringMethod);
        }

        /// <summary>
        /// Type generic parameters carry the declaring and reflected types and no declaring method.
        /// </summary>
        internal Type[] QueryGenericParams(Type declaringType, Type reflectedType)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");
            return QueryGenericParams(declaringType.MetadataToken, declaringType, reflectedType, null);
        }

        /// <summary>
        /// Builds a fresh CliGenericParamType for each GenericParam row on every call; these
        /// objects are not cached. A member with no generic parameters gets the shared
        /// Type.EmptyTypes.
        /// </summary>
        Type[] QueryGenericParams(int ownerToken, Type declaringType, Type reflectedType, CliMethodInfo declaringMethod)
        {
            int[] genericParams = _genericParamsLookup[ownerToken].ToArray();
            if (genericParams.Length == 0)
                return Type.EmptyTypes;
            else
            {
                Type[] types = new Type[genericParams.Length];
                for (int i = 0; i < types.Length; i++)
                {
                    int rowNumber = genericParams[i];
                    // The lookup holds 1-based row numbers. They are turned into GenericParam
                    // tokens for the member info, and into zero-based indexes for the table read
                    // that follows.
                    int token = CodedIndex.TokenFromTableRow(MetadataTableNumber.GenericParam, rowNumber);
                    GenericParamRow genericParamRow = _metadata.GenericParamTable[rowNumber - 1];
                    CliMemberBasicInfo basicInfo = new CliMemberBasicInfo(this, token) { reflectedType = reflectedType, declaringType = declaringType };
                    CliGenericParamType type = new CliGenericParamType(genericParamRow, basicInfo, declaringMethod);
                    types[i] = type;
                }
                return types;
            }
        }

        /// <summary>
        /// The owner token here is a GenericParam token. Each constraint may be a TypeDef, TypeRef
        /// or TypeSpec, resolved with the caller's generic context so that a constraint such as
        /// IComparable&lt;T&gt; binds T.
        /// </summary>
        internal Type[] QueryGenericParamConstraints(int ownerToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            var constraintRows = _genericParamConstraintsLookup[ownerToken].ToArray();
            if (constraintRows.Length == 0)
                return Type.EmptyTypes;
            else
            {
                Type[] constraints = Array.ConvertAll(constraintRows,
                    c => this.ResolveType(c.Constraint.Token, genericTypeArguments, genericMethodArguments)
                );
                return constraints;
            }
        }

        /// <summary>
        /// Parses every CustomAttribute row for the owner and drops rows whose parse returns null.
        /// It then adds a synthesized DllImportAttribute when the owner has an ImplMap row, because
        /// P/Invoke data lives in ImplMap and not in the CustomAttribute table. Only the first
        /// ImplMap row is used.
        /// </summary>
        internal CustomAttributeData[] GetCustomAttributesFor(int ownerToken)
        {
            var customAttributes = this._customAttributeLookup[ownerToken].ToArray();
            var datas = new List<CustomAttributeData>(customAttributes.Length);
            for (int i = 0; i < customAttributes.Length; i++)
            {
                CustomAttributeData data = CliCustomAttributeData.Parse(this, customAttributes[i]);
                if (data != null)
                    datas.Add(data);
            }

            {
                // synthesize DllImportAttribute instance from ImplMap entry
                var implMaps = _implMapLookup[ownerToken];
                var implMap = implMaps.FirstOrDefault();
                if (implMap != null)
                {
                    PinvokeAttributes flags = implMap.MappingFlags;

                    Type dllImportType = SystemTypes.DllImportAttribute;

                    // ImportScope points into the ModuleRef table; that module's name becomes the
                    // attribute's positional argument.
                    ModuleRefRow moduleRefRow = _metadata.ModuleRefTable[implMap.ImportScope.RowNumber - 1];
                    string moduleName = _metadata.GetString(moduleRefRow.Name);
                    var namedArgs = new List<CustomAttributeNamedArgument>();
                    string entryPoint = _metadata.GetString(implMap.ImportName);

                    // EntryPoint is added even when the import name equals the method name.
                    // SetLastError, CallingConvention and CharSet are added only when their bits
                    // are set.
                    namedArgs.Add(new CustomAttributeNamedArgument(dllImportType.GetField("EntryPoint"),
                        new CustomAttributeTypedArgument(SystemTypes.String, entryPoint)));

                    if (flags.HasFlag(PinvokeAttributes.SupportsLastError))
                        namedArgs.Add(new CustomAttributeNamedArgument(dllImportType.GetField("SetLastError"),
                            new CustomAttributeTypedArgument(SystemTypes.Boolean, true)));

                    // Masking with 0x700 and shifting right by 8 turns the ImplMap
                    // calling-convention bits into a CallingConvention value. For example, 0x300
                    // becomes 3, which is StdCall. A result of 0 means no convention is recorded,
                    // and the argument is omitted.
                    var callConvFlag = (System.Runtime.InteropServices.CallingConvention)(((short)flags & 0x700) >> 8);
                    if (callConvFlag != 0)
                        namedArgs.Add(new CustomAttributeNamedArgument(dllImportType.GetField("CallingConvention"),
                            new CustomAttributeTypedArgument(typeof(System.Runtime.InteropServices.CallingConvention), callConvFlag)));

                    var charSetFlag = System.Runtime.InteropServices.CharSet.None;
                    // The character-set field is two bits. Ansi alone maps to Ansi and Unicode
                    // alone to Unicode, while both bits together, which equals the mask, map to
                    // Auto. Neither bit leaves None, and the argument is omitted.
                    switch (flags & PinvokeAttributes.CharSetMask)
                    {
                        case PinvokeAttributes.CharSetAnsi: charSetFlag = System.Runtime.InteropServices.CharSet.Ansi; break;
                        case PinvokeAttributes.CharSetUnicode: charSetFlag = System.Runtime.InteropServices.CharSet.Unicode; break;
                        case PinvokeAttributes.CharSetMask: charSetFlag = System.Runtime.InteropServices.CharSet.Auto; break;
                    }
                    if (charSetFlag != System.Runtime.InteropServices.CharSet.None)
                        namedArgs.Add(new CustomAttributeNamedArgument(dllImportType.GetField("CharSet"),
                            new CustomAttributeTypedArgument(typeof(System.Runtime.InteropServices.CharSet), charSetFlag)));


                    // Uses the DllImportAttribute constructor that takes the library name,
                    // matching the single positional argument passed.
                    var data = new CliCustomAttributeData(
                        dllImportType.GetConstructor(new[] { SystemTypes.String }),
                        new CustomAttributeTypedArgument[] { new CustomAttributeTypedArgument(SystemTypes.String, moduleName) },
                        namedArgs
                    );
                    datas.Add(data);
                }
            }



            return datas.ToArray();
        }

        /// <summary>
        /// Parses the owner's attributes one at a time and stops at the first match. A match is an
        /// attribute whose constructor's ReflectedType is assignable to attributeType or equal to
        /// it by MemberEqualityComparer. Only CustomAttribute rows are examined; the DllImport
        /// synthesized by GetCustomAttributesFor is not considered.
        /// </summary>
        internal bool IsAttributeDefinedOn(int ownerToken, Type attributeType, bool inherit)
        {
            var customAttributes = this._customAttributeLookup[ownerToken].ToArray();
            CustomAttributeData[] datas = new CustomAttributeData[customAttributes.Length];
            for (int i = 0; i < customAttributes.Length; i++)
            {
                CustomAttributeData data = CliCustomAttributeData.Parse(this, customAttributes[i]);

                if (data != null && (attributeType.IsAssignableFrom(data.Constructor.ReflectedType)
                    || MemberEqualityComparer.Equal(data.Constructor.ReflectedType, attributeType)))
                    return true;
            }
            return false;
        }
        #endregion

        #region Resolving
        /// <summary>
        /// Loads the referenced assembly through the owning assembly's load context, passing that
        /// assembly as the requester, and caches the result per row.
        /// </summary>
        public Assembly ResolveAssemblyRef(int assemblyRefRowNumber)
        {
            if (assemblyRefRowNumber < 1) throw new ArgumentNullException("assemblyRefRowNumber");
            if (assemblyRefRowNumber > _metadata.AssemblyRefTable.RowCount) throw new ArgumentOutOfRangeException("assemblyRefRowNumber", assemblyRefRowNumber, null);

            CliAssembly cached = this._referencedAssemblies[assemblyRefRowNumber - 1];
            if (cached != null)
                return cached;

            AssemblyRefRow assemblyRefRow = this._metadata.AssemblyRefTable[assemblyRefRowNumber - 1];
            AssemblyName name = assemblyRefRow.ToAssemblyName(this._metadata);
            cached = this.CliAssembly.LoadContext.LoadAssembly(name, this.CliAssembly);
            this._referencedAssemblies[assemblyRefRowNumber - 1] = cached;
            return cached;
        }

        /// <summary>
        /// Finds the module by name among the owning assembly's modules. The result is not cached.
        /// </summary>
        internal Module ResolveModuleRef(int moduleRefRowNumber)
        {
            if (moduleRefRowNumber < 1) throw new ArgumentNullException("moduleRefRowNumber");
            if (moduleRefRowNumber > _metadata.ModuleRefTable.RowCount) throw new ArgumentOutOfRangeException("moduleRefRowNumber", moduleRefRowNumber, null);

            ModuleRefRow moduleRefRow = _metadata.ModuleRefTable[moduleRefRowNumber - 1];
            string name = this._metadata.GetString(moduleRefRow.Name);
            Module module = this.CliAssembly.GetModule(name);
            return module;
        }

        /// <summary>
        /// A type from this module returns its own token. Any other type is matched by name against
        /// every TypeRef row: a nested type by its simple name, a top-level type by its full name.
        /// The scan runs to the end, so the last matching row wins, and 0 is returned when no row
        /// matches.
        /// </summary>
        private int GetLocalTokenForType(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");

            if (type.Module == this)
                return type.MetadataToken;
            else
            {
                Type declaringType = type.DeclaringType;

                string name;
                int scopeToken;
                if (declaringType != null)
                {
                    scopeToken = this.GetLocalTokenForType(declaringType);
                    name = type.Name;
                }
                else
                {
                    name = type.FullName;

                    if (type.Assembly == this.Assembly)
                    {
                        scopeToken = this.GetLocalTokenForModule(type.Module);
                    }
                    else
                    {
                        scopeToken = this.GetLocalTokenForAssembly(type.Assembly);
                    }
                }

                int localTypeRefToken = 0;
                var typeRefTable = this._metadata.TypeRefTable;
                for (int rowNumber = 0; rowNumber < typeRefTable.RowCount; rowNumber++)
                {
                    TypeRefRow typeRefRow = typeRefTable[rowNumber];
                    var typeRefFullName = typeRefRow.GetFullName(this._metadata);
                    if (name == typeRefFullName)
                    {
                        localTypeRefToken = CodedIndex.TokenFromTableRow(MetadataTableNumber.TypeRef, rowNumber + 1);
                    }
                }

                return localTypeRefToken;
            }
        }

        /// <summary>
        /// Returns the first AssemblyRef row whose name satisfies
        /// AssemblyName.ReferenceMatchesDefinition against the given assembly, or 0 when none does.
        /// </summary>
        private int GetLocalTokenForAssembly(Assembly assembly)
        {
            AssemblyName assemblyName = assembly.GetName();
            int assemblyToken = 0;

            var assemblyRefTable = this._metadata.AssemblyRefTable;
            for (int rowNumber = 0; rowNumber < assemblyRefTable.RowCount; rowNumber++)
            {
                AssemblyRefRow assemblyRow = assemblyRefTable[rowNumber];
                var otherName = assemblyRow.ToAssemblyName(this._metadata);
                if (AssemblyName.ReferenceMatchesDefinition(otherName, assemblyName))
                {
                    assemblyToken = new CodedIndex(MetadataTableNumber.AssemblyRef, rowNumber + 1).Token;
                    break;
                }
            }
            return assemblyToken;
        }

        /// <summary>
        /// Returns the first ModuleRef row whose name equals the module's ScopeName, compared with
        /// case, or 0 when none does.
        /// </summary>
        private int GetLocalTokenForModule(Module module)
        {
            string moduleName = module.ScopeName;
            int moduleToken = 0;

            var moduleRefTable = this._metadata.ModuleRefTable;
            for (int rowNumber = 0; rowNumber < moduleRefTable.RowCount; rowNumber++)
            {
                ModuleRefRow moduleRow = moduleRefTable[rowNumber];
                string otherName = this._metadata.GetString(moduleRow.Name);
                if (otherName == moduleName)
                {
                    moduleToken = CodedIndex.TokenFromTableRow(MetadataTableNumber.ModuleRef, rowNumber + 1);
                    break;
                }
            }

            return moduleToken;
        }

        /// <summary>
        /// Loads every TypeDef row in table order. This includes nested types and the first row,
        /// which the metadata standard reserves for the module's global type.
        /// </summary>
        public override Type[] GetTypes()
        {
            int count = _metadata.TypeDefTable.RowCount;
            Type[] types = new Type[count];
            for (int i = 0; i < count; i++)
            {
                Type type = LoadTypeDef(i + 1);
                types[i] = type;
            }
            return types;
        }

        /// <summary>
        /// An outer name not found among this module's TypeDefs is tried among its ExportedType
        /// rows. That lookup always ignores case, because its index does and no exact-case check
        /// follows. A failed lookup returns null, or throws a TypeLoadException without a message
        /// when throwOnError is set.
        /// </summary>
        public override Type GetType(string className, bool throwOnError, bool ignoreCase)
        {
            // A nested type is written Outer+Inner: the outermost type is looked up by name, the
            // others among the nested types of the one before.
            string[] names = className.Split('+');
            // For example, "N.Outer+Inner" splits into "N.Outer" and "Inner"; only "N.Outer" goes
            // through the name index.
            className = names[0];
            int typeDefRowNumber = LookupTypeDefRowNumber(className, ignoreCase);
            Type type = null;
            if (typeDefRowNumber > 0)
            {
                type = LoadTypeDef(typeDefRowNumber);
            }
            else
            {
                int exportedTypeRowNumber = LookupExportedTypeRowNumber(className);
                if (exportedTypeRowNumber > 0)
                {
                    type = ResolveExportedType(exportedTypeRowNumber);
                }
            }

            // Each later segment is searched among public and non-public nested types of the type
            // found so far. The loop stops as soon as one segment is not found.
            for (int i = 1; i < names.Length && type != null; i++)
                type = type.GetNestedType(names[i], BindingFlags.Public | BindingFlags.NonPublic | (ignoreCase ? BindingFlags.IgnoreCase : BindingFlags.Default));

            if (type == null && throwOnError)
                throw new TypeLoadException();

            return type;
        }

        /// <summary>
        /// TypeDef and TypeRef tokens ignore the generic arguments, since only a TypeSpec signature
        /// can refer to them. A token from any other table raises an ArgumentException.
        /// </summary>
        public override Type ResolveType(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            CodedIndex codedIndex = CodedIndex.FromToken(metadataToken);

            Type type;
            switch (codedIndex.TableNumber)
            {
                case MetadataTableNumber.TypeDef:
                    type = this.LoadTypeDef(codedIndex.RowNumber);
                    break;

                case MetadataTableNumber.TypeRef:
                    type = this.ResolveTypeRef(codedIndex.RowNumber);
                    break;

                case MetadataTableNumber.TypeSpec:
                    type = this.ResolveTypeSpec(codedIndex.RowNumber, genericTypeArguments, genericMethodArguments);
                    break;
                default: throw new ArgumentException(null, "metadataToken");
            }
            return type;
        }

        /// <summary>
        /// The TypeSpec blob is parsed once through the weak signature cache, then resolved against
        /// the caller's generic parameters, so a token like List&lt;!0&gt; yields a different Type
        /// for each context.
        /// </summary>
        private Type ResolveTypeSpec(int rowNumber, Type[] genericTypeParameters, Type[] genericMethodParameters)
        {
            if (rowNumber < 1) throw new ArgumentNullException("rowNumber");
            if (rowNumber > _metadata.TypeSpecTable.RowCount) throw new ArgumentOutOfRangeException("rowNumber", rowNumber, null);

            TypeSpecRow typeSpecRow = _metadata.TypeSpecTable[rowNumber - 1];
            TypeSpecSignature typeSpecSig = (TypeSpecSignature)GetSignature(typeSpecRow.Signature);
            Type type = typeSpecSig.Resolve(this, true, genericTypeParameters, genericMethodParameters);
            return type;
        }

        /// <summary>
        /// Reports the TypeDef token and module that a TypeRef row resolves to; both outputs are
        /// zeroed when resolution yields null.
        /// </summary>
        private bool TryResolveTypeRefToken(int typeRefRowNumber, out int typeDefToken, out Module module)
        {
            Type resolvedType = this.ResolveTypeRef(typeRefRowNumber);
            if (resolvedType != null)
            {
                typeDefToken = resolvedType.MetadataToken;
                module = resolvedType.Module;
            }
            else
            {
                typeDefToken = 0;
                module = null;
            }
            return resolvedType != null;
        }

        /// <summary>
        /// A File implementation loads the type from another module of this assembly, and an
        /// AssemblyRef implementation forwards the lookup to the referenced assembly. An
        /// ExportedType implementation, used for a nested exported type, is rejected with
        /// NotSupportedException, and any other table yields null.
        /// </summary>
        private Type ResolveExportedType(int exportedTypeRowNumber)
        {
            if (exportedTypeRowNumber < 1) throw new ArgumentNullException("exportedTypeRowNumber");
            if (exportedTypeRowNumber > _metadata.ExportedTypeTable.RowCount) throw new ArgumentOutOfRangeException("exportedTypeRowNumber", exportedTypeRowNumber, null);

            ExportedTypeRow exportedRow = _metadata.ExportedTypeTable[exportedTypeRowNumber - 1];
            CodedIndex implementation = exportedRow.Implementation;
            string ns = this._metadata.GetString(exportedRow.TypeNamespace);
            string name = this._metadata.GetString(exportedRow.TypeName);
            string fullTypeName = string.IsNullOrEmpty(ns) ? name : string.Format("{0}.{1}", ns, name);

            Type type = null;
            switch (implementation.TableNumber)
            {
                case MetadataTableNumber.File:
                    CliModule module = this.CliAssembly.LoadModule(implementation.RowNumber);
                    type = module.GetType(fullTypeName);
                    break;
                case MetadataTableNumber.AssemblyRef:
                    Assembly assembly = this.ResolveAssemblyRef(implementation.RowNumber);
                    type = assembly.GetType(fullTypeName);
                    break;
                case MetadataTableNumber.ExportedType:
                    throw new NotSupportedException();
            }
            return type;
        }

        /// <summary>
        /// Resolves a reference by its scope. Module row 1 is this module itself. A ModuleRef or
        /// AssemblyRef asks that module or assembly with throwOnError set. A TypeRef scope means a
        /// nested type, found by bare name under its resolved enclosing type.
        /// </summary>
        private Type ResolveTypeRef(int typeRefRowNumber)
        {
            if (typeRefRowNumber < 1) throw new ArgumentNullException("typeRefRowNumber");
            if (typeRefRowNumber > _metadata.TypeRefTable.RowCount) throw new ArgumentOutOfRangeException("typeRefRowNumber", typeRefRowNumber, null);

            Type cached = this._typeRefs[typeRefRowNumber - 1];
            if (cached != null)
                return cached;

            TypeRefRow typeRefRow = _metadata.TypeRefTable[typeRefRowNumber - 1];
            CodedIndex resolutionScope = typeRefRow.ResolutionScope;
            string ns = this._metadata.GetString(typeRefRow.TypeNamespace);
            string name = this._metadata.GetString(typeRefRow.TypeName);
            string fullTypeName = string.IsNullOrEmpty(ns) ? name : string.Format("{0}.{1}", ns, name);

            Type resolvedType = null;
            switch (resolutionScope.TableNumber)
            {
                case MetadataTableNumber.Module:
                    // Any Module row number other than 1 is refused, since the scope is expected
                    // to be this module.
                    if (resolutionScope.RowNumber != 1)
                        throw new NotSupportedException();
                    resolvedType = this.GetType(fullTypeName);
                    break;

                case MetadataTableNumber.ModuleRef:
                    Module referencedModule = this.ResolveModuleRef(resolutionScope.RowNumber);
                    if (referencedModule != null)
                        resolvedType = referencedModule.GetType(fullTypeName, true);
                    break;

                case MetadataTableNumber.AssemblyRef:
                    Assembly referencedAssembly = this.ResolveAssemblyRef(resolutionScope.RowNumber);
                    if (referencedAssembly != null)
                        resolvedType = referencedAssembly.GetType(fullTypeName, true);
                    break;

                case MetadataTableNumber.TypeRef:
                    // The recursion walks nesting levels: a reference to A+B+C is C scoped to a
                    // TypeRef for B, which is scoped to a TypeRef for A.
                    Type referenceTypeContainer = this.ResolveTypeRef(resolutionScope.RowNumber);
                    if (referenceTypeContainer != null)
                        resolvedType = referenceTypeContainer.GetNestedType(name, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    break;
            }

            // Null results are stored as well; because the cache check tests for null, they are
            // resolved again on the next call.
            this._typeRefs[typeRefRowNumber - 1] = resolvedType;

            return resolvedType;
        }

        /// <summary>
        /// The index ignores case and holds nested types under their bare names, so the first
        /// candidate that is not nested is taken, and with the name's exact case unless ignoreCase.
        /// </summary>
        private int LookupTypeDefRowNumber(string name, bool ignoreCase)
        {
            // For example, with ignoreCase false, the name "a.b" and rows "A.B" (row 3) and "a.b"
            // (row 7), both rows share an index key. Row 3 fails the exact comparison, so 7 is
            // returned.
            foreach (int rowNumber in this._typeNameIndex[name])
                if (_nestedClassSearcher.FindIndex(rowNumber) < 0
                    && (ignoreCase || GetFullTypeName(_metadata.TypeDefTable[rowNumber - 1]) == name))
                    return rowNumber;
            return 0;
        }

        /// <summary>
        /// Returns the first ExportedType row in table order whose name matches without regard to
        /// case, or 0 when none matches.
        /// </summary>
        private int LookupExportedTypeRowNumber(string name)
        {
            int exportedTypeRowNumber = 0;
            var candidates = this._exportedTypeNameIndex[name].ToArray();
            if (candidates.Length > 0)
                exportedTypeRowNumber = candidates[0];
            return exportedTypeRowNumber;
        }

        /// <summary>
        /// Always uses exact case. When the type is missing and throwOnError is false, the result
        /// is a TypeDef token with row 0 (0x02000000), which callers must treat as a null token.
        /// </summary>
        public int LookupTypeDefToken(string name, bool throwOnError)
        {
            int typeDefRowNumber = LookupTypeDefRowNumber(name, false);
            if (typeDefRowNumber == 0 && throwOnError)
                throw new TypeLoadException();
            else
                return CodedIndex.TokenFromTableRow(MetadataTableNumber.TypeDef, typeDefRowNumber);
        }

        /// <summary>
        /// Mirrors ResolveTypeRef but yields a module-plus-token reference and does not cache. For
        /// most scopes it only looks up a TypeDef token, without loading a Type. A nested scope
        /// still loads the enclosing type to search its nested types. The checks run in order:
        /// table, then null, then range.
        /// </summary>
        public ModuleMemberReference ResolveTypeRefToken(int typeRefToken)
        {
            CodedIndex idx = CodedIndex.FromToken(typeRefToken);
            if (idx.TableNumber != MetadataTableNumber.TypeRef)
                throw new ArgumentException("The token must be a TypeRef token.", "typeRefToken");

            if (idx.IsNull)
                throw new ArgumentNullException("typeRefToken");

            if (idx.RowNumber > this._metadata.TypeRefTable.RowCount)
                throw new ArgumentOutOfRangeException("typeRefToken", idx.RowNumber, null);

            TypeRefRow typeRefRow = _metadata.TypeRefTable[idx.RowNumber - 1];
            CodedIndex resolutionScope = typeRefRow.ResolutionScope;
            string ns = this._metadata.GetString(typeRefRow.TypeNamespace);
            string name = this._metadata.GetString(typeRefRow.TypeName);
            string fullTypeName = string.IsNullOrEmpty(ns) ? name : string.Format("{0}.{1}", ns, name);

            ModuleMemberReference member = ModuleMemberReference.Null;
            switch (resolutionScope.TableNumber)
            {
                case MetadataTableNumber.Module:
                    if (resolutionScope.RowNumber != 1)
                        throw new NotSupportedException();
                    // A name missing from this module produces a reference whose token has row 0,
                    // as LookupTypeDefToken returns with throwOnError false.
                    member = ModuleMemberReference.FromModuleToken(this, this.LookupTypeDefToken(fullTypeName, false));
                    break;

                case MetadataTableNumber.ModuleRef:
                    CliModule referencedModule = this.ResolveModuleRef(resolutionScope.RowNumber) as CliModule;
                    if (referencedModule != null)
                        member = ModuleMemberReference.FromModuleToken(referencedModule, referencedModule.LookupTypeDefToken(fullTypeName, false));
                    break;

                case MetadataTableNumber.AssemblyRef:
                    // The referenced assembly performs its own name lookup and returns the
                    // reference, so the containing module is chosen there.
                    CliAssembly referencedAssembly = this.ResolveAssemblyRef(resolutionScope.RowNumber) as CliAssembly;
                    if (referencedAssembly != null)
                        member = referencedAssembly.LookupTypeDefToken(fullTypeName, false);
                    break;

                case MetadataTableNumber.TypeRef:
                    ModuleMemberReference referenceTypeContainer = this.ResolveTypeRefToken(resolutionScope.Token);
                    // The nested type is searched only when the enclosing reference has a module.
                    // Otherwise member stays ModuleMemberReference.Null.
                    if (referenceTypeContainer.Module != null)
                        member = new ModuleMemberReference(referenceTypeContainer.LoadType().GetNestedType(name, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
                    break;
            }

            return member;
        }

        /// <summary>
        /// Uses the TypeDef to MethodDef ranges, so the row number is a MethodDef row and the
        /// result is the TypeDef that declares that method. It returns null when no owner row is
        /// found.
        /// </summary>
        private CliImplementedType GetTypeDefOwner(int rowNumber)
        {
            int ownerRowNumber = _metadata.TypeDef_MethodDef.FindOwnerRowNumber(rowNumber);
            CliImplementedType owner = ownerRowNumber > 0 ? this.LoadTypeDef(ownerRowNumber) : null;
            return owner;
        }

        private CliImplementedType GetCachedType(int typeDefNumber)
        {
            CliImplementedType instance;
            // Returns null when the row was never cached. Types are held strongly: one row gives
            // one Type object, since Type == compares references on some runtimes (Mono).
            lock (_implementedTypeCache)
                _implementedTypeCache.TryGetValue(typeDefNumber, out instance);
            return instance;
        }

        /// <summary>
        /// A nested type is loaded with its enclosing type, loaded first and recursively, as both
        /// declaring and reflected type. The call to the three-argument overload can therefore
        /// cache it.
        /// </summary>
        private CliImplementedType LoadTypeDef(int rowNumber)
        {
            CliImplementedType instance = GetCachedType(rowNumber);
            if (instance != null) return instance;

            NestedClassRow nestedClassRow = _nestedClassSearcher.FindItem(rowNumber);
            Type declaringType;
            if (nestedClassRow != null)
                declaringType = this.LoadTypeDef(nestedClassRow.EnclosingClass.RowNumber);
            else
                declaringType = null;

            return this.LoadTypeDef(rowNumber, declaringType, declaringType);
        }

        private CliImplementedType LoadTypeDef(int rowNumber, Type declaringType, Type reflectedType)
        {
            if (rowNumber < 1) throw new ArgumentNullException("rowNumber");
            if (rowNumber > _metadata.TypeDefTable.RowCount) throw new ArgumentOutOfRangeException("rowNumber", rowNumber, null);

            // Caching applies only when declaring and reflected types are the same object and the
            // declaring type is absent, non-generic or a generic definition. For example, a nested
            // type reached through a derived reflected type, or one inside a constructed generic
            // type, is built fresh and not stored.
            bool cache = declaringType == reflectedType && (declaringType == null || !declaringType.IsGenericType || declaringType.IsGenericTypeDefinition);
            if (cache)
            {
                CliImplementedType instance = GetCachedType(rowNumber);
                if (instance != null) return instance;
            }

            TypeDefRow typeDefRow = _metadata.TypeDefTable[rowNumber - 1];

            CliMemberBasicInfo basicInfo = new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.TypeDef, rowNumber))
            {
                reflectedType = reflectedType,
                declaringType = declaringType
            };

            CliType type = new CliType(typeDefRow, basicInfo);

            // Writes take the dictionary lock; a type another thread cached first wins, so every
            // caller gets the same object.
            if (cache)
                lock (_implementedTypeCache)
                {
                    CliImplementedType cached;
                    if (_implementedTypeCache.TryGetValue(rowNumber, out cached))
                        return cached;
                    this._implementedTypeCache[rowNumber] = type;
                }
            return type;
        }

        /// <summary>
        /// A MethodDef's owner is the TypeDef that declares it; a MemberRef's owner is its Class
        /// column resolved in the given generic context. Any other table, MethodSpec included, is
        /// rejected.
        /// </summary>
        private Type GetMethodOwner(CodedIndex methodToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            Type owner;
            switch (methodToken.TableNumber)
            {
                case MetadataTableNumber.MethodDef:
                    owner = this.GetMethodDefOwner(methodToken.RowNumber);
                    break;
                case MetadataTableNumber.MemberRef:
                    owner = this.GetMethodRefOwner(methodToken.RowNumber, genericTypeArguments, genericMethodArguments);
                    break;
                default: throw new ArgumentException();
            }
            return owner;
        }

        private Type GetMethodRefOwner(int methodRefRowNumber, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            MemberRefRow memberRefRow = _metadata.MemberRefTable[methodRefRowNumber - 1];
            Type owner = ResolveType(memberRefRow.Class.Token, genericTypeArguments, genericMethodArguments);
            return owner;
        }

        /// <summary>
        /// Returns 0 when the MethodDef row falls in no type's method range; callers then use a
        /// null owner.
        /// </summary>
        private int GetMethodDefOwnerRowNumber(int rowNumber)
        {
            int ownerRowNumber = _metadata.TypeDef_MethodDef.FindOwnerRowNumber(rowNumber);
            return ownerRowNumber;
        }

        private CliImplementedType GetMethodDefOwner(int rowNumber)
        {
            int ownerRowNumber = GetMethodDefOwnerRowNumber(rowNumber);
            CliImplementedType owner = ownerRowNumber > 0 ? this.LoadTypeDef(ownerRowNumber) : null;
            return owner;
        }

        /// <summary>
        /// Returns null both when the row was never cached and when its weak target has been
        /// collected.
        /// </summary>
        private MethodBase GetCachedMethodDef(int methodDefNumber)
        {
            MethodBase method = null;
            WeakReference wref;
            lock (this._implementedMethodCache)
                if (this._implementedMethodCache.TryGetValue(methodDefNumber, out wref))
                    method = (MethodBase)wref.Target;
            return method;
        }

        /// <summary>
        /// A cache miss here resolves the owning TypeDef first and passes it as both declaring and
        /// reflected type, so the new method qualifies for the cache.
        /// </summary>
        private MethodBase LoadMethodDef(int methodDefRowNumber)
        {
            MethodBase method = this.GetCachedMethodDef(methodDefRowNumber);
            if (method != null)
                return method;

            Type owner = this.GetMethodDefOwner(methodDefRowNumber);
            method = LoadMethodDef(methodDefRowNumber, owner, owner);
            return method;
        }

        /// <summary>
        /// The caching rule matches LoadTypeDef's. The name alone decides the kind: ".ctor" and
        /// ".cctor" become CliConstructorInfo, anything else CliMethodInfo.
        /// </summary>
        internal MethodBase LoadMethodDef(int methodDefRowNumber, Type declaringType, Type reflectedType)
        {
            if (methodDefRowNumber < 1) throw new ArgumentNullException("methodDefRowNumber");
            if (methodDefRowNumber > this._metadata.MethodDefTable.RowCount) throw new ArgumentOutOfRangeException("methodDefRowNumber", methodDefRowNumber, null);

            bool cache = declaringType == reflectedType && (declaringType == null || !declaringType.IsGenericType || declaringType.IsGenericTypeDefinition);
            if (cache)
            {
                MethodBase cachedMethod = this.GetCachedMethodDef(methodDefRowNumber);
                if (cachedMethod != null) return cachedMethod;
            }

            MethodDefRow methodDefRow = _metadata.MethodDefTable[methodDefRowNumber - 1];

            CliMemberBasicInfo basicInfo = new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.MethodDef, methodDefRowNumber))
            {
                declaringType = declaringType,
                reflectedType = reflectedType
            };

            string name = this._metadata.GetString(methodDefRow.Name);
            MethodBase method;
            if (name == ".ctor" || name == ".cctor")
                method = new CliConstructorInfo(methodDefRow, basicInfo, name);
            else
                method = new CliMethodInfo(methodDefRow, basicInfo, name);

            // The store overwrites any entry another thread wrote meanwhile, and the cache holds
            // the method only weakly.
            if (cache)
                lock (this._implementedMethodCache)
                    this._implementedMethodCache[methodDefRowNumber] = new WeakReference(method);
            return method;
        }

        /// <summary>
        /// Returns null for an RVA of 0, for an RVA outside the image's sections, and for a header
        /// byte that is neither fat nor tiny. Each call opens and disposes its own stream, so calls
        /// share no reader position.
        /// </summary>
        internal MethodBody LoadMethodBody(MethodBase method, uint rva)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            if (rva == 0) // no method body
                return null;

            uint? fileOffset = this.peModule.RvaToFileOffset(rva);
            if (fileOffset == null)
                return null;

            using (Stream stream = this.peModule.GetStream())
            {
                BinaryReader reader = new BinaryReader(stream);
                stream.Position = fileOffset.Value;

                // The first header byte carries the format bits and, for a tiny header, the code
                // size.
                MethodBodyFlags flags = (MethodBodyFlags)stream.ReadByte();
                int codeSize;
                CliLocalInfo[] localInfos;
                int maxStack;
                ExceptionHandlingClause[] ehClauses = null;

                int localVarSigTok = 0;

                // method header
                if (flags.HasFlag(MethodBodyFlags.HasFatHeader))
                {
                    // read the rest of the fat header, starting with the lower nybble of the flags byte (which should be 0x3)
                    byte b = (byte)stream.ReadByte();
                    // Only the low nibble is used, as flag bits 8 to 11. The high nibble holds the
                    // header size in dwords and is not checked, and the reader now sits at the
                    // MaxStack field.
                    flags |= (MethodBodyFlags)((b & 0xF) << 8);

                    maxStack = reader.ReadUInt16();
                    codeSize = reader.ReadInt32();
                    localVarSigTok = reader.ReadInt32();

                    if (localVarSigTok != 0)
                    {
                        // retrieve local description from StandAloneSig
                        LocalVariableSignature localSig = SignatureReader.ReadLocalVariablesSignature(this.ResolveSignature(localVarSigTok));
                        localInfos = new CliLocalInfo[localSig.Variables.Length];
                        for (int i = 0; i < localInfos.Length; i++)
                        {
                            var v = localSig.Variables[i];
                            CliLocalInfo info = new CliLocalInfo(localSig.Variables[i], method, i, v.IsPinned);
                            localInfos[i] = info;
                        }
                    }
                    else
                    {
                        localInfos = new CliLocalInfo[0];
                    }
                }
                else if (flags.HasFlag(MethodBodyFlags.HasTinyHeader))
                {
                    // A tiny header has no MaxStack field, so the standard default of 8 is used,
                    // and it cannot declare locals.
                    maxStack = 0x8;
                    localInfos = new CliLocalInfo[0];
                    // The code size is the header byte shifted right by 2. For example, 0x1E
                    // (format bits 10) gives 0x1E >> 2 = 7 bytes of IL.
                    codeSize = (int)flags >> 2;
                }
                else
                {
                    // no method body
                    return null;
                }

                // method body data
                if (codeSize < 0 || codeSize > stream.Length - stream.Position)
                    throw new BadImageFormatException();
                byte[] data = new byte[codeSize];
                stream.Read(data, 0, data.Length);

                // method body data sections
                if (flags.HasFlag(MethodBodyFlags.HasFatHeader | MethodBodyFlags.MoreSections))
                {
                    long p = stream.Position;
                    // Data sections start on a 4-byte boundary. For example, a position of 0x1235
                    // is advanced by 3 to 0x1238.
                    if (p % 4 != 0)
                        stream.Position += (4 - p % 4);

                    uint sectionHeader = reader.ReadUInt32();
                    MethodDataSectionFlags sectionFlags = ((MethodDataSectionFlags)((int)sectionHeader & 0xFF));
                    bool dataSizeIs24 = sectionFlags.HasFlag(MethodDataSectionFlags.FatFormat);
                    // dataSize includes the 4-byte section header, which is why 4 is subtracted
                    // before dividing by the clause size.
                    int dataSize = (int)(sectionHeader >> 8);

                    if (sectionFlags.HasFlag(MethodDataSectionFlags.ExceptionHandlerTable))
                    {
                        // Rejects a section shorter than its own header or one extending past the
                        // end of the stream.
                        if (dataSize < 4 || dataSize - 4 > stream.Length - stream.Position)
                            throw new BadImageFormatException();

                        if (dataSizeIs24)
                        {
                            // Fat clauses are 24 bytes each; for example, a dataSize of 52 gives
                            // (52 - 4) / 24 = 2 clauses.
                            int ehCount = (dataSize - 4) / 0x18;
                            ehClauses = new ExceptionHandlingClause[ehCount];
                            for (int i = 0; i < ehCount; i++)
                            {
                                ExceptionHandlingClauseOptions kind = (ExceptionHandlingClauseOptions)reader.ReadInt32();
                                int offset = reader.ReadInt32();
                                int length = reader.ReadInt32();
                                int handlerOffset = reader.ReadInt32();
                                int handlerLength = reader.ReadInt32();
                                int classTok = 0;
                                int filterOffset = 0;
                                // A typed catch, whose kind is Clause, ends in a class token. For
                                // every other kind, the last dword is read as a filter offset.
                                if (kind == ExceptionHandlingClauseOptions.Clause)
                                    classTok = reader.ReadInt32();
                                else
                                    filterOffset = reader.ReadInt32();

                                ExceptionHandlingClause ehClause = new CliExceptionHandlingClause(this, kind, offset, length, filterOffset, classTok, handlerOffset, handlerLength);

                                ehClauses[i] = ehClause;
                            }
                        }
                        else
                        {
                            // small data region
                            int ehCount = (dataSize - 4) / 12;
                            ehClauses = new ExceptionHandlingClause[ehCount];
                            for (int i = 0; i < ehCount; i++)
                            {
                                // Small layout: a 2-byte kind, a 2-byte try offset, a 1-byte try
                                // length, a 2-byte handler offset, a 1-byte handler length, then
                                // the 4-byte token or filter offset.
                                ExceptionHandlingClauseOptions kind = (ExceptionHandlingClauseOptions)reader.ReadUInt16();
                                int offset = reader.ReadInt16();
                                int length = reader.ReadByte();
                                int handlerOffset = reader.ReadInt16();
                                int handlerLength = reader.ReadByte();
                                int classTok = 0;
                                int filterOffset = 0;
                                if (kind == ExceptionHandlingClauseOptions.Clause)
                                    classTok = reader.ReadInt32();
                                else
                                    filterOffset = reader.ReadInt32();

                                ExceptionHandlingClause ehClause = new CliExceptionHandlingClause(this, kind, offset, length, filterOffset, classTok, handlerOffset, handlerLength);

                                ehClauses[i] = ehClause;
                            }
                        }
                    }
                }

                // A body with no exception section gets an empty array, never null.
                if (ehClauses == null)
                    ehClauses = new ExceptionHandlingClause[0];


                // Only a fat header has an InitLocals flag; in a tiny header that bit is part of
                // the code size.
                CliMethodBody methodBody = new CliMethodBody(
                    maxStack,
                    flags.HasFlag(MethodBodyFlags.HasFatHeader) && flags.HasFlag(MethodBodyFlags.InitLocals),
                    data,
                    localVarSigTok,
                    localInfos,
                    ehClauses
                );
                return methodBody;
            }
        }

        /// <summary>
        /// Finds the EventMap row whose event range contains this row, and uses that row's parent
        /// type as both declaring and reflected type.
        /// </summary>
        private EventInfo LoadEvent(int eventRowNumber)
        {
            int ownerRowNumber = this.Metadata.EventMap_Event.FindOwnerRowNumber(eventRowNumber);

            EventMapRow eventMapRow = this.Metadata.EventMapTable[ownerRowNumber - 1];

            Type declaringType = this.ResolveType(eventMapRow.Parent.Token);

            return LoadEvent(eventRowNumber, declaringType, declaringType);
        }

        /// <summary>
        /// Both types must be non-null. Events are not cached, so each call returns a new
        /// CliEventInfo.
        /// </summary>
        internal EventInfo LoadEvent(int eventRowNumber, Type declaringType, Type reflectedType)
        {
            if (eventRowNumber < 1) throw new ArgumentNullException("eventRowNumber");
            if (eventRowNumber > this._metadata.EventTable.RowCount) throw new ArgumentOutOfRangeException("eventRowNumber", eventRowNumber, null);
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            EventRow eventRow = _metadata.EventTable[eventRowNumber - 1];

            int ownerRowNumber = this._metadata.EventMap_Event.FindOwnerRowNumber(eventRowNumber);

            CliMemberBasicInfo basicInfo = new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.Event, eventRowNumber))
            {
                declaringType = declaringType,
                reflectedType = reflectedType
            };

            CliEventInfo eventItem = new CliEventInfo(eventRow, basicInfo);
            return eventItem;
        }

        /// <summary>
        /// Finds the owning type through the PropertyMap ranges, in the same way as LoadEvent.
        /// </summary>
        private PropertyInfo LoadProperty(int propertyRowNumber)
        {
            int ownerRowNumber = Metadata.PropertyMap_Property.FindOwnerRowNumber(propertyRowNumber);

            PropertyMapRow propertyMapRow = this.Metadata.PropertyMapTable[ownerRowNumber - 1];

            Type declaringType = this.ResolveType(propertyMapRow.Parent.Token);

            return LoadProperty(propertyRowNumber, declaringType, declaringType);
        }

        /// <summary>
        /// Both types must be non-null. Properties are not cached, so each call returns a new
        /// CliPropertyInfo.
        /// </summary>
        internal PropertyInfo LoadProperty(int propertyRowNumber, Type declaringType, Type reflectedType)
        {
            if (propertyRowNumber < 1) throw new ArgumentNullException("propertyRowNumber");
            if (propertyRowNumber > this._metadata.PropertyTable.RowCount) throw new ArgumentOutOfRangeException("propertyRowNumber", propertyRowNumber, null);
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (reflectedType == null) throw new ArgumentNullException("reflectedType");

            PropertyRow propertyRow = _metadata.PropertyTable[propertyRowNumber - 1];

            int ownerRowNumber = this._metadata.PropertyMap_Property.FindOwnerRowNumber(propertyRowNumber);

            CliMemberBasicInfo basicInfo = new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.Property, propertyRowNumber))
            {
                declaringType = declaringType,
                reflectedType = reflectedType
            };

            CliPropertyInfo property = new CliPropertyInfo(propertyRow, basicInfo);
            return property;
        }

        /// <summary>
        /// Finds the TypeDef whose field range contains the row, or null when there is none, as for
        /// global fields.
        /// </summary>
        private CliImplementedType GetFieldOwner(int rowNumber)
        {
            int ownerRowNumber = _metadata.TypeDef_Field.FindOwnerRowNumber(rowNumber);
            CliImplementedType owner = ownerRowNumber > 0 ? this.LoadTypeDef(ownerRowNumber) : null;
            return owner;
        }

        private FieldInfo LoadField(int fieldRowNumber)
        {
            Type owner = this.GetFieldOwner(fieldRowNumber);
            return LoadField(fieldRowNumber, owner, owner);
        }

        /// <summary>
        /// Fields are not cached; a null declaring or reflected type is passed through unchecked.
        /// </summary>
        private FieldInfo LoadField(int fieldRowNumber, Type declaringType, Type reflectedType)
        {
            if (fieldRowNumber < 1) throw new ArgumentNullException("fieldRowNumber");
            if (fieldRowNumber > _metadata.FieldTable.RowCount) throw new ArgumentOutOfRangeException("fieldRowNumber", fieldRowNumber, null);

            FieldRow fieldRow = _metadata.FieldTable[fieldRowNumber - 1];

            CliMemberBasicInfo basicInfo = new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.Field, fieldRowNumber)) { declaringType = declaringType, reflectedType = reflectedType };
            CliFieldInfo field = new CliFieldInfo(fieldRow, basicInfo);
            return field;
        }

        /// <summary>
        /// MethodDef tokens ignore the generic context. MemberRef tokens resolve against it, and
        /// MethodSpec tokens build a constructed generic method.
        /// </summary>
        public override MethodBase ResolveMethod(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            CodedIndex codedIndex = CodedIndex.FromToken(metadataToken);

            MethodBase method = null;
            switch (codedIndex.TableNumber)
            {
                case MetadataTableNumber.MethodDef:
                    method = LoadMethodDef(codedIndex.RowNumber);
                    break;
                case MetadataTableNumber.MemberRef:
                    method = this.ResolveMethodRef(codedIndex.RowNumber, genericTypeArguments, genericMethodArguments);
                    break;
                case MetadataTableNumber.MethodSpec:
                    var methodSpecRow = _metadata.MethodSpecTable[codedIndex.RowNumber - 1];
                    MethodSpec methodSig = (MethodSpec)this.GetSignature(methodSpecRow.Instantiation);
                    // Each instantiation argument is resolved in the caller's context first. The
                    // generic method definition is then resolved recursively from the MethodSpec's
                    // Method column and constructed with those arguments.
                    Type[] ts = new Type[methodSig.GenericArguments.Length];
                    for (int i = 0; i < ts.Length; i++)
                    {
                        ts[i] = methodSig.GenericArguments[i].ResolveType(this, true, genericTypeArguments, genericMethodArguments);
                    }
                    var gm = (MethodInfo)ResolveMethod(methodSpecRow.Method.Token, genericTypeArguments, genericMethodArguments);
                    method = (gm.MakeGenericMethod(ts));
                    break;
                default: throw new ArgumentException();
            }
            return method;
        }

        /// <summary>
        /// Resolves the MemberRef's class, then searches that type's methods for one with the same
        /// name, generic parameter count and matching signature. When nothing matches, a
        /// CliUnresolvedMethodInfo carrying the MemberRef token is returned instead of null.
        /// Lookups made without generic type arguments use the cache.
        /// </summary>
        private MethodBase ResolveMethodRef(int methodRefRowNumber, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            MethodBase result = null;
            bool useCache = genericTypeArguments == null || genericTypeArguments.Length == 0;

            if (useCache)
            {
                ModuleMemberReference cached;
                lock (this._methodRefCache)
                    this._methodRefCache.TryGetValue(methodRefRowNumber, out cached);
                // A cache hit is turned back into a method from its stored module and token.
                if (cached != null)
                    return cached.LoadMethod();
            }

            MemberRefRow row = _metadata.MemberRefTable[methodRefRowNumber - 1];
            var type = ResolveType(row.Class.Token, genericTypeArguments, genericMethodArguments);

            MethodRefSignature methodSig = (MethodRefSignature)_metadata.GetSignature(row.Signature);

            if (type != null)
            {
                string name = _metadata.GetString(row.Name);

                bool isCtor = name == ".ctor";
                MethodBase[] methods;
                if (isCtor)
                {
                    // Only instance constructors are listed, since the name tested is ".ctor".
                    methods = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }
                else
                {
                    var sourceType = type as CliTypeBase;
                    if (sourceType != null)
                    {
                        methods = sourceType.GetDeclaredMethods();
                    }
                    else
                    {
                        // For types from other loaders, the signature's HasThis flag chooses
                        // between instance and static methods, and only methods declared on the
                        // type itself are listed.
                        BindingFlags flags = (methodSig.flags.HasFlag(SignatureFlags.HasThis) ? BindingFlags.Instance : BindingFlags.Static)
                            | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic;
                        methods = type.GetMethods(flags);
                    }

                }
                // Non-Cli candidates are matched with the type's own generic arguments followed by
                // any generic type arguments from the caller.
                var typeParameters = type.GetGenericArguments();
                if (genericTypeArguments != null && genericTypeArguments.Length > 0)
                    typeParameters = typeParameters.Concat(genericTypeArguments).ToArray();
                foreach (var m in methods)
                {
                    if (m.Name != name)
                        continue;
                    var genericParamCount = 0;
                    var methodInfo = m as MethodInfo;
                    // For example, a reference to M<T>(T) has a generic parameter count of 1, so a
                    // non-generic overload M(int) is skipped before any signature comparison.
                    if (methodInfo != null && methodInfo.IsGenericMethod)
                        genericParamCount = methodInfo.GetGenericArguments().Length;
                    if (genericParamCount != methodSig.genericParameterCount)
                        continue;

                    var cim = methodInfo as CliImplementedMethodInfo;
                    bool matched;
                    if (cim != null)
                    {
                        // Methods read from Cli metadata are compared signature to signature, each
                        // against its own module's tables.
                        matched = methodSig.Matches(this, cim.GetSignature(), cim.Module);
                    }
                    else
                    {
                        matched = methodSig.Matches(m, this, typeParameters, genericMethodArguments);
                    }

                    if (matched)
                    {
                        result = m;
                        break;
                    }
                }
            }

            if (result != null)
            {
                // A result with a null token cannot be reloaded from a token, so it is not cached.
                // Nor is a method of a generic instance (a TypeSpec parent, as List<int>.Add): its
                // token is the definition's, and reloading it would give the open method.
                if (useCache && !CodedIndex.IsNullToken(result.MetadataToken) && row.Class.TableNumber != MetadataTableNumber.TypeSpec)
                    lock (this._methodRefCache)
                        this._methodRefCache[methodRefRowNumber] = new ModuleMemberReference(result);
            }
            else
            {
                // The placeholder keeps the MemberRef name, signature and resolved class, so
                // callers still get a member even when the class or method could not be found.
                result = new CliUnresolvedMethodInfo(new CliMemberBasicInfo(this, CodedIndex.TokenFromTableRow(MetadataTableNumber.MemberRef, methodRefRowNumber)) { declaringType = type, reflectedType = type }, methodSig, this._metadata.GetString(row.Name));
            }

            return result;
        }

        /// <summary>
        /// A MemberRef field is found on its resolved class by name alone, across instance, static,
        /// public and non-public fields. It returns null when the class does not resolve.
        /// </summary>
        public override FieldInfo ResolveField(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            CodedIndex codedIndex = CodedIndex.FromToken(metadataToken);
            FieldInfo field;
            switch (codedIndex.TableNumber)
            {
                case MetadataTableNumber.Field:
                    field = LoadField(codedIndex.RowNumber);
                    break;
                case MetadataTableNumber.MemberRef:
                    var memberRefRow = _metadata.MemberRefTable[codedIndex.RowNumber - 1];
                    var t = ResolveType(memberRefRow.Class.Token, genericTypeArguments, genericMethodArguments);
                    if (t == null)
                        return null;
                    field = t.GetField(_metadata.GetString(memberRefRow.Name), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    break;
                default: throw new ArgumentException(null, "metadataToken");
            }
            return field;
        }

        private MemberInfo ResolveMemberRef(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            CodedIndex idx = CodedIndex.FromToken(metadataToken);
            MemberRefRow memberRow = this._metadata.MemberRefTable[idx.RowNumber - 1];
            byte[] sig = _metadata.GetBlob(memberRow.Signature);
            // In the metadata standard, a signature blob starting with 0x06 is a field signature.
            // Anything else, including an empty blob (where FirstOrDefault gives 0), is treated as
            // a method.
            if (sig.FirstOrDefault() == 0x06)
                return ResolveField(metadataToken, genericTypeArguments, genericMethodArguments);
            else
                return ResolveMethod(metadataToken, genericTypeArguments, genericMethodArguments);
        }

        /// <summary>
        /// Besides types, methods and fields, this also accepts Property and Event tokens, which
        /// are loaded with their owning type as both declaring and reflected type.
        /// </summary>
        public override MemberInfo ResolveMember(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            MemberInfo member;
            switch (CodedIndex.FromToken(metadataToken).TableNumber)
            {
                case MetadataTableNumber.MethodDef:
                case MetadataTableNumber.MethodSpec:
                    member = (MemberInfo)this.ResolveMethod(metadataToken, genericTypeArguments, genericMethodArguments);
                    break;
                case MetadataTableNumber.TypeRef:
                case MetadataTableNumber.TypeDef:
                case MetadataTableNumber.TypeSpec:
                    member = (MemberInfo)this.ResolveType(metadataToken, genericTypeArguments, genericMethodArguments);
                    break;
                case MetadataTableNumber.Field:
                    member = (MemberInfo)this.ResolveField(metadataToken, genericTypeArguments, genericMethodArguments);
                    break;
                case MetadataTableNumber.MemberRef:
                    member = this.ResolveMemberRef(metadataToken, genericTypeArguments, genericMethodArguments);
                    break;
                case MetadataTableNumber.Property:
                    member = (MemberInfo)this.LoadProperty(CodedIndex.RowNumberFromToken(metadataToken));
                    break;
                case MetadataTableNumber.Event:
                    member = (MemberInfo)this.LoadEvent(CodedIndex.RowNumberFromToken(metadataToken));
                    break;
                default: throw new ArgumentException(null, "metadataToken");
            }
            return member;
        }
        #endregion

        # region Signature reading

        /// <summary>
        /// Keyed by blob heap index alone. A hit needs both an entry and a live target; otherwise
        /// the blob is parsed again and the entry is replaced.
        /// </summary>
        internal Signature GetSignature(SignatureRef signatureRef)
        {
            Signature value;
            WeakReference wref;

            lock (this._signatureTable)
                this._signatureTable.TryGetValue(signatureRef.HeapIndex, out wref);
            if (wref != null && (value = (Signature)wref.Target) != null)
            {
            }
            else
            {
                value = SignatureReader.ReadSignature(signatureRef.SignatureKind, _metadata.GetBlob(signatureRef));

                lock (this._signatureTable)
                    this._signatureTable[signatureRef.HeapIndex] = new WeakReference(value);
            }
            return value;
        }

        /// <summary>
        /// Returns the raw blob bytes for a StandAloneSig token and null for a token from any other
        /// table.
        /// </summary>
        public override byte[] ResolveSignature(int metadataToken)
        {
            CodedIndex index = CodedIndex.FromToken(metadataToken);
            switch (index.TableNumber)
            {
                case MetadataTableNumber.StandAloneSig:
                    StandAloneSigRow standAloneSigRow = _metadata.StandAloneSigTable.Rows[index.RowNumber - 1];
                    return _metadata.GetBlob(standAloneSigRow.Signature);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// The top byte must equal the user-string token type. The low 24 bits are then the offset
        /// into the #US heap; for example, a token ending in 000001 reads the string at offset 1.
        /// The mask is a long so the token's top byte can be compared without a sign problem.
        /// </summary>
        public override string ResolveString(int metadataToken)
        {
            if ((metadataToken & 0xFF00_0000L) != (long)MetadataTokenType.String)
                throw new ArgumentException("Not a valid string token", "metadataToken");

            string s = this._metadata.GetUserString(metadataToken & 0x00FF_FFFF);
            return s;
        }
    }
}
