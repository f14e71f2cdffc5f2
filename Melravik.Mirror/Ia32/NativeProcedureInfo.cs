using System;
using System.IO;
using Melravik.Mirror.PeFormat;

namespace Melravik.Mirror.Ia32
{
	/// <summary>
	/// Contains information about a compiled procedure
	/// </summary>
	public class NativeProcedureInfo
	{
		/// <summary>
		/// The RVA is validated once here; the decorated name is not checked and may be null.
		/// </summary>
		internal NativeProcedureInfo(PeModule module, uint rva, string decoratedName)
		{
			if (module == null)
				throw new ArgumentNullException("module");

			if (!module.IsValidRva(rva))
				throw new ArgumentException("Invalid base address");

			this.Module = module;
			this.Rva = rva;
			this.DecoratedName = decoratedName;
		}

		/// <summary>
		/// Gets the module that contains the program.
		/// </summary>
		public PeModule Module { get; private set; }

		/// <summary>
		/// The mangled or otherwise decorated name of the procedure
		/// </summary>
		public string DecoratedName { get; private set; }

		/// <summary>
		/// The name to show: the undecorated name where it can be undecorated, else the decorated
		/// one; null for an unnamed procedure.
		/// </summary>
		public string PrincipalName
		{
			get { return DecoratedName == null ? null : DebugHelper.UndecorateSymbolName(DecoratedName, UndecorateOptions.NameOnly); }
		}

		/// <summary>
		/// Gets the Relative Virtual Address of the procedure. This is the offset from
		/// <c>ImageBase</c> plus an alignment value.
		/// </summary>
		public uint Rva { get; private set; }

		/// <summary>
		/// Address of the procedure where it is loaded in memory.
		/// </summary>
		public Int64 BaseAddress
		{
			get
			{
				return Module.RvaToAbsolute(Rva);
			}
		}


		/// <summary>
		/// Returns a <see cref="Stream"/> containing the x86 instructions for the procedure.
		/// </summary>
		/// <returns>A <see cref="Stream"/> containing the instructions of this function</returns>
		public Stream GetBody()
		{
			SectionHeader header = Module.FindSectionContainingRva(Rva);
			if (header == null)
				throw new System.ArgumentException("The RVA does not exist in a section within the module");

			// The whole section is read, so the stream runs past the end of the procedure into
			// whatever follows it.
			byte[] result = Module.ReadSectionData(header.Name);
			Stream s = new MemoryStream(result);
			// Offset of the procedure inside the section data, e.g. RVA 0x1234 in a section at
			// 0x1000 gives position 0x234.
			s.Position = Rva - header.VirtualAddress;
			return s;
		}

		/// <summary>
		/// Disassembles the procedure, following its flow from the first instruction.
		/// </summary>
		public Ia32Disassembly Disassemble()
		{
			// The module's machine picks the disassembler; a module of neither kind has none.
			IaDisassembler disassembler = Module.GetDisassembler();
			if (disassembler == null)
				throw new InvalidOperationException("The module is neither PE32 nor PE32+");

			using (Stream body = GetBody())
			{
				Ia32Disassembly d = disassembler.Disassemble(body, BaseAddress);
				return d;
			}
		}
	}
}
