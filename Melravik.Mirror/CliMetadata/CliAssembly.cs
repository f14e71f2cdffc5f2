using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Tables;
using Melravik.Mirror.PeFormat;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An assembly read from its files' metadata by a <see cref="MirrorLoadContext"/>. The
    /// manifest module is built once and other modules (File rows) once each when first asked
    /// for, so modules compare by reference.
    /// </summary>
    public class CliAssembly : Assembly, IMirrorAssemblyInfo
    {
        private readonly MirrorLoadContext _loadContext;
        private readonly PeModule _peModule;
        private readonly string _path;
        private readonly CliModule _manifestModule;
        private readonly Dictionary<int, CliModule> _fileModules;

        public CliAssembly(MirrorLoadContext loadContext, PeModule peModule, string path)
        {
            if (loadContext == null) throw new ArgumentNullException("loadContext");
            if (peModule == null) throw new ArgumentNullException("peModule");
            if (path == null) throw new ArgumentNullException("path");
            _loadContext = loadContext;
            _peModule = peModule;
            _path = path;
            _manifestModule = new CliModule(this, peModule, 0x00000001);
            _fileModules = new Dictionary<int, CliModule>();
        }

        internal MirrorLoadContext LoadContext
        {
            get { return _loadContext; }
        }

        private MetadataContainer Metadata
        {
            get { return _manifestModule.Metadata; }
        }

        public override Module ManifestModule
        {
            get { return _manifestModule; }
        }

        /// <summary>
        /// Loads the module of a File row from the manifest's folder, once.
        /// </summary>
        internal CliModule LoadModule(int fileRowNumber)
        {
            lock (_fileModules)
            {
                CliModule module;
                if (!_fileModules.TryGetValue(fileRowNumber, out module))
                {
                    FileRow fileRow = Metadata.FileTable[fileRowNumber - 1];
                    string fileName = Path.Combine(Path.GetDirectoryName(_path), Metadata.GetString(fileRow.Name));
                    module = new CliModule(this, PeModule.Open(fileName), 0x00000001);
                    _fileModules[fileRowNumber] = module;
                }
                return module;
            }
        }

        /// <summary>
        /// The manifest module, then the modules of the File rows that hold metadata.
        /// </summary>
        public override Module[] GetModules(bool getResourceModules)
        {
            var modules = new List<Module> { _manifestModule };
            for (int row = 1; row <= Metadata.FileTable.RowCount; row++)
                if ((Metadata.FileTable[row - 1].Flags & (int)Tables.FileAttributes.ContainsNoMetaData) == (int)Tables.FileAttributes.ContainsMetaData)
                    modules.Add(LoadModule(row));
            return modules.ToArray();
        }

        /// <summary>
        /// Finds a module by file name or scope name, ignoring case; null when there is none.
        /// </summary>
        public override Module GetModule(string name)
        {
            return GetModules(false).FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(m.ScopeName, name, StringComparison.OrdinalIgnoreCase));
        }

        public ModuleMemberReference LookupTypeDefToken(string name, bool throwOnError)
        {
            foreach (CliModule module in GetModules(false))
            {
                int token = module.LookupTypeDefToken(name, false);
                if (!CodedIndex.IsNullToken(token))
                    return new ModuleMemberReference(module, token);
            }
            if (throwOnError)
                throw new TypeLoadException("Type " + name + " is not defined in " + FullName + ".");
            return ModuleMemberReference.Null;
        }

        /// <summary>
        /// The name of the Assembly row, with its public key when it has one.
        /// </summary>
        public override AssemblyName GetName(bool copiedName)
        {
            if (Metadata.AssemblyTable.RowCount == 0)
                throw new BadImageFormatException("The module has no assembly manifest.", _path);
            AssemblyRow row = Metadata.AssemblyTable[0];
            var name = new AssemblyName(Metadata.GetString(row.Name))
            {
                Version = new Version(row.MajorVersion, row.MinorVersion, row.BuildNumber, row.RevisionNumber),
                CultureInfo = new CultureInfo(Metadata.GetString(row.Culture) ?? string.Empty),
                HashAlgorithm = row.HashAlgId,
                Flags = row.Flags,
                CodeBase = CodeBase
            };
            byte[] publicKey = Metadata.GetBlob(row.PublicKey);
            if (publicKey != null && publicKey.Length > 0)
                name.SetPublicKey(publicKey);
            else
                name.SetPublicKeyToken(new byte[0]);
            PortableExecutableKinds peKind;
            ImageFileMachine machine;
            _manifestModule.GetPEKind(out peKind, out machine);
            name.ProcessorArchitecture = peKind.HasFlag(PortableExecutableKinds.PE32Plus) ? (machine == ImageFileMachine.IA64 ? ProcessorArchitecture.IA64 : ProcessorArchitecture.Amd64)
                : peKind.HasFlag(PortableExecutableKinds.Required32Bit) || !peKind.HasFlag(PortableExecutableKinds.ILOnly) ? ProcessorArchitecture.X86 : ProcessorArchitecture.MSIL;
            return name;
        }

        public override string FullName
        {
            get { return GetName().FullName; }
        }

        public override string Location
        {
            get { return _path; }
        }

        public override string CodeBase
        {
            get { return new Uri(_path).AbsoluteUri; }
        }

        public override string ImageRuntimeVersion
        {
            get { return _peModule.Cor20MetadataRootHeader.Version; }
        }

        /// <summary>
        /// True when the file lies in a global assembly cache folder (a "gac" or "GAC_..." folder).
        /// </summary>
        public override bool GlobalAssemblyCache
        {
            get
            {
                return _path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .Any(part => part.Equals("gac", StringComparison.OrdinalIgnoreCase) || part.StartsWith("GAC_", StringComparison.OrdinalIgnoreCase));
            }
        }

        public override bool ReflectionOnly
        {
            get { return true; }
        }

        /// <summary>
        /// The types of all modules, without each module's &lt;Module&gt; type (TypeDef row 1),
        /// which runtime reflection does not list either.
        /// </summary>
        public override Type[] GetTypes()
        {
            const int moduleTypeToken = 0x02000001;
            return GetModules(false).SelectMany(m => m.GetTypes()).Where(t => t.MetadataToken != moduleTypeToken).ToArray();
        }

        public override Type[] GetExportedTypes()
        {
            return GetTypes().Where(t => t.IsVisible).ToArray();
        }

        /// <summary>
        /// Looks in each module in turn; the manifest module also follows type forwarders.
        /// </summary>
        public override Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            foreach (Module module in GetModules(false))
            {
                Type type = module.GetType(name, false, ignoreCase);
                if (type != null)
                    return type;
            }
            if (throwOnError)
                throw new TypeLoadException("Type " + name + " is not defined in " + FullName + ".");
            return null;
        }

        public override AssemblyName[] GetReferencedAssemblies()
        {
            return Metadata.AssemblyRefTable.Select(r => r.ToAssemblyName(Metadata)).ToArray();
        }

        /// <summary>
        /// The method the entry point token names; null when there is none or when the entry
        /// point is native code.
        /// </summary>
        public override MethodInfo EntryPoint
        {
            get
            {
                int token = _manifestModule.EntryPointToken;
                if (CodedIndex.IsNullToken(token) || _peModule.Cor20Header.Flags.HasFlag(CorImageFlags.NativeEntryPoint))
                    return null;
                return _manifestModule.ResolveMethod(token) as MethodInfo;
            }
        }

        public override string[] GetManifestResourceNames()
        {
            return Metadata.ManifestResourceTable.Select(r => Metadata.GetString(r.Name)).ToArray();
        }

        /// <summary>
        /// An embedded resource is read from the image (a 4-byte length and the bytes, at the
        /// row's offset in the CLI header's resources); a linked one is opened from its file, or
        /// taken from the assembly it names. Null when there is no such resource.
        /// </summary>
        public override Stream GetManifestResourceStream(string name)
        {
            ManifestResourceRow row = Metadata.ManifestResourceTable.FirstOrDefault(r => Metadata.GetString(r.Name) == name);
            if (row == null)
                return null;
            CodedIndex implementation = row.Implementation;
            if (implementation.TableNumber == MetadataTableNumber.File && !implementation.IsNull)
                return File.OpenRead(Path.Combine(Path.GetDirectoryName(_path), Metadata.GetString(Metadata.FileTable[implementation.RowNumber - 1].Name)));
            if (implementation.TableNumber == MetadataTableNumber.AssemblyRef && !implementation.IsNull)
            {
                Assembly assembly = _manifestModule.ResolveAssemblyRef(implementation.RowNumber);
                return assembly != null ? assembly.GetManifestResourceStream(name) : null;
            }
            uint? fileOffset = _peModule.RvaToFileOffset(_peModule.Cor20Header.Resources.VirtualAddress + row.Offset);
            if (fileOffset == null)
                throw new BadImageFormatException("The resource lies in no section.", _path);
            using (Stream stream = _peModule.GetStream())
            {
                var reader = new BinaryReader(stream);
                stream.Position = fileOffset.Value;
                int length = reader.ReadInt32();
                return new MemoryStream(reader.ReadBytes(length), false);
            }
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return _manifestModule.GetCustomAttributesFor(CodedIndex.TokenFromTableRow(MetadataTableNumber.Assembly, 1));
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return _manifestModule.IsAttributeDefinedOn(CodedIndex.TokenFromTableRow(MetadataTableNumber.Assembly, 1), attributeType, inherit);
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new NotSupportedException();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drops the cached file bytes of every loaded module; the assembly stays usable and reads
        /// its files again when it needs them.
        /// </summary>
        public void Unload()
        {
            _peModule.Unload();
            lock (_fileModules)
                foreach (CliModule module in _fileModules.Values)
                    module.peModule.Unload();
        }

        /// <summary>
        /// Loads the runtime assembly from the same file.
        /// </summary>
        public Assembly Reflect()
        {
            return Assembly.LoadFrom(_path);
        }
    }
}
