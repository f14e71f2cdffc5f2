using System;
using System.IO;

namespace Melravik.Mirror.Ia32
{
	/// <summary>
	/// Provides methods for reading streams of Ia32 machine code.
	/// </summary>
	public class Ia32Reader
	{
		private long streamBaseAddress;
		private Stream stream;
		private BinaryReader reader;
		private Ia32Instruction currentInstruction;

		/// <summary>
		/// Initializes a new instance of the Ia32Reader class.
		/// </summary>
		/// <remarks><paramref name="streamBaseAddress"/> is the virtual memory address of the beginning of the stream. Disassembled instructions are
		/// assigned virtual addresses pointing back to the machine code where the instructions were decoded from. For example, a branch instruction
		/// which is disassembled will have the memory address to which it branches as an operand. That address usually follows the branch instruction
		/// in the stream.</remarks>
		public Ia32Reader(Stream stream, long streamBaseAddress)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			this.Stream = stream;
			this.StreamBaseAddress = streamBaseAddress;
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

				if (b == OpCodes.EscapeCode)
				{
					instructionLength = 2;
					// After the escape byte the code is shifted left so the next byte ORs into the
					// low byte. For example, 0F then 84 gives 0x0F84 with an opcode length of 2.
					code = code << 8;
				}

				else if (OpCodes.IsPrefix(b))
				{
					prefixes = prefixes | OpCodes.GetPrefixCode(b);

					// Prefix bytes do not form part of the opcode value. They still count in the
					// instruction bytes, because the start position was taken before the loop.
					code = 0;

					// The switch tests the whole accumulated set, so a case matches only while
					// that segment prefix is the only flag collected so far.
					switch (prefixes)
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

						// Outside disp8 mode, this addressing form carries a 32-bit displacement
						// with no base register.
						if (modrm.Mod != Mod.disp8 && modrm.AddressingForm32 == AddressingForm32.disp32)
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

					for (int i = 0; i < operands.Length; i++)
					{
						var operandType = opCode.OperandTypes[i];

						var operandEncoding = operandType & OperandType.EncodingMask;
						var operandSize = operandType & OperandType.OperandWordDwordQword;
						var operandDetail = operandType & OperandType.SemanticMask;

						// The size is in bytes, so it is multiplied by 8 for the bit width
						// Register.Get expects.
						int instructionSize = this.DetermineOperandSize(operandSize, prefixes);

						switch (operandEncoding)
						{
							case OperandType.OpCodeReg:
								// The register number sits in the low 3 bits of the last opcode
								// byte. For example, 0x52 gives register 2.
								int regID = code & 0x7;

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

									var modrmReg = Register.Get(modrm.RM, instructionSize * 8, registerType);
									if (modrmReg == null)
										throw new InvalidOperationException("Unrecognized operand");

									operands[i] = modrmReg;
								}

								// The reg specifies an address reference.
								else
								{
									var addy = new Address32Reference(
										modrm.AddressingForm32, instructionSize, segmentOverride, displacementValue, sib.ScaleFactor, sib.Index, sib.Base);

									operands[i] = addy;
								}
								break;

							case OperandType.Reg:
								var regRegID = modrm.Reg;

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
								operands[i] = new Address32Reference(AddressingForm32.edi, instructionSize, null, 0, 0, Index.eax, Base.eax);
								break;

							case OperandType.ImplicitPointerSI:
								operands[i] = new Address32Reference(AddressingForm32.esi, instructionSize, null, 0, 0, Index.eax, Base.eax);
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
										uint ob;
										// The width of the address or absolute target follows the
										// address-size prefix, not the operand size.
										switch (this.DetermineAddressSize(prefixes))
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
											default:
												throw new InvalidOperationException("Unrecognized immediate size");
										}

										if (operandDetail == OperandType.JumpAbsoluteOffset)
											operands[i] = new JumpTarget(virtualInstructionAddress, ob);
										else
											operands[i] = new Address32Reference(AddressingForm32.disp32, instructionSize, segmentOverride, (int)ob, 0, Index.eax, Base.eax);

										break;

									default:
										uint immediateValue;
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
											default:
												throw new InvalidOperationException("Unrecognized immediate size");
										}

										Immediate immediate = new Immediate(immediateValue);
										operands[i] = immediate;
										break;
								}
								break;

							default:
								throw new InvalidOperationException("Unrecognized operand type");
						}
					}

                    long instructionEndPosition = Stream.Position;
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
			// Returns 2 bytes when the address-size prefix is present, otherwise 4.
			return (prefixes).HasFlag(Prefixes.AddressSizeOverride) ? 2 : 4;
		}

		private int DetermineOperandSize(OperandType size, Prefixes prefixes)
		{
			int instructionSize;

			bool hasOperandSizePrefix = prefixes.HasFlag(Prefixes.OperandSizeOverride);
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
				case OperandType.OperandWordOrDword: case OperandType.OperandWordDwordQword: instructionSize = hasOperandSizePrefix ? 2 : 4; break;
				// The fword form is given 4 bytes here.
				case OperandType.OperandDwordOrFword: instructionSize = 4; break; // Will be padded out to 6 bytes for Descriptor operations
				case OperandType.AddressWordOrDword: instructionSize = hasAddressSizePrefix ? 2 : 4; break;
				case OperandType.DoubleFloatingPoint: instructionSize = 8; break;
				case OperandType.PseudoDescriptor: instructionSize = 6; break;
				default: throw new ArgumentException("Invalid operand size");
			}

			return instructionSize;
		}
	}
}
