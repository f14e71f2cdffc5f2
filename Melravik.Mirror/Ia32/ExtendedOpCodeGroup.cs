/*
 * Decodes opcodes that share one value and are told apart by the ModRM reg field, and optionally
 * also by mod, rm and mandatory prefixes. HasOpCodeExtensionPair tests whether a pair is known,
 * and GetOpCode builds the opcode. Operand types come from the matched entry, or else from the
 * group's table keyed by the opcode value.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Melravik.Mirror.Ia32
{
	public class ExtendedOpCodeGroup
	{
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		Dictionary<int, OperandType[]> operandTypesByOpCode;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		ExtendedOpCode[] entries;

		public ExtendedOpCodeGroup( params ExtendedOpCode[] entries )
		{
			OperandTypesByOpCode = new Dictionary<int, OperandType[]>();
			Entries = entries;
		}

		public Dictionary<int, OperandType[]> OperandTypesByOpCode
		{
			get { return operandTypesByOpCode; }
			private set { operandTypesByOpCode = value; }
		}

		[SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate" )]
		public ExtendedOpCode[] Entries
		{
			get { return entries; }
			private set { entries = value; }
		}

		ExtendedOpCode? GetExtendedOpCode( ModRM modrm, Prefixes prefixes )
		{
			// Entries are checked in order and the first match wins, so an earlier entry shadows
			// any later one that also matches. The prefix test requires every mandatory prefix
			// flag and allows extra ones.
			foreach ( var entry in Entries )
				if ( entry.ModRM.Reg == modrm.Reg &&
					 ( !entry.HasMod || entry.ModRM.Mod == modrm.Mod ) &&
					 ( !entry.HasRM || entry.ModRM.RM == modrm.RM ) &&
					 ( ( entry.MandatoryPrefixes & prefixes ) == entry.MandatoryPrefixes ) )
					return entry;
			return null;
		}

		public bool HasOpCodeExtensionPair( int value, ModRM modrm, Prefixes prefixes )
		{
			// Only this dictionary check uses value; entry matching ignores it.
			return
				OperandTypesByOpCode.ContainsKey( value ) &&
				GetExtendedOpCode( modrm, prefixes ).HasValue;
		}

		public OpCode GetOpCode( int value, ModRM modRM, Prefixes prefixes )
		{
			var entry = GetExtendedOpCode( modRM, prefixes );
			if ( !entry.HasValue )
				throw new System.ArgumentException(
					"This group does not contain the opcode / extension pair" );

			// An entry's own operand kinds replace the group's for that value. Throws
			// KeyNotFoundException when the value is not in OperandTypesByOpCode, even though a
			// matching entry was found.
			var operandTypes = entry.Value.OperandTypes ?? OperandTypesByOpCode[ value ];
			var opCode = new OpCode( value, 1, OpCodeForm.RegExtension,
				entry.Value.Mnemonic, operandTypes );
			return opCode;
		}
	}
}
