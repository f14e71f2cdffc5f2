/*
 * Wraps one x86 ModR/M byte, packing mod (bits 7-6), reg/nnn (bits 5-3) and r/m (bits 2-0) through
 * the factories and unpacking them through read-only properties. Equality and hashing use only the
 * byte value.
 */
using System.Diagnostics;

namespace Melravik.Mirror.Ia32
{
    public struct ModRM
    {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private byte _value;

		public ModRM(byte value)
			: this()
		{
			Value = value;
		}

		public static ModRM FromNnn(byte nnn)
		{
			return new ModRM((byte)(nnn << 3));
		}

		public static ModRM FromModRMNnn(int mod, int rm, int nnn)
		{
			// rm and nnn are masked to three bits, but mod is shifted unmasked, so it should be 0
			// to 3. Example: mod=3, rm=1, nnn=2 gives 1 | 16 | 192 = 209 (0xD1).
			var value = (rm & 7) | ((nnn & 7) << 3) | (mod << 6);
			return new ModRM((byte)value);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ModRM))
				return false;

			var other = (ModRM)obj;
			return other.Value == Value;
		}

		public override int GetHashCode()
		{
			return Value;
		}

		public override string ToString()
		{
			return string.Format("{0:X2}, mod={1}, RM={2:x}, reg={3:x}", Value, this.Mod, this.RM, this.Reg);
		}

		public byte Value
		{
			get { return this._value; }
			private set { this._value = value; }
		}

		public Mod Mod
		{
			get { return (Mod)((Value & 0xc0) >> 6); }
		}
		public int RM
		{
			get { return Value & 7; }
		}

		public int Reg
		{
			get { return (Value & 0x38) >> 3;  }
		}

		public AddressingForm16 AddressingForm16
		{
			get { return (AddressingForm16)RM; }
		}

		public AddressingForm32 AddressingForm32
		{
			get { return (AddressingForm32)RM; }
		}

		public bool IndicatesDisp32
		{
			// In x86, mod 0 with r/m 5 means a 32-bit displacement with no base register.
			get { return this.Mod == 0 && this.RM == 0x5; }
		}

		public bool IndicatesSib
		{
			// Any mode except register-direct can carry a SIB byte, chosen by the r/m value.
			get { return this.Mod != Mod.reg && this.AddressingForm32 == AddressingForm32.Sib; }
		}
	}
}
