using System;
using System.IO;

namespace Melravik.Mirror.Ia32
{
	/// <summary>
	/// Provides methods for reading streams of Ia32 machine code.
	/// </summary>
	public class IaReader
	{
		private long streamBaseAddress;
		private Stream stream;
		private BinaryReader reader;
		private Ia32Instruction currentInstruction;
		private OperandSize defaultRegisterSize;
		private IaOpCodeLookup opCodes;

		/// <summary>
		/// Initializes a new instance of the IaReader class for 32-bit code.
		/// </summary>
		/// <remarks><paramref name="streamBaseAddress"/> is the virtual memory address of the beginning of the stream. Disassembled instructions are
		/// assigned virtual addresses pointing back to the machine code where the instructions were decoded from. For example, a branch instruction
		/// which is disassembled will have the memory address to which it branches as an operand. That address usually follows the branch instruction
		/// in the stream.</remarks>
		public IaReader(Stream stream, long streamBaseAddress)
			: this(stream, streamBaseAddress, OperandSize.Dword, Ia32OpCodeLookup.Instance)
		{
		}

		/// <summary>
		/// Initializes a new instance of the IaReader class. A default register size of
		/// <see cref="OperandSize.Qword"/> reads 64-bit code: REX prefixes, 64-bit addresses and
		/// RIP-relative operands.
		/// </summary>
		public IaReader(Stream stream, long streamBaseAddress, OperandSize defaultRegisterSize, IaOpCodeLookup opCodes)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (opCodes == null)
				throw new ArgumentNullException("opCodes");

			this.Stream = stream;
			this.StreamBaseAddress = streamBaseAddress;
			this.defaultRegisterSize = defaultRegisterSize;
			this.opCodes = opCodes;
			// Reader and the direct Stream reads share one stream position, so the decode steps
			// can mix them.
			this.Reader = new BinaryReader(stream);
		}

		/// <summary>
		/// Gets the starting address of the disassembled code stream.
		/// </summary>
		public long StreamBaseAddress
		{
			get { return streamBaseAddress; }
			private set { streamBaseAddress = value; }
		}

		/// <summary>
		/// Gets the backing stream from which machine code is disassembled.
		/// </summary>
		public Stream Stream
		{
			get { return stream; }
			private set { stream = value; }
		}

		/// <summary>
		/// Gets the binary reader used to read data from machine code.
		/// </summary>
		protected BinaryReader Reader
		{
			get { return reader; }
			private set { reader = value; }
		}

		/// <summary>
		/// Gets the opcode tables the reader decodes with.
		/// </summary>
		public IaOpCodeLookup OpCodes
		{
			get { return opCodes; }
		}

		private bool Is64Bit
		{
			get { return defaultRegisterSize == OperandSize.Qword; }
		}

		/// <summary>
		/// Gets information about the instruction decoded when MoveNext was last called.
		/// </summary>
		public Ia32Instruction CurrentInstruction
		{
			get { return currentInstruction; }
			private set { currentInstruction = value; }
		}

