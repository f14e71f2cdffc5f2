// Stand-in for the DIA SDK's COM interop (Dia2Lib). The real interop has no package and runs only on
// Windows, so these are plain types with only the members that Melravik.Mirror's symbol classes call.
// DiaSourceClass cannot load anything: both load methods fail with E_PDB_NOT_FOUND, as DIA does for a
// module without a PDB, so every symbol load ends in the caller's error path.
using System;
using System.Runtime.InteropServices;

namespace Dia2Lib
{
    /// <summary>
    /// Kinds of symbol (the symTag values), as far as the symbol classes tell them apart.
    /// </summary>
    public enum SymTagEnum
    {
        SymTagNull,
        SymTagExe,
        SymTagCompiland,
        SymTagCompilandDetails,
        SymTagCompilandEnv,
        SymTagFunction,
        SymTagBlock,
        SymTagData,
        SymTagAnnotation,
        SymTagLabel,
        SymTagPublicSymbol
    }

    /// <summary>
    /// Loads a program database and opens a session on it.
    /// </summary>
    public interface IDiaDataSource
    {
        void loadDataForExe(string executable, string searchPath, object pCallback);
        void loadDataFromPdb(string pdbPath);
        void openSession(out IDiaSession ppSession);
    }

    /// <summary>
    /// The data source that the symbol provider creates. It finds no program database.
    /// </summary>
    public class DiaSourceClass : IDiaDataSource
    {
        /// <summary>
        /// E_PDB_NOT_FOUND, the HRESULT of a load for a module whose PDB cannot be found.
        /// </summary>
        public const int E_PDB_NOT_FOUND = unchecked((int)0x806D0005);

        /// <summary>
        /// E_UNEXPECTED, the HRESULT of opening a session before anything is loaded.
        /// </summary>
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);

        public void loadDataForExe(string executable, string searchPath, object pCallback)
        {
            throw new COMException("The program database for " + executable + " was not found.", E_PDB_NOT_FOUND);
        }

        public void loadDataFromPdb(string pdbPath)
        {
            throw new COMException("The program database " + pdbPath + " was not found.", E_PDB_NOT_FOUND);
        }

        public void openSession(out IDiaSession ppSession)
        {
            throw new COMException("No program database is loaded.", E_UNEXPECTED);
        }
    }

    /// <summary>
    /// A query session on a loaded program database.
    /// </summary>
    public interface IDiaSession
    {
        IDiaSymbol globalScope { get; }
        void getEnumTables(out IDiaEnumTables ppEnumTables);
        void findInjectedSource(string srcFile, out IDiaEnumInjectedSources ppResult);
    }

    /// <summary>
    /// Enumerates the tables of a session.
    /// </summary>
    public interface IDiaEnumTables
    {
        void Next(uint celt, out IDiaTable rgelt, out uint pceltFetched);
        void Reset();
    }

    /// <summary>
    /// One table of a session; symbol tables also implement <see cref="IDiaEnumSymbols"/>.
    /// </summary>
    public interface IDiaTable
    {
    }

    /// <summary>
    /// Enumerates symbols.
    /// </summary>
    public interface IDiaEnumSymbols
    {
        void Next(uint celt, out IDiaSymbol rgelt, out uint pceltFetched);
        void Reset();
    }

    /// <summary>
    /// Enumerates injected source files.
    /// </summary>
    public interface IDiaEnumInjectedSources
    {
        void Next(uint celt, out IDiaInjectedSource rgelt, out uint pceltFetched);
        void Reset();
    }

    /// <summary>
    /// A source file stored in the program database.
    /// </summary>
    public interface IDiaInjectedSource
    {
        uint crc { get; }
        ulong length { get; }
        string fileName { get; }
        string objectFilename { get; }
        string virtualFilename { get; }
        uint sourceCompression { get; }
    }

    /// <summary>
    /// A source file named by the program database.
    /// </summary>
    public interface IDiaSourceFile
    {
        string fileName { get; }
    }

    /// <summary>
    /// A symbol; flag properties are BOOL values (nonzero is true).
    /// </summary>
    public interface IDiaSymbol
    {
        uint symTag { get; }
        string name { get; }
        string undecoratedName { get; }
        uint addressOffset { get; }
        uint addressSection { get; }
        uint age { get; }
        uint lexicalParentId { get; }
        uint locationType { get; }
        uint machineType { get; }
        uint relativeVirtualAddress { get; }
        uint signature { get; }
        int code { get; }
        int editAndContinueEnabled { get; }
        int function { get; }
        int isCTypes { get; }
        int isStripped { get; }
        int managed { get; }
        int msil { get; }
        ulong length { get; }
        Guid guid { get; }
        IDiaSymbol lexicalParent { get; }
        string libraryName { get; }
        string sourceFileName { get; }
        string symbolsFileName { get; }
        void findChildren(SymTagEnum symtag, string name, uint compareFlags, out IDiaEnumSymbols ppResult);
    }
}
