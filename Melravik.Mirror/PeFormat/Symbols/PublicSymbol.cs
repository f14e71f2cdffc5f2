/*
 * Presents a public PDB symbol's address and classification fields, read from DiaSymbol on each
 * access, with any nonzero numeric flag turned into true.
 */
namespace Melravik.Mirror.PeFormat.Symbols
{
    /// <summary>
    /// Represents a public symbol in a program database (PDB) file.
    /// </summary>
    public unsafe class PublicSymbol : Symbol
    {
		internal PublicSymbol(Dia2Lib.IDiaSymbol symbol)
			: base(symbol)
		{
		}

		/// <summary>
		/// AddressSection and AddressOffset are returned as DIA reports them, with no conversion to
		/// RelativeVirtualAddress.
		/// </summary>
		public uint AddressOffset
		{
			get { return this.DiaSymbol.addressOffset; }
		}

		public uint AddressSection
		{
			get { return this.DiaSymbol.addressSection; }
		}

		public bool IsInCode
		{
			get { return this.DiaSymbol.code != 0; }
		}

		public bool IsFunction
		{
			get { return this.DiaSymbol.function != 0; }
		}

		public ulong Length
		{
			get { return this.DiaSymbol.length; }
		}

		/// <summary>
		/// The number is cast to LocationType without a check.
		/// </summary>
		public LocationType locationType
		{
			get {return (LocationType)this.DiaSymbol.locationType;}
		}

		public bool IsManaged
		{
			get { return this.DiaSymbol.managed != 0; }
		}

		public bool IsMsil
		{
			get { return this.DiaSymbol.msil != 0; }
		}

		public uint RelativeVirtualAddress
		{
			get { return this.DiaSymbol.relativeVirtualAddress; }
		}
	}
}