		/// <summary>
		/// Decodes the next instruction in the machine code stream.
		/// </summary>
		public bool MoveNext()
		{
			long instructionStartPosition = Stream.Position;
			// Addresses are the stream position offset by the base. For example, base 0x400000 and
			// position 0x20 give 0x400020.
			long virtualInstructionAddress = instructionStartPosition + this.StreamBaseAddress;

			Prefixes prefixes = Prefixes.None;
			Register segmentOverride = null;

			// This counts opcode bytes for the opcode lookup only. The full length is measured
			// from the stream at the end.
			int instructionLength = 1;

			int code = 0;
			while (true)
			{
				int b = this.Stream.ReadByte();
				if (b == -1)
					return false;

				code = code | b;

				if (b == IaOpCodeLookup.EscapeCode)
				{
					instructionLength = 2;
					// After the escape byte the code is shifted left so the next byte ORs into the
					// low byte. For example, 0F then 84 gives 0x0F84 with an opcode length of 2.
					code = code << 8;
				}

				// A prefix counts only before the opcode: after the escape byte, 0x2E (ucomiss)
				// or, in 64-bit code, 0x40 to 0x4F (cmovcc) is the opcode's second byte.
				else if (instructionLength == 1 && OpCodes.IsPrefix(b))
				{
					var prefixCode = OpCodes.GetPrefixCode(b);
					prefixes = prefixes | prefixCode;

					// Prefix bytes do not form part of the opcode value. They still count in the
					// instruction bytes, because the start position was taken before the loop.
					code = 0;

					// The switch tests the segment bits of this prefix alone, so an override is
					// seen after other prefixes too, and 0x2E and 0x3E count as overrides although
					// they are also branch hints.
					switch (prefixCode & Prefixes.SegmentOverrideMask)
					{
						case Prefixes.CsSegmentOverride:	// 2EH - CS segment override or Branch not taken
							{
								segmentOverride = Registers.CS;
							}
							break;

						case Prefixes.SsSegmentOverride:	// 36H - SS segment override prefix.
							segmentOverride = Registers.SS;
							break;

						case Prefixes.DsSegmentOverride:	// 3EH - DS segment override
							segmentOverride = Registers.DS;
							break;

						case Prefixes.EsSegmentOverride:	// 26H - ES segment override
							segmentOverride = Registers.ES;
							break;

						case Prefixes.FsSegmentOverride:	// 64H - FS segment override
							segmentOverride = Registers.FS;
							break;

						case Prefixes.GsSegmentOverride:	// 65H - GS segment override prefix.
							segmentOverride = Registers.GS;
							break;
					}

					continue;
				}

				else
				{
					// Indicates whether the modrm and sib bytes have already been read, which might be the case for opcodes which
					// indicate extended posibilities by way of the modrm's Reg, rather than RM,  field.

					bool readModRM = false;
					ModRM modrm = default(ModRM);

					// Get the details for the opcode we've built up so far.

					OpCode opCode;
					// For extended opcodes the ModRM reg field selects the opcode, so ModRM must
					// be read before the lookup. readModRM stops a second read below.
					if (OpCodes.IsExtendedOpCode(code))
					{
						modrm = new ModRM(Reader.ReadByte());
						readModRM = true;
						opCode = OpCodes.GetExtendedOpCode(code, modrm, prefixes);
					}
					else
					{
						opCode = OpCodes.GetMatchingOpCode(code, instructionLength);
					}

					// Returns false with the consumed bytes already read. CurrentInstruction keeps
					// the previous instruction.
					if (opCode.IsUnknown)
						return false;

					// Read the modrm and / or sib byte, if necessary.

					ScaleIndexBase sib = default(ScaleIndexBase);

					if (opCode.Form.HasFlag(OpCodeForm.ModRM) && !readModRM)
					{
						modrm = new ModRM((byte)Stream.ReadByte());
						readModRM = true;
					}

					int displacementLength = 0;
					if (readModRM)
					{
						switch (modrm.Mod)
						{
							case Mod.disp8:
								displacementLength = 1;
								break;
							// In this mode the displacement is read as 4 bytes.
							case Mod.disp16:
								displacementLength = 4;
								break;
						}

						// Mod 00 with rm 101 carries a 32-bit displacement with no base register
						// (RIP-relative in 64-bit mode). With mod 11, rm 101 is EBP itself and
						// brings no displacement.
						if (modrm.IndicatesDisp32)
							displacementLength = 4;

						if (modrm.IndicatesSib)
						{
							sib = new ScaleIndexBase((byte)Stream.ReadByte());

							// A SIB base of disp needs a 32-bit displacement when the Mod field
							// gave none.
							if (sib.Base == Base.disp && displacementLength == 0)
							{
								displacementLength = 4;
							}
						}
					}

					// Read and surface immediate and displacement values.

					int displacementValue = 0;
					switch (displacementLength)
					{
						case 0:
							break;

						case 1:
							// The signed byte is sign-extended into the int displacement.
							displacementValue = Reader.ReadSByte();
							break;

						case 4:
							displacementValue = Reader.ReadInt32();
							break;

						default:
							throw new InvalidOperationException("Unknown displacement");
					}

					// One operand is decoded per operand type, in the opcode's order.
					Operand[] operands = new Operand[opCode.OperandTypes.Length];

					// REX bits extend the register numbers to 0-15 in 64-bit code.
					int rexR = prefixes.HasFlag(Prefixes.Rex_r) ? 8 : 0;
					int rexX = prefixes.HasFlag(Prefixes.Rex_x) ? 8 : 0;
					int rexB = prefixes.HasFlag(Prefixes.Rex_b) ? 8 : 0;
					int ripRelativeOperand = -1;

					// In 64-bit code stack operations and near branches through a register or
					// memory work on 64 bits without a REX.W prefix.
					bool defaultsTo64 = this.Is64Bit && (opCode.Mnemonic == Mnemonic.push || opCode.Mnemonic == Mnemonic.pop ||
						opCode.Mnemonic == Mnemonic.call || opCode.Mnemonic == Mnemonic.jmp);

					for (int i = 0; i < operands.Length; i++)
					{
						var operandType = opCode.OperandTypes[i];

						var operandEncoding = operandType & OperandType.EncodingMask;
						var operandSize = operandType & (OperandType.DataTypeMask | OperandType.ExtendedDataTypeMask);
						var operandDetail = operandType & OperandType.SemanticMask;

						// The size is in bytes, so it is multiplied by 8 for the bit width
						// Register.Get expects.
						int instructionSize = this.DetermineOperandSize(operandSize, prefixes);
						if (defaultsTo64 && operandEncoding != OperandType.Immediate && instructionSize == 4)
							instructionSize = 8;

						switch (operandEncoding)
						{
							case OperandType.OpCodeReg:
								// The register number sits in the low 3 bits of the last opcode
								// byte. For example, 0x52 gives register 2.
								int regID = (code & 0x7) | rexB;

								var registerType = (RegisterType)((int)operandDetail >> 8);

								// The value in the rb field, in certain circumstances, indicates the bitness of the instruction. For example, in the first
								// group, REG(0, rb) indicates are byte instruction, not a word or dword one.

								var reg = Register.Get(regID, instructionSize * 8, registerType);
								if (reg == null)
									throw new InvalidOperationException("Unrecognized register");
								operands[i] = reg;
								break;

							// General-purpose register or memory address.
							// Takes its instruction width in bits from the associated operand type flag.
							case OperandType.ModRM:
								// The reg specifies the actual operand to use.
								if (modrm.Mod == Mod.reg)
								{
									switch (operandDetail)
									{
										case OperandType.GeneralPurposeRegister: // Ev, Gv, Rd
										case OperandType.GprOrAddress:
											registerType = RegisterType.GeneralPurpose;
											break;

										case OperandType.Mmx: // Pq, Qq
										case OperandType.MmxOrAddress:
											registerType = RegisterType.Mmx;
											break;

										case OperandType.Xmm: // Vq, Wq, Uq
										case OperandType.XmmOrAddress:
											registerType = RegisterType.Simd;
											break;

										case OperandType.FpuRegister: // Ed, Eq, Eb
										case OperandType.FpuOrAddress:
											registerType = RegisterType.Fpu;
											break;

										case OperandType.ControlRegister: // R, Cd
											registerType = RegisterType.Control;
											break;

										default:
											throw new InvalidOperationException("Unrecognized operand");
									}

									var modrmReg = Register.Get(modrm.RM | rexB, instructionSize * 8, registerType);
									if (modrmReg == null)
										throw new InvalidOperationException("Unrecognized operand");

									operands[i] = modrmReg;
								}

								// The reg specifies an address reference.
								else if (modrm.IndicatesDisp32 && this.Is64Bit)
								{
									// RIP-relative: the address counts from the end of the
									// instruction, known once the immediates are read.
									ripRelativeOperand = i;
								}
								else
								{
									operands[i] = this.CreateMemoryOperand(modrm, sib, rexX, rexB, (OperandSize)instructionSize, segmentOverride, displacementValue, prefixes);
								}
								break;

							case OperandType.Reg:
								var regRegID = modrm.Reg | rexR;

								// The value in the rb field, in certain circumstances, indicates the bitness of the instruction. For example, in the first
								// group, REG(0, rb) indicates are byte instruction, not a word or dword one.

								var regReg = Register.Get(regRegID, instructionSize * 8, (RegisterType)((int)operandDetail >> 8));
								if (regReg == null)
									throw new InvalidOperationException("Unrecognized register");
								operands[i] = regReg;
								break;

							case OperandType.FixedRegister:
								// The fixed register's number is held in bits 12 to 15 of the
								// operand type.
								int fixedRegIndex = ((int)operandType & 0xF000) >> 12;

								var fixedRegisterType = (RegisterType)((int)operandDetail >> 8);

								// The value in the rb field, in certain circumstances, indicates the bitness of the instruction. For example, in the first
								// group, REG(0, rb) indicates are byte instruction, not a word or dword one.

								var fr = Register.Get(fixedRegIndex, instructionSize * 8, fixedRegisterType);
								if (fr == null)
									throw new InvalidOperationException("Unrecognized register");
								operands[i] = fr;
								break;

							case OperandType.ImplicitPointerDI:
								// The string-instruction destination is an implicit memory
								// reference with no displacement and no segment override passed.
								operands[i] = new IndirectOperand((OperandSize)instructionSize, null, this.GetAddressRegister((int)Base.edi, prefixes), 0);
								break;

							case OperandType.ImplicitPointerSI:
								operands[i] = new IndirectOperand((OperandSize)instructionSize, null, this.GetAddressRegister((int)Base.esi, prefixes), 0);
								break;

							case OperandType.Immediate:
								switch (operandDetail)
								{
									case OperandType.JumpRelativeOffset:
										int immOffsetDelta;
										switch (instructionSize)
										{
											case 1:
												immOffsetDelta = Reader.ReadSByte();
												break;
											case 2:
												immOffsetDelta = Reader.ReadInt16();
												break;
											case 4:
												immOffsetDelta = Reader.ReadInt32();
												break;
											default:
												throw new InvalidOperationException("Unrecognized immediate size");
										}

										// The target is the stream position right after the offset
										// bytes, plus the signed offset. For example, with base
										// 0x400000 and "EB 05" at offset 0x10, the position after
										// is 0x12, so the target is 0x400017.
										operands[i] = new JumpTarget(virtualInstructionAddress, this.Stream.Position + this.StreamBaseAddress + immOffsetDelta);

										break;

									case OperandType.Address:
									case OperandType.JumpAbsoluteOffset:
										ulong ob;
										// The width of the address or absolute target follows the
										// address-size prefix, not the operand size.
										int addressSize = this.DetermineAddressSize(prefixes);
										switch (addressSize)
										{
											case 1:
												ob = Reader.ReadByte();
												break;
											case 2:
												ob = Reader.ReadUInt16();
												break;
											case 4:
												ob = Reader.ReadUInt32();
												break;
											case 8:
												ob = Reader.ReadUInt64();
												break;
											default:
												throw new InvalidOperationException("Unrecognized immediate size");
										}

										if (operandDetail == OperandType.JumpAbsoluteOffset)
											operands[i] = new JumpTarget(virtualInstructionAddress, (long)ob);
										else
											operands[i] = new IndirectOperand((OperandSize)instructionSize, segmentOverride, new ImmediateOperand((OperandSize)addressSize, (long)ob), 0);

										break;

									default:
										ulong immediateValue;
										switch (instructionSize)
										{
											case 1:
												immediateValue = Reader.ReadByte();
												break;
											case 2:
												immediateValue = Reader.ReadUInt16();
												break;
											case 4:
												immediateValue = Reader.ReadUInt32();
												break;
											case 8:
												immediateValue = Reader.ReadUInt64();
												break;
											default:
												throw new InvalidOperationException("Unrecognized immediate size");
										}

										operands[i] = new ImmediateOperand((OperandSize)instructionSize, (long)immediateValue);
										break;
								}
								break;

							default:
								throw new InvalidOperationException("Unrecognized operand type");
						}
					}

                    long instructionEndPosition = Stream.Position;
					if (ripRelativeOperand >= 0)
					{
						var size = (OperandSize)this.DetermineOperandSize(opCode.OperandTypes[ripRelativeOperand] & (OperandType.DataTypeMask | OperandType.ExtendedDataTypeMask), prefixes);
						var target = instructionEndPosition + this.StreamBaseAddress + displacementValue;
						operands[ripRelativeOperand] = new IndirectOperand(size, segmentOverride, new ImmediateOperand(OperandSize.Qword, target), 0);
					}

                    int finalInstructionLength = (int)(instructionEndPosition - instructionStartPosition);

                    byte[] finalInstructionBytes = new byte[finalInstructionLength];
                    // Rewinds to copy the raw instruction bytes, prefixes included. The read
                    // leaves the position at the end again for the next MoveNext.
                    Stream.Position = instructionStartPosition;
                    Stream.Read(finalInstructionBytes, 0, finalInstructionLength);

                    var instruction = new Ia32Instruction(finalInstructionBytes, virtualInstructionAddress, finalInstructionLength, prefixes, opCode, operands);
					CurrentInstruction = instruction;
					return true;
				}
			}
		}


