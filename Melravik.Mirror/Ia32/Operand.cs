/*
 * Base for operands that holds only a size, which is fixed at construction. Only derived types can
 * create it.
 */
using System.Diagnostics;

namespace Melravik.Mirror.Ia32
{
	public class Operand
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private OperandSize _size;

		protected Operand(OperandSize size)
		{
			this.Size = size;
		}

		public OperandSize Size
		{
			get { return _size; }
			private set { _size = value; }
		}
	}
}
