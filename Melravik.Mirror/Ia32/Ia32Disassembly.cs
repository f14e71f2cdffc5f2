using System.Collections.Generic;
using System.Linq;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The disassembly of a procedure: its blocks in address order and the procedures it calls.
    /// </summary>
    public class Ia32Disassembly : Ia32DisassemblyBase
    {
        public Ia32Disassembly(long baseAddress, int length, IList<Ia32DisassemblyBlock> blocks, IList<NativeDependency> dependencies)
            : base(baseAddress, length)
        {
            // The disassembler finds blocks in flow order; readers walk them by address.
            this.Blocks = blocks.OrderBy(b => b.BaseAddress).ToArray();
            this.Dependencies = dependencies;
        }

        public IList<Ia32DisassemblyBlock> Blocks { get; private set; }

        public IList<NativeDependency> Dependencies { get; private set; }

        public override IEnumerable<Ia32Instruction> Instructions
        {
            get { return Blocks.SelectMany(b => b.Instructions); }
        }

        public override bool ContainsAddress(long address)
        {
            return Blocks.Any(b => b.ContainsAddress(address));
        }
    }
}