		private int DetermineAddressSize(Prefixes prefixes)
		{
			// The address-size prefix halves the default: 4 bytes instead of 8 in 64-bit code, 2
			// instead of 4 in 32-bit code.
			if (this.Is64Bit)
				return prefixes.HasFlag(Prefixes.AddressSizeOverride) ? 4 : 8;
			return (prefixes).HasFlag(Prefixes.AddressSizeOverride) ? 2 : 4;
		}

		/// <summary>
		/// Returns the general-purpose register of the address size with the given number.
		/// </summary>
		private Register GetAddressRegister(int number, Prefixes prefixes)
		{
			return Register.Get(number, this.DetermineAddressSize(prefixes) * 8, RegisterType.GeneralPurpose);
		}

		/// <summary>
		/// Builds the memory operand of a ModRM byte whose mod is not 11: [base+disp] without an
		/// index, [base+index*scale+disp] with one. Without a base register the absolute address is
		/// the base, as an immediate.
		/// </summary>
		private Operand CreateMemoryOperand(ModRM modrm, ScaleIndexBase sib, int rexX, int rexB, OperandSize size, Register segment, int displacement, Prefixes prefixes)
		{
			if (modrm.IndicatesDisp32)
				return new IndirectOperand(size, segment, new ImmediateOperand(OperandSize.Dword, (uint)displacement), 0);

			if (!modrm.IndicatesSib)
				return new IndirectOperand(size, segment, this.GetAddressRegister(modrm.RM | rexB, prefixes), displacement);

			// A SIB base of 101 with mod 00 means a 32-bit displacement and no base register.
			Operand baseOperand;
			if (sib.Base == Base.disp && modrm.Mod == Mod.None)
			{
				baseOperand = new ImmediateOperand(OperandSize.Dword, (uint)displacement);
				displacement = 0;
			}
			else
			{
				baseOperand = this.GetAddressRegister((int)sib.Base | rexB, prefixes);
			}

			// Index 100 means no index, unless REX.X makes it R12.
			int index = (int)sib.Index | rexX;
			if (index == (int)Index.None)
				return new IndirectOperand(size, segment, baseOperand, displacement);
			return new IndexedOperand(size, segment, baseOperand, this.GetAddressRegister(index, prefixes), sib.ScaleFactor, displacement);
		}

