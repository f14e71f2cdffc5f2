using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Melravik.Mirror.PeFormat;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Loads assemblies for metadata-only reflection: each file is read as a CliAssembly, whose
    /// types and members come from its metadata, and nothing is executed. Referenced assemblies are
    /// looked up in the referencing assembly's folder, then in the primary search path (the
    /// runtime's folder for the default context) and its Facades folder. One CliAssembly is kept
    /// per file, so every load of a file returns the same instance.
    /// </summary>
    public class MirrorLoadContext : IAssemblyLoadContext
    {
        static readonly Lazy<MirrorLoadContext> _defaultLoadContext = new Lazy<MirrorLoadContext>(() =>
            new MirrorLoadContext(Path.GetDirectoryName(typeof(object).Assembly.Location)));

        List<CliAssembly> _loadedAssemblies;
        // Both tables are keyed by strings: AssemblyName has reference equality, and each
        // AssemblyRef is read into a new AssemblyName.
        Dictionary<string, CliAssembly> _assemblyTable;
        Dictionary<string, CliAssembly> _assemblyNameTable;
        public IEnumerable<CliAssembly> LoadedAssemblies { get { return _loadedAssemblies; } }
        string _primarySearchPath;
        CliAssembly _corlib;

        /// <summary>
        /// Gets the context whose primary search path is the folder of the running runtime's
        /// corlib.
        /// </summary>
        public static MirrorLoadContext DefaultLoadContext
        {
            get { return _defaultLoadContext.Value; }
        }

        /// <summary>
        /// Gets the primary search path for resolving assemblies. This property cannot be <see langword="null"/>.
        /// </summary>
        public string PrimarySearchPath
        {
            get { return _primarySearchPath; }
            private set { _primarySearchPath = value; }
        }
        public MirrorLoadContext(string primarySearchPath)
        {
            if (primarySearchPath == null) throw new ArgumentNullException("primarySearchPath");
            this.PrimarySearchPath = primarySearchPath;
            _loadedAssemblies = new List<CliAssembly>();
            _assemblyTable = new Dictionary<string, CliAssembly>(StringComparer.OrdinalIgnoreCase);
            _assemblyNameTable = new Dictionary<string, CliAssembly>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads the assembly in a file, or returns the one already loaded from it. A file that is
        /// not a CLI assembly throws BadImageFormatException; a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public Assembly LoadAssemblyFile(string assemblyPath)
        {
            if (assemblyPath == null) throw new ArgumentNullException("assemblyPath");
            var fullFileName = Path.GetFullPath(assemblyPath);
            lock (_assemblyTable)
            {
                CliAssembly res;
                if (_assemblyTable.TryGetValue(fullFileName, out res)) return res;
                if (!File.Exists(fullFileName))
                    throw new FileNotFoundException("The assembly file does not exist.", fullFileName);
                var module = PeModule.Open(fullFileName);
                if (!module.IsCliAssembly)
                    throw new BadImageFormatException("The file is not a CLI assembly.", fullFileName);
                res = new CliAssembly(this, module, fullFileName);
                // Table and list are filled together, so LoadedAssemblies keeps load order. The
                // first file loaded under a simple name answers references to that name.
                _assemblyTable[fullFileName] = res;
                string name = res.GetName().Name;
                if (!_assemblyNameTable.ContainsKey(name))
                    _assemblyNameTable[name] = res;
                _loadedAssemblies.Add(res);
                return res;
            }
        }

        /// <summary>
        /// Returns null when the assembly is found nowhere; that miss is not cached, so a later
        /// call checks the disk again. An assembly already loaded under the same simple name is
        /// returned; otherwise the referencing assembly's folder and then the primary search path
        /// are searched for the name with .dll, then .exe.
        /// </summary>
        public CliAssembly LoadAssembly(AssemblyName assemblyName, Assembly referencingAssembly)
        {
            return LoadAssembly(assemblyName, referencingAssembly != null ? Path.GetDirectoryName(referencingAssembly.Location) : null, false);
        }

        CliAssembly LoadAssembly(AssemblyName assemblyName, string searchDirectory, bool throwOnError)
        {
            if (assemblyName == null) throw new ArgumentNullException("assemblyName");
            lock (_assemblyTable)
            {
                CliAssembly res;
                if (_assemblyNameTable.TryGetValue(assemblyName.Name, out res)) return res;
                // Only the simple name picks the file; version, culture and key play no part in the
                // path. The runtime's facades (System.Runtime and the like, which forward to the
                // corlib) lie in a Facades folder below it, where Mono keeps them.
                foreach (var directory in new[] { searchDirectory, this.PrimarySearchPath, Path.Combine(this.PrimarySearchPath, "Facades") })
                {
                    if (directory == null) continue;
                    foreach (var extension in new[] { ".dll", ".exe" })
                    {
                        var fullFileName = Path.Combine(directory, assemblyName.Name + extension);
                        if (File.Exists(fullFileName))
                            return (CliAssembly)LoadAssemblyFile(fullFileName);
                    }
                }
            }
            if (throwOnError)
                throw new FileNotFoundException("The assembly could not be found.", assemblyName.FullName);
            return null;
        }

        /// <summary>
        /// Loads an assembly from the primary search path; throws FileNotFoundException when it is
        /// not there.
        /// </summary>
        public Assembly LoadAssembly(AssemblyName assemblyName)
        {
            return LoadAssembly(assemblyName, null, true);
        }

        /// <summary>
        /// Loads an assembly from <paramref name="searchDirectory"/>, else from the primary search
        /// path; throws FileNotFoundException when it is in neither.
        /// </summary>
        public Assembly LoadAssembly(AssemblyName assemblyName, string searchDirectory)
        {
            return LoadAssembly(assemblyName, searchDirectory, true);
        }

        /// <summary>
        /// As the public overload, but a miss throws FileNotFoundException, as other load contexts do.
        /// </summary>
        Assembly IAssemblyLoadContext.LoadAssembly(AssemblyName assemblyName, Assembly referencingAssembly)
        {
            return LoadAssembly(assemblyName, referencingAssembly != null ? Path.GetDirectoryName(referencingAssembly.Location) : null, true);
        }

        public Assembly[] GetLoadedAssemblies()
        {
            lock (_assemblyTable)
                return _loadedAssemblies.ToArray();
        }

        /// <summary>
        /// Returns the corlib (mscorlib.dll in the primary search path), or null when it is not there.
        /// </summary>
        CliAssembly LoadCorlib()
        {
            if (_corlib == null)
            {
                var fullFileName = Path.Combine(this.PrimarySearchPath, CliModule.ClrModuleName);
                _corlib = File.Exists(fullFileName) ? (CliAssembly)LoadAssemblyFile(fullFileName) : null;
            }
            return _corlib;
        }

        /// <summary>
        /// Returns the corlib's type for a type code (Object, Int32, String...), or null for Empty.
        /// </summary>
        public Type GetType(TypeCode typeCode)
        {
            return typeCode == TypeCode.Empty ? null : GetType("System." + typeCode);
        }

        /// <summary>
        /// Resolves a type name as custom attributes and Type.GetType write it: optionally
        /// assembly-qualified, with + before nested type names, generic arguments in [[...],[...]]
        /// (each assembly-qualified) and array, pointer and by-ref suffixes. A name without an
        /// assembly is looked up in the corlib. Returns null when the type is not found.
        /// </summary>
        public Type GetType(string typeName)
        {
            if (typeName == null) throw new ArgumentNullException("typeName");
            int position = 0;
            Type type = ParseTypeName(typeName, ref position, false);
            return position == typeName.Length ? type : null;
        }

        Type ParseTypeName(string text, ref int position, bool bracketed)
        {
            string name = ReadNamePart(text, ref position, "[,]*&");
            var arguments = new List<Type>();
            if (position + 1 < text.Length && text[position] == '[' && text[position + 1] == '[')
            {
                do
                {
                    position += 2;
                    arguments.Add(ParseTypeName(text, ref position, true));
                    if (position >= text.Length || text[position] != ']') return null;
                    position++;
                }
                while (position < text.Length && text[position] == ',');
                if (position >= text.Length || text[position] != ']') return null;
                position++;
            }
            // Suffixes: * and & for pointers and by-refs, [] for a vector, [,] and so on for
            // arrays of a given rank.
            var suffixes = new List<int>();
            while (position < text.Length)
            {
                if (text[position] == '*' || text[position] == '&')
                    suffixes.Add(text[position++]);
                else if (text[position] == '[')
                {
                    int end = text.IndexOf(']', position);
                    if (end < 0) return null;
                    suffixes.Add(end == position + 1 ? 0 : end - position);
                    position = end + 1;
                }
                else
                    break;
            }
            string assemblyName = null;
            if (position < text.Length && text[position] == ',')
            {
                position++;
                assemblyName = ReadNamePart(text, ref position, bracketed ? "]" : "").Trim();
            }

            Assembly assembly = assemblyName != null ? LoadAssembly(new AssemblyName(assemblyName), null, false) : LoadCorlib();
            Type type = assembly != null ? assembly.GetType(name.Trim(), false, false) : null;
            if (type == null || arguments.Contains(null)) return null;
            if (arguments.Count > 0)
                type = type.MakeGenericType(arguments.ToArray());
            foreach (int suffix in suffixes)
                type = suffix == '*' ? type.MakePointerType() : suffix == '&' ? type.MakeByRefType()
                    : suffix == 0 ? type.MakeArrayType() : type.MakeArrayType(suffix);
            return type;
        }

        /// <summary>
        /// Reads up to the first of <paramref name="stops"/>; a character after \ is taken as it is.
        /// </summary>
        static string ReadNamePart(string text, ref int position, string stops)
        {
            var part = new StringBuilder();
            while (position < text.Length && stops.IndexOf(text[position]) < 0)
            {
                if (text[position] == '\\' && position + 1 < text.Length)
                    position++;
                part.Append(text[position++]);
            }
            return part.ToString();
        }
    }
}
