/*
 * Turns a XAML node stream into syntax-highlighted XML text written as colored tokens to an
 * ICodeWriter. Build creates a builder and wraps it in a XamlXmlWriter, then replays every reader
 * node into that writer. The XamlXmlWriter calls back into this class's XmlWriter overrides, which
 * emit prefixes, names, operators and values with their own colors, and link element and attribute
 * names to the types and properties they resolve to. Stream values are read as nested BAML through
 * reflected Baml2006Reader internals and fed back through the same loop. Types, nulls and resource
 * references become markup-extension objects. Namespace declarations are recorded along the way so
 * the builder can act as the type and namespace resolver for markup extensions.
 */
using Melravik.Mirror.CliMetadata;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Markup;
using System.Xaml;
using System.Xaml.Schema;
using System.Xml;
using XamlReader = System.Xaml.XamlReader;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Provides a builder class for producing a syntax highlighted source code representation of an XAML document.
    /// </summary>
    internal partial class XamlDocumentBuilder
        : XmlWriter, IXamlTypeResolver, IXamlNamespaceResolver, IXamlSchemaContextProvider, IAmbientProvider
    {
        #region Fields
        /// <summary>
        /// Build writes the key of each root object of nested BAML as a member with this name, and
        /// WriteStartAttribute recognises the name and prints it as x:Key, so both places depend on
        /// this one constant.
        /// </summary>
        private const string xKeySurrogate = "x_Key";
        /// <summary>
        /// Entities for text content: only '&amp;', '&lt;' and '&gt;' are escaped there, so for
        /// example '&lt;' becomes "&amp;lt;".
        /// </summary>
        private static readonly Dictionary<char, string> _contentCharEntityTable =
            new Dictionary<char, string>
            {
                {'&', "amp"},
                {'<', "lt"},
                {'>', "gt"},
            };
        /// <summary>
        /// Attribute values are also wrapped in double quotes, so both quote characters are escaped
        /// here as well as '&amp;', '&lt;' and '&gt;'.
        /// </summary>
        private static readonly Dictionary<char, string> _attributeCharEntityTable =
            new Dictionary<char, string>
            {
                {'&', "amp"},
                {'<', "lt"},
                {'>', "gt"},
                {'"', "quot"},
                {'\'', "apos"},
            };
        /// <summary>
        /// Maps a namespace URI to its prefix and is read only by LookupPrefix.
        /// </summary>
        private readonly Dictionary<string, string> _namespaceTable;
        /// <summary>
        /// Maps a prefix to its namespace URI. It is filled from namespace declaration nodes in
        /// Build and read by GetNamespace; a later declaration of the same prefix overwrites the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<string, string> _namespacePrefixTable;
        /// <summary>
        /// Every namespace declaration in the order it was read, duplicates included, as returned
        /// by GetNamespacePrefixes.
        /// </summary>
        private readonly List<NamespaceDeclaration> _namespaces;
        /// <summary>
        /// URI declared with an empty prefix. Element and attribute type names are resolved against
        /// it whenever the writer passes a null namespace.
        /// </summary>
        private string _defaultNamespace;
        /// <summary>
        /// Open elements, innermost on top. WriteEndElement pops an entry to get the closing tag's
        /// prefix and name. WriteStartAttribute reads the top entry to learn the element's type and
        /// whether it already has attributes.
        /// </summary>
        private readonly Stack<XmlWriterElementContext> _elementContextStack;
        /// <summary>
        /// Current XmlWriter state. ValidateState, the writing methods and the CodeTextType
        /// coloring all depend on it.
        /// </summary>
        private WriteState _writeState;
        #endregion
        #region Puplic Static Methods
        /// <summary>
        /// Builds a syntax highlighted source code representation of the specified XAML.
        /// </summary>
        /// <param name="xamlReader">The <see cref="XamlReader"/> representing the XAML document to be built.</param>
        /// <param name="writer">The <see cref="ICodeWriter"/> to which output results will be written.</param>
        /// <param name="primaryAssembly">The assembly used as the local assembly of nested BAML content.</param>
        /// <param name="loadContext">The assembly load context.</param>
        public static void Build(
            XamlReader xamlReader,
            ICodeWriter writer,
            Assembly primaryAssembly,
            IAssemblyLoadContext loadContext)
        {
            if (xamlReader == null) throw new ArgumentNullException("xamlReader");
            if (writer == null) throw new ArgumentNullException("writer");
            // The builder is both the text sink of the XamlXmlWriter and the holder of namespace
            // state, and it shares its own plain XamlSchemaContext with that writer.
            var xamlWriter = new XamlDocumentBuilder(writer, loadContext, primaryAssembly);
            /* using */
            using (var result = new XamlXmlWriter(xamlWriter, xamlWriter.SchemaContext))
            {
                xamlWriter.Build(xamlReader, result);
                // Forces any pending output of the XamlXmlWriter into the builder before it is
                // disposed.
                result.Flush();
            }
        }
        #endregion
        #region Private Operations
        /// <summary>
        /// Replays reader nodes into the XAML writer. level counts object depth: StartObject and
        /// GetObject raise it and EndObject lowers it, so level 0 at a StartObject marks a root
        /// object. When keys is given (nested BAML), the i-th root object gets the KeyString of
        /// keys[i] as an x_Key member before its other members. For example, a dictionary stream
        /// with two roots gets keys[0] and then keys[1]. Without keys, keyIndex still advances but
        /// nothing is written.
        /// </summary>
        private void Build(XamlReader xamlReader, XamlXmlWriter xamlWriter, IList keys = null)
        {
            // Makes the XamlXmlWriter skip its checks on node input, so node sequences from the
            // reflected BAML reader are passed through as they come.
            xamlWriter.Settings.AssumeValidInput = true;
            int level = 0;
            int keyIndex = 0;

            while (xamlReader.Read())
            {
                switch (xamlReader.NodeType)
                {
                    case XamlNodeType.EndMember:
                        // If the XamlXmlWriter rejects ending the member, a null value is written
                        // into it and the end is tried again. A second failure propagates.
                        try
                        {
                            xamlWriter.WriteEndMember();
                        }
                        catch
                        {
                            xamlWriter.WriteValue(null);
                            xamlWriter.WriteEndMember();
                        }
                        break;
                    case XamlNodeType.EndObject:
                        xamlWriter.WriteEndObject();
                        --level;
                        break;
                    case XamlNodeType.GetObject:
                        xamlWriter.WriteGetObject();
                        ++level;
                        break;
                    case XamlNodeType.NamespaceDeclaration:
                        // An empty prefix sets the default namespace used for name resolution. Any
                        // other prefix goes into the prefix table. Either way, the declaration is
                        // appended to the list.
                        var ns = xamlReader.Namespace;
                        if (string.IsNullOrEmpty(ns.Prefix))
                            _defaultNamespace = ns.Namespace;
                        else
                            _namespacePrefixTable[ns.Prefix] = ns.Namespace;
                        _namespaces.Add(ns);

                        /* try */
                        try
                        {
                            xamlWriter.WriteNamespace(ns);
                        }
                        /* catch */
                        catch
                        {
                        }
                        break;
                    case XamlNodeType.None:
                        break;
                    case XamlNodeType.StartMember:
                        xamlWriter.WriteStartMember(xamlReader.Member);
                        break;
                    case XamlNodeType.StartObject:
                        xamlWriter.WriteStartObject(xamlReader.Type);
                        // The key is written directly after the root object starts, so it comes
                        // before any member the reader supplies for that object.
                        if (level == 0)
                        {
                            if (keys != null)
                            {
                                var kvp = keys[keyIndex];
                                // A plain member with the surrogate name, not a real directive.
                                // XamlXmlWriter emits it as an ordinary attribute, which
                                // WriteStartAttribute then renames to x:Key.
                                var keyMember = new XamlMember(xKeySurrogate, xamlReader.Type, false);
                                xamlWriter.WriteStartMember(keyMember);
                                // Key entries are read by reflection through their KeyString
                                // property, and the key string goes through WriteValue like any
                                // other value.
                                var keyString = (string)kvp.GetType().GetProperty("KeyString").GetValue(kvp, null);
                                WriteValue(keyString, xamlReader.SchemaContext, xamlWriter);
                                xamlWriter.WriteEndMember();
                            }
                            ++keyIndex;
                        }
                        ++level;
                        break;
                    case XamlNodeType.Value:
                        // Value nodes may expand into nested objects (types, nulls, resource
                        // references, nested BAML), so they go through WriteValue rather than
                        // straight to the writer.
                        WriteValue(xamlReader.Value, xamlReader.SchemaContext, xamlWriter);
                        break;
                }
            }
        } // End Build
        /// <summary>
        /// Chooses how a value is rendered by testing, in order: string, Stream, Type, null,
        /// XamlNodeList, DependencyProperty, StaticResourceExtension, DynamicResourceExtension, two
        /// internal BAML extension types matched by full name, and finally ToString. Branches that
        /// write nested objects themselves leave s null, so nothing more is written. Branches that
        /// produce text set s, and the final step writes it as a plain value.
        /// </summary>
        private void WriteValue(object value, XamlSchemaContext schemaContext, XamlXmlWriter xamlWriter)
        {
            /* String */
            var s = value as string;
            if (s == null)
            {
                /* Stream */
                var stream = value as Stream;
                if (stream != null)
                {
                    // A stream value is taken to be a BAML fragment and expands into nested
                    // objects in place of a text value.
                    WriteStream(stream, schemaContext, xamlWriter);
                }
                else
                {
                    /* Type */
                    var type = value as Type;
                    if (type != null)
                    {
                        WriteType(type, xamlWriter);
                    }
                    else
                    {
                        if (value == null)
                        {
                            WriteNull(xamlWriter);
                        }
                        else
                        {
                            /* XamlNodeList */
                            var nodeList = value as XamlNodeList;
                            if (nodeList != null)
                            {
                                WriteNodeList(nodeList, xamlWriter);
                            }
                            else
                            {
                                /* DependencyProperty */
                                var dependencyProperty = value as DependencyProperty;
                                if (dependencyProperty != null)
                                {
                                    // Only the property's Name is written, for example "Width",
                                    // without its owner type.
                                    s = dependencyProperty.Name;
                                }
                                else
                                {
                                    /* StaticResourceExtension */
                                    var staticResourceExtension = value as StaticResourceExtension;
                                    if (staticResourceExtension != null)
                                    {
                                        WriteStaticResourceExtension(staticResourceExtension, xamlWriter);
                                    }
                                    else
                                    {
                                        /* DynamicResourceExtension */
                                        var dynamicResourceExtension = value as DynamicResourceExtension;
                                        if (dynamicResourceExtension != null)
                                        {
                                            WriteDynamicResourceExtension(dynamicResourceExtension, xamlWriter);
                                        }
                                        else
                                        {
                                            var type2 = value.GetType();
                                            // This type is internal to the WPF assembly, so it is
                                            // matched by name and its text is read from the
                                            // private _value field by reflection.
                                            if (type2.FullName == "System.Windows.Baml2006.TypeConverterMarkupExtension")
                                            {
                                                s = (string)type2.GetField("_value",
                                                    BindingFlags.Instance | BindingFlags.NonPublic).GetValue(value);
                                            }
                                            else if (type2.FullName == "System.Windows.Baml2006.DeferredBinaryDeserializerExtension")
                                            {
                                                var me = value as MarkupExtension;
                                                var val = me.ProvideValue(ServiceProvider);
                                                if (val != null)
                                                {
                                                    var convert = TypeDescriptor.GetConverter(val);
                                                    if (convert != null && convert.CanConvertTo(SystemTypes.String))
                                                    {
                                                        try
                                                        {
                                                            s = convert.ConvertTo(val, SystemTypes.String) as string;
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                s = value.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (s != null)
            {
                xamlWriter.WriteValue(s);
            }
            else
            {
                if (value is Type) return;
                if (value is XamlNodeList) return;
            }
        } // End WriteValue
        /// <summary>
        /// Writes the reference as a StaticResourceExtension object with a ResourceKey member. The
        /// key goes back through WriteValue, so a key that is a Type becomes a nested TypeExtension
        /// rather than text.
        /// </summary>
        private void WriteStaticResourceExtension(StaticResourceExtension staticResourceExtension, XamlXmlWriter xamlWriter)
        {
            xamlWriter.WriteStartObject(new XamlType(typeof(StaticResourceExtension), SchemaContext));
            xamlWriter.WriteStartMember(new XamlMember(typeof(StaticResourceExtension).GetProperty("ResourceKey"), SchemaContext));
            // Through the XAML writer that has the member open, not the inherited XmlWriter.WriteValue.
            WriteValue(staticResourceExtension.ResourceKey, SchemaContext, xamlWriter);
            xamlWriter.WriteEndMember();
            xamlWriter.WriteEndObject();
        } // End WriteStaticResourceExtension
        /// <summary>
        /// Same shape as the static case, using DynamicResourceExtension and its ResourceKey
        /// member, with the key also rendered recursively.
        /// </summary>
        private void WriteDynamicResourceExtension(DynamicResourceExtension dynamicResourceExtension, XamlXmlWriter xamlWriter)
        {
            xamlWriter.WriteStartObject(new XamlType(typeof(DynamicResourceExtension), SchemaContext));
            xamlWriter.WriteStartMember(new XamlMember(typeof(DynamicResourceExtension).GetProperty("ResourceKey"), SchemaContext));
            // Through the XAML writer that has the member open, not the inherited XmlWriter.WriteValue.
            WriteValue(dynamicResourceExtension.ResourceKey, SchemaContext, xamlWriter);
            xamlWriter.WriteEndMember();
            xamlWriter.WriteEndObject();
        } // End WriteDynamicResourceExtension
        private void WriteNodeList(XamlNodeList nodeList, XamlXmlWriter xamlWriter)
        {
            // The node list is replayed without keys, so its root objects receive no x:Key member.
            Build(nodeList.GetReader(), xamlWriter);
        } // End WriteNodeList
        /// <summary>
        /// A null value becomes an empty NullExtension object with no members.
        /// </summary>
        private void WriteNull(XamlXmlWriter xamlWriter)
        {
            xamlWriter.WriteStartObject(new XamlType(typeof(NullExtension), SchemaContext));
            xamlWriter.WriteEndObject();
        } // End WriteNull
        /// <summary>
        /// Writes the type as a TypeExtension object whose TypeName member holds the type's
        /// namespace-qualified CLR name, for example "System.String".
        /// </summary>
        private void WriteType(Type type, XamlXmlWriter xamlWriter)
        {
            xamlWriter.WriteStartObject(new XamlType(typeof(TypeExtension), SchemaContext));
            xamlWriter.WriteStartMember(new XamlMember(typeof(TypeExtension).GetProperty("TypeName"), SchemaContext));
            var xamlType = new XamlType(type, SchemaContext);
            var prefix = LookupPrefix(xamlType.PreferredXamlNamespace);
            xamlWriter.WriteValue(type.FullName);
            xamlWriter.WriteEndMember();
            xamlWriter.WriteEndObject();
        } // End WriteType
        /// <summary>
        /// Keys are read from the BAML before any node is replayed and are passed to Build, which
        /// pairs them with the fragment's root objects in order.
        /// </summary>
        private void WriteStream(Stream stream, XamlSchemaContext schemaContext, XamlXmlWriter xamlWriter)
        {
            /* BAML */
            IList keys;
            var reader = CreateNestedBamlReader(stream, schemaContext, out keys);
            Build(reader, xamlWriter, keys);
        } // End WriteStream
        #endregion
    }
    partial class XamlDocumentBuilder
    {
        #region Baml Reflection
        /// <summary>
        /// Baml2006SchemaContext is internal, so it is looked up by name in the assembly that
        /// defines Window. GetType is called with throwOnError false, so a missing type gives null
        /// rather than an exception.
        /// </summary>
        private static Type Baml2006SchemaContextType
        {
            get
            {
                return typeof(Window).Assembly.GetType(
                    "System.Windows.Baml2006.Baml2006SchemaContext", false, false);
            }
        }
        /// <summary>
        /// Same lookup by name for the internal Baml2006ReaderSettings type, also returning null if
        /// it is missing.
        /// </summary>
        private static Type Baml2006ReaderSettingsType
        {
            get
            {
                return typeof(Window).Assembly.GetType(
                    "System.Windows.Baml2006.Baml2006ReaderSettings", false, false);
            }
        }
        /// <summary>
        /// Invokes the public constructor that takes an Assembly. The given assembly serves as the
        /// local assembly of the new schema context.
        /// </summary>
        private static XamlSchemaContext CreateBamlSchemaContext(Assembly assembly)
        {
            var ctor = Baml2006SchemaContextType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(Assembly) }, null);
            var schemaContext = (XamlSchemaContext)ctor.Invoke(new object[] { assembly });
            return schemaContext;
        }
        /// <summary>
        /// Builds default BAML reader settings through the parameterless public constructor.
        /// </summary>
        private static XamlReaderSettings CreateBamlSettings()
        {
            var ctor = Baml2006ReaderSettingsType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            var settings = (XamlReaderSettings)ctor.Invoke(new object[] { });
            return settings;
        }
        /// <summary>
        /// Invokes the constructor that takes an instance of the same settings type, giving a copy.
        /// Nested readers can then change their settings without touching the parent context's
        /// settings.
        /// </summary>
        private static XamlReaderSettings CreateBamlSettings(XamlReaderSettings settings)
        {
            var ctor = Baml2006ReaderSettingsType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public, null, new Type[] { settings.GetType() }, null);
            var clonedSettings = (XamlReaderSettings)ctor.Invoke(new object[] { settings });
            return clonedSettings;
        }
        /// <summary>
        /// Baml2006Reader is created through a non-public constructor whose parameter types are the
        /// internal schema-context and settings types. Callers must pass instances of exactly those
        /// types, otherwise no matching constructor is found.
        /// </summary>
        private static Baml2006Reader CreateBamlReader(Stream stream, XamlSchemaContext schemaContext, XamlReaderSettings settings)
        {
            var ctor = typeof(Baml2006Reader).GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new Type[] { typeof(Stream), Baml2006SchemaContextType, Baml2006ReaderSettingsType },
                null);
            var reader = (Baml2006Reader)ctor.Invoke(new object[] { stream, schemaContext, settings });
            return reader;
        }
        /// <summary>
        /// Creates a reader for a whole BAML stream. LocalAssembly is set to localAssembly and
        /// OwnsStream to true, and a BAML schema context is built for the same assembly.
        /// </summary>
        public static Baml2006Reader CreateThemeBamlReader(Stream stream, Assembly localAssembly)
        {
            var settings = CreateBamlSettings();
            settings.GetType().GetProperty("LocalAssembly",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(
                settings, localAssembly, null);
            settings.GetType().GetProperty("OwnsStream",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(
                settings, true, null);
            var schemaContext = CreateBamlSchemaContext(localAssembly);
            var reader = CreateBamlReader(stream, schemaContext, settings);
            return reader;
        }
        /// <summary>
        /// Creates a reader for a BAML fragment found as a value inside another BAML document.
        /// schemaContext must be the parent reader's BAML schema context, because its Settings are
        /// copied. The copy is marked IsBamlFragment and OwnsStream, and PrimaryAssembly becomes
        /// its local assembly. The non-public ReadKeys method is then called once on the new
        /// reader, and its result is returned through keys for Build to use.
        /// </summary>
        private XamlReader CreateNestedBamlReader(Stream stream, XamlSchemaContext schemaContext, out IList keys)
        {
            var thisSchemaType = Baml2006SchemaContextType;
            var thisSchemaContext = schemaContext;
            var settingsType = Baml2006ReaderSettingsType;
            var settingsBasis = (XamlReaderSettings)thisSchemaContext.GetType().GetProperty("Settings",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(thisSchemaContext, null);
            var settings = CreateBamlSettings(settingsBasis);
            settingsType.GetProperty("IsBamlFragment",
                BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, true, null);
            settingsType.GetProperty("OwnsStream",
                BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, true, null);
            settingsType.GetProperty("LocalAssembly",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(settings, PrimaryAssembly, null);
            var reader = CreateBamlReader(stream, thisSchemaContext, settings);
            keys = (IList)reader.GetType().GetMethod("ReadKeys",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(
                reader, new object[] { });
            return reader;
        }
        #endregion
    }
    partial class XamlDocumentBuilder
    {
        #region Public Constructors
        /// <summary>
        /// Starts in the Start state with empty tables and a plain XamlSchemaContext. That context
        /// is used to resolve element and attribute names and to build the markup-extension types
        /// this class writes. The service container registers this instance for the four resolver
        /// and provider interfaces. It is then passed to ProvideValue in WriteValue, so extensions
        /// resolve types and namespaces through the tables filled by Build.
        /// </summary>
        public XamlDocumentBuilder(ICodeWriter writer, IAssemblyLoadContext loadContext, Assembly primaryAssembly)
        {
            Writer = writer;
            _writeState = WriteState.Start;
            _namespaceTable = new Dictionary<string, string>();
            _namespacePrefixTable = new Dictionary<string, string>();
            _namespaces = new List<NamespaceDeclaration>();
            _elementContextStack = new Stack<XmlWriterElementContext>();
            // Used as LocalAssembly for every nested BAML reader.
            PrimaryAssembly = primaryAssembly;
            LoadContext = loadContext;
            SchemaContext = new XamlSchemaContext();
            var sp = new System.ComponentModel.Design.ServiceContainer();
            ServiceProvider = sp;
            sp.AddService(typeof(IXamlTypeResolver), this);
            sp.AddService(typeof(IXamlNamespaceResolver), this);
            sp.AddService(typeof(IXamlSchemaContextProvider), this);
            sp.AddService(typeof(IAmbientProvider), this);
        }
        #endregion
        #region Public Properties
        public ICodeWriter Writer { get; private set; }
        public IAssemblyLoadContext LoadContext { get; private set; }
        public Assembly PrimaryAssembly { get; private set; }
        public XamlSchemaContext SchemaContext { get; private set; }
        public IServiceProvider ServiceProvider { get; private set; }
        #endregion
        #region Private Properties
        /// <summary>
        /// Null when no element is open. WriteStartAttribute reads it directly, so attributes can
        /// only be written while an element is open.
        /// </summary>
        private XmlWriterElementContext CurrentElementContext
        {
            get
            {
                var top = _elementContextStack.Count > 0 ? this._elementContextStack.Peek() : null;
                return top;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Closes all still-open elements through WriteEndDocument, then marks the writer Closed.
        /// </summary>
        public override void Close()
        {
            WriteEndDocument();
            _writeState = WriteState.Closed;
        }
        /// <summary>
        /// Output goes straight to Writer as it is produced, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }
        /// <summary>
        /// Allows only two transitions: Element to Content, which first writes the '&gt;' that
        /// completes a pending start tag, and Start to Content. Asking for the current state
        /// returns at once. Any other request sets Error and throws. Since nothing leaves Error,
        /// every later validating call throws too. For example, after "&lt;Grid" the state is
        /// Element, and a following WriteString validates to Content, producing "&lt;Grid&gt;"
        /// before the text.
        /// </summary>
        protected void ValidateState(WriteState validState)
        {
            var writeState = WriteState;
            if (writeState == validState) return;
            var valid = false;
            switch (writeState)
            {
                case WriteState.Attribute:
                    break;
                case WriteState.Closed:
                    break;
                case WriteState.Content:
                    break;
                case WriteState.Element:
                    switch (validState)
                    {
                        case WriteState.Content:
                            /* xml(dirty) */
                            Writer.WriteText(">", CodeTextType.Operator);
                            valid = true;
                            break;
                    }
                    break;
                case WriteState.Error:
                    break;
                case WriteState.Prolog:
                    break;
                case WriteState.Start:
                    switch (validState)
                    {
                        case WriteState.Content:
                            valid = true;
                            break;
                    }
                    break;
            }
            if (valid)
            {
                _writeState = validState;
            }
            else
            {
                _writeState = WriteState.Error;
                throw new InvalidOperationException("Invalid writer state");
            }
        }
        public override string LookupPrefix(string ns)
        {
            // Throws on a null or empty URI and returns null when the URI has no recorded prefix.
            if (string.IsNullOrEmpty(ns)) throw new ArgumentNullException("ns");
            string result;
            _namespaceTable.TryGetValue(ns, out result);
            return result;
        }
        #endregion
        #region Buffer Methods
        /// <summary>
        /// Encodes the whole range as one unbroken Base64 string without validating state. It is
        /// colored as an attribute value while inside an attribute.
        /// </summary>
        public override void WriteBase64(byte[] buffer, int index, int count)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            /* ToBase64String */
            var data = Convert.ToBase64String(buffer, index, count, Base64FormattingOptions.None);
            Writer.WriteText(data, CodeTextType);
        }
        #endregion
        #region Text Methods
        /// <summary>
        /// Closes any pending start tag, then writes the text between the CDATA markers unescaped.
        /// Null or empty text leaves only the markers.
        /// </summary>
        public override void WriteCData(string text)
        {
            /* ValidateState */
            ValidateState(WriteState.Content);
            Writer.WriteText("<![CDATA[", CodeTextType.Operator);
            if (!string.IsNullOrEmpty(text))
            {
                Writer.WriteText(text, CodeTextType.Normal);
            }
            Writer.WriteText("]]>", CodeTextType.Operator);
        }
        /// <summary>
        /// Formats the code point as uppercase hexadecimal after '#' and writes it as an entity
        /// reference, so 0x1B yields the name "#1B".
        /// </summary>
        public override void WriteCharEntity(char ch) { WriteEntityRef("#" + ((int)ch).ToString("X")); }
        /// <summary>
        /// Copies count characters starting at index and writes them unescaped, colored by the
        /// current state. index must be below the array length even when count is zero, and index
        /// plus count must not exceed the length.
        /// </summary>
        public override void WriteChars(char[] buffer, int index, int count)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (index >= buffer.Length) throw new ArgumentOutOfRangeException("index");
            if (index + count > buffer.Length) throw new ArgumentOutOfRangeException("count");
            var result = new StringBuilder(count);
            for (int i = 0; i < count; ++i)
            {
                var ch = buffer[i + index];
                result.Append(ch);
            }
            var data = result.ToString();
            Writer.WriteText(data, CodeTextType);
        }
        /// <summary>
        /// The comment text is written unescaped, with comment coloring, after any pending start
        /// tag is closed.
        /// </summary>
        public override void WriteComment(string text)
        {
            /* ValidateState */
            ValidateState(WriteState.Content);
            Writer.WriteText("<!--", CodeTextType.Operator);
            Writer.WriteText(text, CodeTextType.Comment);
            Writer.WriteText("-->", CodeTextType.Operator);
        }
        /// <summary>
        /// Accepted only in the Start state, because ValidateState(Start) from any other state
        /// throws. Writes "&lt;!DOCTYPE name", then PUBLIC and SYSTEM quoted identifiers and a
        /// bracketed subset when each is non-empty, then '&gt;', and moves to Prolog.
        /// </summary>
        public override void WriteDocType(string name, string pubid, string sysid, string subset)
        {
            if (name == null) throw new ArgumentNullException("name");
            /* ValidateState */
            ValidateState(WriteState.Start);
            Writer.WriteText("<!DOCTYPE ", CodeTextType.Operator);
            Writer.WriteText(name, CodeTextType.Normal);
            if (!string.IsNullOrEmpty(pubid))
            {
                Writer.WriteText(" PUBLIC ", CodeTextType.XmlAttributeName);
                Writer.WriteText("\"", CodeTextType.Operator);
                Writer.WriteText(pubid, CodeTextType.XmlAttributeValue);
                Writer.WriteText("\"", CodeTextType.Operator);
            }
            if (!string.IsNullOrEmpty(sysid))
            {
                Writer.WriteText(" SYSTEM ", CodeTextType.XmlAttributeName);
                Writer.WriteText("\"", CodeTextType.Operator);
                Writer.WriteText(sysid, CodeTextType.XmlAttributeValue);
                Writer.WriteText("\"", CodeTextType.Operator);
            }
            if (!string.IsNullOrEmpty(subset))
            {
                Writer.WriteText("[", CodeTextType.Operator);
                Writer.WriteText(subset, CodeTextType.Normal);
                Writer.WriteText("]", CodeTextType.Operator);
            }
            Writer.WriteText(">", CodeTextType.Operator);
            _writeState = WriteState.Prolog;
        }
        /// <summary>
        /// Closes the value's quote and returns to Element, so further attributes or content can
        /// follow.
        /// </summary>
        public override void WriteEndAttribute()
        {
            /* ValidateState */
            ValidateState(WriteState.Attribute);
            Writer.WriteText("\"", CodeTextType.Operator);
            _writeState = WriteState.Element;
        }
        /// <summary>
        /// Closes open elements innermost first until the stack is empty.
        /// </summary>
        public override void WriteEndDocument()
        {
            /* ValidateState */
            ValidateState(WriteState.Content);
            while (_elementContextStack.Count > 0)
            {
                WriteEndElement();
            }
        }
        /// <summary>
        /// If nothing was written since the start tag (state still Element), the tag is self-closed
        /// with "/&gt;". Otherwise a full closing tag is written with the stored prefix and name.
        /// Outdent comes first, so the closing tag lines up with its start tag. Either way the
        /// state becomes Content, and a line break follows.
        /// </summary>
        public override void WriteEndElement()
        {
            if (_elementContextStack.Count == 0) throw new InvalidOperationException("Invalid writer state");
            Writer.Outdent();
            var elementContext = _elementContextStack.Pop();
            if (WriteState == WriteState.Element)
            {
                Writer.WriteText("/>", CodeTextType.Operator);
                Writer.WriteLineBreak();
            }
            else
            {
                /* ValidateState */
                ValidateState(WriteState.Content);
                Writer.WriteText("</", CodeTextType.Operator);
                if (!string.IsNullOrEmpty(elementContext.Prefix))
                {
                    Writer.WriteText(elementContext.Prefix, CodeTextType.XmlElementName);
                    Writer.WriteText(":", CodeTextType.Operator);
                }
                Writer.WriteText(elementContext.ElementName, CodeTextType.XmlElementName);
                Writer.WriteText(">", CodeTextType.Operator);
                Writer.WriteLineBreak();
            }
            _writeState = WriteState.Content;
        }
        /// <summary>
        /// Writes "&amp;name;" without validating state, with only the name in entity color.
        /// </summary>
        public override void WriteEntityRef(string name)
        {
            Writer.WriteText("&", CodeTextType.Operator);
            Writer.WriteText(name, CodeTextType.XmlEntityName);
            Writer.WriteText(";", CodeTextType.Operator);
        }
        /// <summary>
        /// Validating to Content first closes a pending start tag with '&gt;'. WriteEndElement then
        /// sees Content and writes a full end tag, giving "&lt;Grid&gt;&lt;/Grid&gt;" instead of
        /// "&lt;Grid/&gt;".
        /// </summary>
        public override void WriteFullEndElement()
        {
            /* ValidateState */
            ValidateState(WriteState.Content);
            WriteEndElement();
        }
        /// <summary>
        /// Only validates state, which can close a pending start tag. No instruction text is
        /// written.
        /// </summary>
        public override void WriteProcessingInstruction(string name, string text)
        {
            /* ValidateState */
            ValidateState(WriteState.Content);
        }
        /// <summary>
        /// Raw text is written unescaped, colored by the current state.
        /// </summary>
        public override void WriteRaw(string data) { Writer.WriteText(data, CodeTextType); }
        public override void WriteRaw(char[] buffer, int index, int count) { WriteChars(buffer, index, count); }
        /// <summary>
        /// Requires an open start tag (Element state). The first attribute of an element is
        /// preceded by a space, and each later one by a line break, so later attributes each start
        /// on a new line at the element's indent. A dotted name like "Grid.Row" is handled as an
        /// attached member: Grid is resolved in ns or the default namespace, then Row is looked up
        /// on it. A plain name like "Width" is looked up on the element's resolved type. Names that
        /// resolve become member references, and the rest become plain text.
        /// </summary>
        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            ValidateState(WriteState.Element);
            if (localName == xKeySurrogate)
            {
                localName = "Key";
                prefix = "x";
            }
            var elementContext = CurrentElementContext;
            if (elementContext.HasAttributes)
            {
                Writer.WriteLineBreak();
            }
            else
            {
                Writer.WriteText(" ", CodeTextType.Normal);
                elementContext.HasAttributes = true;
            }
            /* prefix */
            if (!string.IsNullOrEmpty(prefix))
            {
                Writer.WriteText(prefix, CodeTextType.XmlAttributeName);
                if (!string.IsNullOrEmpty(localName))
                {
                    Writer.WriteText(":", CodeTextType.Operator);
                }
            }
            var names = localName.Split('.');
            if (names.Length >= 1)
            {
                /* Property */
                Type type = null;
                string memberName;
                if (names.Length == 2)
                {
                    var typeName = names[0]; memberName = names[1];
                    var xamlType = SchemaContext.GetXamlType(
                        new XamlTypeName(ns ?? _defaultNamespace, typeName));
                    type = xamlType == null ? null : xamlType.UnderlyingType;
                    if (type != null)
                        Writer.WriteMemberReference(type, typeName, CodeTextType.XmlAttributeName);
                    else
                        Writer.WriteText(typeName, CodeTextType.XmlAttributeName);
                    Writer.WriteText(".", CodeTextType.XmlAttributeName);
                }
                else
                {
                    type = elementContext.Type;
                    memberName = names[0];
                }
                if (type != null)
                {
                    var member = ResolveMember(memberName, type);
                    if (member != null)
                        Writer.WriteMemberReference(member, memberName, CodeTextType.XmlAttributeName);
                    else
                        Writer.WriteText(memberName, CodeTextType.XmlAttributeName);
                }
                else
                {
                    Writer.WriteText(memberName, CodeTextType.XmlAttributeName);
                }
            }
            else
            {
                Writer.WriteText(localName, CodeTextType.XmlAttributeName);
            }
            // Opens the quoted value and enters Attribute state, so WriteString escapes with the
            // attribute table and CodeTextType colors the value as an attribute value.
            Writer.WriteText("=\"", CodeTextType.Operator);
            _writeState = WriteState.Attribute;
        }
        /// <summary>
        /// Allowed only from Start. Writes an XML declaration with version 1.0 and standalone yes
        /// or no, then moves to Prolog.
        /// </summary>
        public override void WriteStartDocument(bool standalone)
        {

            if (WriteState != WriteState.Start)
                throw new InvalidOperationException();

            Writer.WriteText("<?", CodeTextType.Operator);
            Writer.WriteText("xml", CodeTextType.XmlElementName);
            Writer.WriteText(" version", CodeTextType.XmlAttributeName);
            Writer.WriteText("=\"", CodeTextType.Operator);
            Writer.WriteText("1.0", CodeTextType.XmlAttributeValue);
            Writer.WriteText("\"", CodeTextType.Operator);
            Writer.WriteText(" standalone", CodeTextType.XmlAttributeName);
            Writer.WriteText("=\"", CodeTextType.Operator);
            Writer.WriteText(standalone ? "yes" : "no", CodeTextType.XmlAttributeValue);
            Writer.WriteText("\"?>", CodeTextType.Operator);
            Writer.WriteLineBreak();
            _writeState = WriteState.Prolog;
        }
        /// <summary>
        /// Defaults standalone to true.
        /// </summary>
        public override void WriteStartDocument()
        {
            WriteStartDocument(true);
        }
        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            // Remembers whether the writer was already in Content before validation. Only then is
            // the line break skipped, because WriteEndElement has already ended its line. From
            // Start or Element (where validation writes the parent's '>'), a line break is written
            // first.
            var dirty = WriteState == WriteState.Content;
            /* ValidateState */
            ValidateState(WriteState.Content);
            if (!dirty)
            {
                Writer.WriteLineBreak();
            }
            var elementContext = new XmlWriterElementContext(localName, ns, prefix);
            Writer.WriteText("<", CodeTextType.Operator);
            /* prefix */
            if (!string.IsNullOrEmpty(prefix))
            {
                Writer.WriteText(prefix, CodeTextType.XmlElementName);
                Writer.WriteText(":", CodeTextType.Operator);
            }
            // A dotted name like "Grid.Children" is a property element. The type part becomes a
            // type reference, followed by '.' and the property, if found. If the type does not
            // resolve, the whole name is written as text and the context keeps a null Type, so
            // this element's attributes are written as plain names.
            var names = localName.Split('.');
            if (names.Length >= 1)
            {
                /* Property */
                var typeName = names[0];
                var xamlType = SchemaContext.GetXamlType(
                    new XamlTypeName(ns ?? _defaultNamespace, typeName));
                var type = xamlType == null ? null : xamlType.UnderlyingType;
                if (type != null)
                {
                    elementContext.Type = type;
                    Writer.WriteMemberReference(type, typeName, CodeTextType.XmlElementName);
                    if (names.Length >= 2)
                    {
                        Writer.WriteText(".", CodeTextType.XmlElementName);
                        var memberName = names[1];
                        var member = ResolveMember(memberName, type);
                        if (member != null)
                            Writer.WriteMemberReference(member, memberName, CodeTextType.XmlElementName);
                        else
                            Writer.WriteText(memberName, CodeTextType.XmlElementName);
                    }
                }
                else
                {
                    Writer.WriteText(localName, CodeTextType.XmlElementName);
                }
            }
            else
            {
                Writer.WriteText(localName, CodeTextType.XmlElementName);
            }
            // The pushed context and the indent are undone together by WriteEndElement.
            _writeState = WriteState.Element;
            _elementContextStack.Push(elementContext);
            Writer.Indent();
        }
        #endregion
        #region Private Operations
        /// <summary>
        /// Looks up a public property by name only. Members that are not CLR properties, such as
        /// attached properties defined only by static methods, return null and are written as plain
        /// text.
        /// </summary>
        private MemberInfo ResolveMember(string memberName, Type type)
        {
            var property = type.GetProperty(memberName);
            return property;
        }
        #endregion
        public override WriteState WriteState
        {
            get { return this._writeState; }
        }
        /// <summary>
        /// Text written while inside an attribute gets attribute-value coloring; everything else is
        /// colored as normal text.
        /// </summary>
        private CodeTextType CodeTextType
        {
            get
            {
                CodeTextType result;
                switch (WriteState)
                {
                    case WriteState.Attribute:
                        result = CodeTextType.XmlAttributeValue;
                        break;
                    /* Normal */
                    default:
                        result = CodeTextType.Normal;
                        break;
                }
                return result;
            }
        }
        /// <summary>
        /// In Attribute state, no validation is done and the attribute entity table is used.
        /// Otherwise a pending start tag is closed and the content table is used. Plain characters
        /// are buffered and flushed before each entity, so "a&lt;b" writes "a", "&amp;lt;", "b".
        /// Characters below space other than tab, LF and CR become character entities. Tab, LF and
        /// CR cause a flush but are not appended, so "x\ty" writes "x" then "y".
        /// </summary>
        public override void WriteString(string text)
        {
            if (text == null) throw new ArgumentNullException("text");

            /* escChars */
            Dictionary<char, string> escChars;
            if (_writeState == WriteState.Attribute)
            {
                escChars = _attributeCharEntityTable;
            }
            else
            {
                /* ValidateState */
                ValidateState(WriteState.Content);
                escChars = _contentCharEntityTable;
            }
            var sb = new StringBuilder();
            foreach (var ch in text)
            {
                string escValue;
                if (escChars.TryGetValue(ch, out escValue))
                {
                    /* flush */
                    Writer.WriteText(sb.ToString(), CodeTextType);
                    sb.Clear();
                    WriteEntityRef(escValue);
                }
                else if (ch < ' ')
                {
                    /* flush */
                    Writer.WriteText(sb.ToString(), CodeTextType);
                    sb.Clear();
                    switch (ch)
                    {
                        /* '\t'/'\n'/'\r' */
                        case '\t':
                        case '\n':
                        case '\r':
                            break;
                        default:
                            WriteCharEntity(ch);
                            break;
                    }
                }
                else
                {
                    sb.Append(ch);
                }
            } //foreach
            /* flush */
            Writer.WriteText(sb.ToString(), CodeTextType);
            sb.Clear();
        }
        /// <summary>
        /// Combines the pair into one code point in hexadecimal, with the high surrogate passed
        /// first to ConvertToUtf32. For example, U+1F600 gives the name "#1F600".
        /// </summary>
        public override void WriteSurrogateCharEntity(char lowChar, char highChar) { WriteEntityRef("#" + char.ConvertToUtf32(highChar, lowChar).ToString("X")); }
        /// <summary>
        /// Whitespace is written as given, without validation or escaping.
        /// </summary>
        public override void WriteWhitespace(string ws) { Writer.WriteText(ws, CodeTextType.Normal); }
        #region IXamlTypeResolver Members
        /// <summary>
        /// Parses a prefixed type name using this builder as the namespace resolver, so the prefix
        /// must have come from a namespace declaration read by Build.
        /// </summary>
        public Type Resolve(string qualifiedTypeName)
        {
            var xamlType = SchemaContext.GetXamlType(XamlTypeName.Parse(qualifiedTypeName, this));
            var type = xamlType.UnderlyingType;
            return type;
        }
        #endregion
        #region IXamlNamespaceResolver Members
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unrecorded prefix. The default
        /// namespace is held in _defaultNamespace, not in this table.
        /// </summary>
        public string GetNamespace(string prefix)
        {
            var ns = _namespacePrefixTable[prefix];
            return ns;
        }
        /// <summary>
        /// Returns the live list of every declaration read so far, in reading order and including
        /// duplicates.
        /// </summary>
        public IEnumerable<NamespaceDeclaration> GetNamespacePrefixes()
        {
            return _namespaces;
        }
        #endregion
        #region IAmbientProvider Members
        /// <summary>
        /// The builder keeps no ambient property values: this overload and the other
        /// GetAllAmbientValues overloads return empty sequences.
        /// </summary>
        public IEnumerable<AmbientPropertyValue> GetAllAmbientValues(
            IEnumerable<XamlType> ceilingTypes,
            bool searchLiveStackOnly,
            IEnumerable<XamlType> types,
            params XamlMember[] properties)
        {
            return new AmbientPropertyValue[] { };
        }
        public IEnumerable<object> GetAllAmbientValues(params XamlType[] types)
        {
            return new object[] { };
        }
        public IEnumerable<AmbientPropertyValue> GetAllAmbientValues(IEnumerable<XamlType> ceilingTypes, params XamlMember[] properties)
        {
            return new AmbientPropertyValue[] { };
        }
        /// <summary>
        /// Both GetFirstAmbientValue overloads return null, meaning no ambient value is ever found.
        /// </summary>
        public object GetFirstAmbientValue(params XamlType[] types)
        {
            return null;
        }
        public AmbientPropertyValue GetFirstAmbientValue(IEnumerable<XamlType> ceilingTypes, params XamlMember[] properties)
        {
            return null;
        }
        #endregion
    }
}
