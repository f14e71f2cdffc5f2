using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Melravik.Mirror.Ia32
{
	/// <summary>
	/// Provides a function object that disassembles Intel Architecture instructions.
	/// </summary>
	public class IaDisassembler
	{
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		static IaDisassembler @default32, @default64;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		IaOpCodeLookup opCodeLookup;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		OperandSize defaultRegisterSize;

		static IaDisassembler()
		{
			Disassembler32 = new IaDisassembler( OperandSize.Dword, 
				Ia32OpCodeLookup.Instance );
			Disassembler64 = new IaDisassembler( OperandSize.Qword,
				Ia32eOpCodeLookup.Instance );
		}

		/// <summary>
		/// Gets an IaDisassembler that can disassemble IA32 (x86) instructions.
		/// </summary>
		public static IaDisassembler Disassembler32
		{
			get { return @default32; }
			private set { @default32 = value; }
		}

		/// <summary>
		/// Gets an IaDisassembler that can disassemble IA32-e (x64) instructions.
		/// </summary>
		public static IaDisassembler Disassembler64
		{
			get { return @default64; }
			private set { @default64 = value; }
		}

		internal IaDisassembler( OperandSize defaultRegisterSize, 
			IaOpCodeLookup opCodeLookup )
		{
			if ( opCodeLookup == null )
				throw new ArgumentNullException( "opCodeLookup" );

			OpCodeLookup = opCodeLookup;
			DefaultRegisterSize = defaultRegisterSize;
		}

		/// <summary>
		/// Gets the <see cref="IaOpCodeLookup"/> that this <see cref="IaDisassembler"/>
		/// uses to look up opcodes.
		/// </summary>
		public IaOpCodeLookup OpCodeLookup
		{
			get { return opCodeLookup; }
			private set { opCodeLookup = value; }
		}

		/// <summary>
		/// Gets the default <see cref="OperandSize"/> value for operands that can have
		/// variable sizes.
		/// </summary>
		public OperandSize DefaultRegisterSize
		{
			get { return defaultRegisterSize; }
			private set { defaultRegisterSize = value; }
		}

		/// <summary>
		/// Given a list of offsets, returns the offset that is smallest among those
		/// in the list that are strictly greater than the specified offset.
		/// </summary>
		/// <param name="offsets"> The list of offsets. </param>
		/// <param name="offset"> The offset of which to find the successor. </param>
		/// <returns> The successor of the given offset in the list of offsets,
		/// or 0 if the given offset has no successor. </returns>
		static long NextOffsetAfter( List<long> offsets, long offset )
		{
			return offsets
				.Where( o => o > offset )
				.OrderBy( o => o )
				.FirstOrDefault();
		}

		public Ia32Disassembly Disassemble( Stream stream, long baseAddress )
		{
			if ( stream == null ) throw new ArgumentNullException( "stream" );
			if ( stream == null )
				throw new ArgumentNullException( "stream" );

			var dependencies = new List<NativeDependency>();
			var blocks = new List<Ia32DisassemblyBlock>();
			// Converts between virtual addresses and stream positions; for example base address
			// 0x401000 read from position 0x200 gives offset 0x400E00.
			var baseOffset = baseAddress - stream.Position;

			// Addresses already started as blocks; a popped address listed here is skipped so
			// loops and repeated jump targets are read only once.
			var disassembledBlockBaseAddresses = new List<long>();
			// A stack gives depth-first order; fallthrough is pushed before the jump target, so
			// the jump target is read first.
			var toDisassemble = new Stack<long>();
			toDisassemble.Push( baseAddress );

			while ( toDisassemble.Count > 0 )
			{
				var thisAddress = toDisassemble.Pop();
				if ( disassembledBlockBaseAddresses.Contains( thisAddress ) ) continue;
				// A jump out of the stream (into another section) leads to no code to read here.
				if ( thisAddress < baseOffset || thisAddress - baseOffset >= stream.Length ) continue;

				long? lengthLimit = null;
				var blockSplit = false;
				// A target inside an existing block is never re-read; it splits that block
				// instead. A target that equals a block start needs no work.
				foreach ( var block in blocks )
				{
					if ( block.BaseAddress == thisAddress )
					{
						blockSplit = true;
						break;
					}
					else if ( block.ContainsAddress( thisAddress ) )
					{
						// Block already exists; split existing block
						Ia32DisassemblyBlock before, after;
						SplitBlock( block, thisAddress, out before, out after );
						// Replaces the old block in place with its two halves so the list keeps
						// its order; RemoveAt uses index + 2 because two items were inserted
						// before it.
						var index = blocks.IndexOf( block );
						blocks.Insert( index, before );
						blocks.Insert( index + 1, after );
						blocks.RemoveAt( index + 2 );
						blockSplit = true;
						break;
					}
					else if ( block.BaseAddress > thisAddress )
					{
						// Keeps the nearest later block start so the new block stops there instead
						// of decoding into code already owned by another block.
						lengthLimit = lengthLimit.HasValue ?
							Math.Min( lengthLimit.Value, block.BaseAddress ) :
							block.BaseAddress;
					}
				}
				if ( blockSplit ) continue;

				// For example a block at 0x1000 with the next block at 0x1010 may read at most 16
				// bytes.
				var maxInstructionBytes = lengthLimit.HasValue ?
					(int?)( lengthLimit.Value - thisAddress ) : null;

				stream.Position = thisAddress - baseOffset;
				var block2 = DisassembleBlock( stream, thisAddress, dependencies,
					maxInstructionBytes );
				disassembledBlockBaseAddresses.Add( thisAddress );
				// Nothing decodes at the end of the stream or at an unknown opcode; such a place
				// gets no block, and the flow stops there.
				if ( block2.Length == 0 ) continue;
				blocks.Add( block2 );

				if ( block2.HasFallthrough )
				{
					toDisassemble.Push( block2.BaseAddress + block2.Length );
				}
				// A final jump to address 0 is treated as unresolved and not followed.
				if ( block2.HasFinalJump && block2.FinalJumpAddress != default( long ) )
				{
					toDisassemble.Push( block2.FinalJumpAddress );
				}
			}

			// The block list is in discovery order, not sorted by address.
			var disassembly = new Ia32Disassembly( baseAddress, 0, blocks, dependencies );
			return disassembly;
		}

		/// <summary>
		/// Given a disassembly block and an address that falls within it but does not
		/// coincide with either endpoint, splits the block into two new blocks, such
		/// that the first block ends at the given address, and the second block starts
		/// at that address.
		/// </summary>
		/// <param name="block"> The block to split. </param>
		/// <param name="address"> The address at which to split the block. </param>
		/// <param name="before"> If the method succeeds, the first part of the
		/// given block. </param>
		/// <param name="after"> If the method succeeds, the second part of the
		/// given block. </param>
		static void SplitBlock( Ia32DisassemblyBlock block, long address,
			out Ia32DisassemblyBlock before, out Ia32DisassemblyBlock after )
		{
			if ( block == null )
				throw new ArgumentNullException( "block" );
			if ( !block.ContainsAddress( address ) )
				throw new ArgumentException( "block does not contain address" );

			var beforeInstructions = new List<Ia32Instruction>();
			var afterInstructions = new List<Ia32Instruction>();
			foreach ( var instruction in block.Instructions )
			{
				// Instructions before the split address go to the first half; the split address
				// must fall on an instruction boundary for the halves to line up.
				if ( instruction.Offset < address )
					beforeInstructions.Add( instruction );
				else
					afterInstructions.Add( instruction );
			}

			before = new Ia32DisassemblyBlock( block.BaseAddress,
				(int)( address - block.BaseAddress ), beforeInstructions );
			// The second half takes the remaining length; for example a 20-byte block at 0x100
			// split at 0x108 gives lengths 8 and 12.
			after = new Ia32DisassemblyBlock( address, block.Length - before.Length,
				afterInstructions );
		}

		/// <summary>
		/// Determines if a control flow instruction ends a block.
		/// </summary>
		/// <param name="flow"> The control flow of an instruction. </param>
		/// <returns> True if the given control flow is neither normal nor a
		/// call. </returns>
		static bool EndsBlock( FlowControl flow )
		{
			// Calls return to the next instruction, so only jumps, returns and other transfers end
			// a block.
			return flow != FlowControl.Normal && flow != FlowControl.Call;
		}

		/// <summary>
		/// Disassembles a list of Intel Architecture assembly language instructions from
		/// a stream until reaching a final instruction in the block.
		/// </summary>
		/// <param name="stream"> The stream from which to read instructions.
		/// The reader must read from this stream until either this method succeeds,
		/// resulting in a block with a non-zero length, or this method throws an
		/// exception, in which case the position of the stream is unspecified. </param>
		/// <returns> A disassembly block containing the instructions read from the
		/// stream. </returns>
		Ia32DisassemblyBlock DisassembleBlock( Stream stream, long blockBaseAddress,
			IList<NativeDependency> dependencies, int? blockLengthLimit = null )
		{
			var start = stream.Position;
			var baseOffset = blockBaseAddress - stream.Position;
			var end = blockLengthLimit.HasValue ?
				stream.Position + blockLengthLimit.Value : (long?)null;
			var reader = new IaReader( stream, baseOffset, DefaultRegisterSize,
				OpCodeLookup );
			var instructions = new List<Ia32Instruction>();

			var stop = false;
			var decodedEnd = start;
			// The limit is checked before each instruction, so the last instruction may run past
			// the limit when it starts just before it.
			while ( !stop && ( !end.HasValue || stream.Position < end ) && reader.MoveNext() )
			{
				var instruction = reader.CurrentInstruction;
				instructions.Add( instruction );
				decodedEnd = stream.Position;

				var control = instruction.OpCode.Mnemonic.FlowControl;
				stop = EndsBlock( control );

				if ( control != FlowControl.Normal )
				{
					JumpTarget target = null;
					// Only a single JumpTarget operand counts as a direct target; register or
					// memory operands yield no dependency.
					if ( instruction.Operands.Length == 1 )
					{
						target = instruction.Operands[ 0 ] as JumpTarget;
					}
					if ( target != null )
					{
						if ( control == FlowControl.Call )
						{
							// indirect call instructions cannot be resolved, 
							// direct calls may be.
							NativeDependency dependency = new NativeProcedureDependency(
								instruction.Offset, target.TargetOffset, ProcedureUsage.Call );
							if ( dependencies != null ) dependencies.Add( dependency );
						}
					}
				}
			}

			// The length is the number of bytes of the instructions decoded, which can be less than
			// the limit when a block-ending instruction comes first. Bytes read in an attempt that
			// failed (an unknown opcode) are not part of the block.
			var length = (int)( decodedEnd - start );
			var block = new Ia32DisassemblyBlock( blockBaseAddress, length, instructions );
			return block;
		}
	}
}
