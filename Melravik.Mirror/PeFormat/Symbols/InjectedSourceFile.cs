/*
 * Wraps one DIA injected-source entry as a SourceFileBase whose properties read straight through
 * to the COM object. GetStream reaches the raw bytes through a locally declared interface that has
 * the same GUID, so the buffer can be marshaled as a sized byte array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Dia2Lib;

namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents a source file injected to provide complete access to source files referenced in a program database (PDB) file.
    /// </summary>
    public unsafe class InjectedSourceFile : SourceFileBase
    {
		internal InjectedSourceFile(IDiaInjectedSource diaSource)
        {
			_diaSource = diaSource;
        }

		public override string FileName
		{
			get { return _diaSource.fileName; }
		}

		public uint Crc
		{
			get { return _diaSource.crc; }
		}

		public string ObjectFileName
		{
			get { return _diaSource.objectFilename; }
		}
		
		public bool UsesSourceCompression
		{
			get { return _diaSource.sourceCompression != 0; }
		}

		public string VirtualFileName
		{
			get { return _diaSource.virtualFilename; }
		}

		public override Stream GetStream()
		{
			// The cast is a COM QueryInterface for the local declaration, whose get_source
			// marshals pbData as an array sized by cbData.
			var diaSource = (_IDiaInjectedSource)_diaSource;
			byte[] bytes = new byte[_diaSource.length];
			uint temp;
			diaSource.get_source((uint)bytes.Length, out temp, bytes);

			// The whole source is copied into memory, so reading the returned stream does not
			// touch the DIA object again.
			var ms = new MemoryStream(bytes);
			return ms;
		}

		IDiaInjectedSource _diaSource;

		#region .NET SDK
		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("AE605CDC-8105-4a23-B710-3259F1E26112")]
		interface _IDiaInjectedSource
		{
			UInt32 crc { get; }
			UInt64 length { get; }
			string fileName { get; }
			string objectFilename { get; }
			string virtualFilename { get; }
			UInt32 sourceCompression { get; }

			[PreserveSig]
			void get_source(
				UInt32 cbData,
				out UInt32 pcbData,
				[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] byte[] pbData);
		}

		#endregion
    }
}
