/*
 * Describes one instruction encoding: its opcode value and byte length, its mnemonic and operand
 * types, and a form that the constructor reconciles with those operands. Outside this type every
 * property is read-only, except MandatoryPrefixes, which other code in the assembly may set after
 * construction. A default OpCode has length zero and reports itself as unknown.
 */
using System.Diagnostics;

namespace Melravik.Mirror.Ia32
{
	public struct OpCode
	{
		private static OperandType[] _emptyOperandTypes = new OperandType[0];

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _value;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _length;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private OpCodeForm _form;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Mnemonic _mnemonic;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private OperandType[] _operandTypes;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Prefixes _prefixCode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Prefixes _mandatoryPrefixes;

		internal OpCode(int value, int length, OpCodeForm form, Mnemonic mnemonic, params OperandType[] operandTypes)
			: this()
		{
			Value = value;
			Length = length;

			this.Mnemonic = mnemonic;

			// Auto-generate the form based on whether the operand types include ModRm
			bool hasModRMEncoding = false;
			// Stops at the first operand whose encoding bits are ModRM or Reg, so the flag ends
			// true if any operand needs a ModR/M byte.
			foreach (var ot in operandTypes)
			{
				var encoding = ot & OperandType.EncodingMask;
				hasModRMEncoding = encoding == OperandType.ModRM || encoding == OperandType.Reg;

				if (hasModRMEncoding)
					break;
			}

			// The operands override the requested form. For example, Normal with a ModRM operand
			// becomes ModRM, and ModRM with no such operand becomes Normal. Other forms are kept.
			var isModRM = form == OpCodeForm.ModRM;
			if (hasModRMEncoding && !isModRM)
			{
				form = OpCodeForm.ModRM;
				isModRM = true;
			}
			else if (isModRM && !hasModRMEncoding)
			{
				form = OpCodeForm.Normal;
			}

			Form = form;

			// Stores the caller's array reference, so later changes to that array show through
			// this property.
			OperandTypes = operandTypes;
		}

		public bool IsUnknown
		{
			// A zero length also matches default(OpCode), which serves as the no-match value.
			get { return this.Length == 0; }
		}

		public int Value
		{
			get { return _value; }
			private set { _value = value; }
		}

		public int Length
		{
			get { return _length; }
			private set { _length = value; }
		}

		public OpCodeForm Form
		{
			get { return _form; }
			private set { _form = value; }
		}

		public Mnemonic Mnemonic
		{
			get { return _mnemonic; }
			private set { _mnemonic = value; }
		}

		public OperandType[] OperandTypes
		{
			get { return _operandTypes; }
			private set { _operandTypes = value; }
		}

		public Prefixes PrefixCode
		{
			get { return _prefixCode; }
			private set { _prefixCode = value; }
		}

		public Prefixes MandatoryPrefixes
		{
			get { return _mandatoryPrefixes; }
			internal set { _mandatoryPrefixes = value; }
		}

		public override string ToString()
		{
			return this.Mnemonic.ToString();
		}
	}
}
