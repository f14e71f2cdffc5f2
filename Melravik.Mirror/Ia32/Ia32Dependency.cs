namespace Melravik.Mirror.Ia32
{
	/// <summary>
	/// Holds information about dependency
	/// </summary>
	public class Ia32Dependency
	{

		/// <summary>
		/// Stores the three values as given, with no range or validity check; the private setters
		/// keep a dependency unchanged once it is built.
		/// </summary>
		public Ia32Dependency(long sourceOffset, long virtualAddress, DependencyType type)
		{
			this.SourceOffset = sourceOffset;
			this.VirtualAddress = virtualAddress;
			this.Type = type;
		}

		/// <summary>
		/// The virtual address dependency referencing. E.G. Address of function <c>Main</c>.
		/// </summary>
		public long VirtualAddress { get; private set; }

		/// <summary>
		/// The offset within the sub program where the address of reference <c>Main</c> has been encoded.
		/// </summary>
		public long SourceOffset { get; private set; }

		/// <summary>
		/// Indicates the nature of the dependency, the dependency might be execution flow or a reference to a 
		/// memory address containing code or data.
		/// </summary>
		public DependencyType Type { get; private set; }
	}
}