		private int DetermineOperandSize(OperandType size, Prefixes prefixes)
		{
			int instructionSize;

			bool hasOperandSizePrefix = prefixes.HasFlag(Prefixes.OperandSizeOverride);
			// REX.W makes the variable operand size 64 bits.
			bool hasRexW = prefixes.HasFlag(Prefixes.Rex_w);
			bool hasAddressSizePrefix = prefixes.HasFlag(Prefixes.AddressSizeOverride);

			switch (size)
			{
				case OperandType.Byte: instructionSize = 1; break;
				case OperandType.Word: instructionSize = 2; break;
				case OperandType.Dword: instructionSize = 4; break;
				case OperandType.Qword:
				case OperandType.DDword: instructionSize = 8; break;
				case OperandType.DQWord: instructionSize = 16; break;
				case OperandType.PackedSingle: instructionSize = 16; break;
				case OperandType.OperandByteOrWord: instructionSize = hasOperandSizePrefix ? 1 : 2; break; // Size indicated by the OSP
				case OperandType.OperandWordOrDword: instructionSize = hasOperandSizePrefix ? 2 : 4; break;
				case OperandType.OperandWordDwordQword: instructionSize = hasRexW ? 8 : hasOperandSizePrefix ? 2 : 4; break;
				// The fword form is given 4 bytes here.
				case OperandType.OperandDwordOrFword: instructionSize = 4; break; // Will be padded out to 6 bytes for Descriptor operations
				case OperandType.AddressWordOrDword: instructionSize = hasAddressSizePrefix ? 2 : 4; break;
				case OperandType.DoubleFloatingPoint: instructionSize = 8; break;
				case OperandType.PseudoDescriptor: instructionSize = 6; break;
				case OperandType.ScalarPackedSingle: instructionSize = 4; break;
				case OperandType.TenBytes: instructionSize = 10; break;
				// The x87 state is 94 bytes in 16-bit form, 108 in 32-bit form.
				case OperandType.FpuState: instructionSize = hasOperandSizePrefix ? 94 : 108; break;
				default: throw new ArgumentException("Invalid operand size");
			}

			return instructionSize;
		}
	}
}
