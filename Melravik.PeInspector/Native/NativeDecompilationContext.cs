/*
 * Walks an Ia32 disassembly block by block and instruction by instruction, keeping for each
 * register and flag a lineage: the expression for its current value, its offset, type and
 * dependencies. Register and flag writes are deferred: SetOperand and SetFlag replace the lineage
 * and mark it pending, and FlushFlagsAndRegisters turns pending entries into assignment statements
 * to named variables when a new block starts or OnBranching is called. Memory writes become
 * statements at once. Reading a register that has no lineage creates a parameter variable and
 * records an external dependency. MoveNext must be called before anything that reads
 * CurrentOffset.
 */
using System;
using System.Collections.Generic;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;
using Melravik.Mirror.Ia32;
using Melravik.PeInspector.Reflection.Disassembly;

namespace Melravik.PeInspector.Native {
    internal class NativeDecompilationContext : DecompilationContext {
        private bool _isStackFrameAllocated;
        private int _stackFrameSize;
        private Ia32Disassembly _disassembly;
        private Register _returnRegister;
        /// <summary>
        /// Null until MoveNext enters the first block, which is how MoveNext tells that no block
        /// has been started yet.
        /// </summary>
        private IEnumerator<Ia32DisassemblyBlock> _blockEnumerator;
        private IEnumerator<Ia32Instruction> _blockInstructionEnumerator;
        private Ia32Instruction _currentInstruction;
        private bool _end;
        private IList<Statement> _statements;
        private IList<NativeDependency> _externalDependencies;
        /// <summary>
        /// Registers that have been written or read as parameters, so each one records at most a
        /// single external dependency.
        /// </summary>
        private IList<Register> _setRegisters;
        /// <summary>
        /// Registers whose lineage has not yet been assigned to a variable, in order of first write
        /// since the last flush; that order fixes the order of the flushed assignments.
        /// </summary>
        private IList<Register> _pendingRegisters;
        /// <summary>
        /// Current value of each register; after a flush this is the register's variable rather
        /// than the expression it was assigned.
        /// </summary>
        private Dictionary<Register, NativeVariableLineage> _registers;
        private Dictionary<Eflags, NativeVariableLineage> _flags;
        private IList<Eflags> _pendingFlags;
        private Dictionary<long, VariableReferenceExpression> _memoryVariables;
        /// <summary>
        /// Variables that registers are flushed into; the constructor fills in seven of them, and
        /// any other register gets a "$"-prefixed name on its first flush.
        /// </summary>
        private Dictionary<Register, VariableReferenceExpression> _registerVariables;
        private Dictionary<Eflags, VariableReferenceExpression> _flagVariables;

        /// <summary>
        /// Values pushed and popped by instruction handlers; it is separate from the memory stack
        /// frame and never produces statements.
        /// </summary>
        private Stack<NativeVariableLineage> _stack;

        /// <summary>
        /// RCX, RDX, R8 and R9 are named arg0 to arg3, which is the order in which the Windows x64
        /// calling convention passes the first four integer arguments; RAX, R10 and R11 become loc0
        /// to loc2.
        /// </summary>
        public NativeDecompilationContext(Ia32Disassembly disassembly, Register returnRegister) {
            if (disassembly == null) throw new ArgumentNullException("disassembly");
            this._flags = new Dictionary<Eflags, NativeVariableLineage>();
            this._pendingFlags = new List<Eflags>();
            this._stack = new Stack<NativeVariableLineage>();
            this._statements = new List<Statement>();
            this._registers = new Dictionary<Register, NativeVariableLineage>();
            this._externalDependencies = new List<NativeDependency>();
            this._setRegisters = new List<Register>();
            this._pendingRegisters = new List<Register>();
            this._memoryVariables = new Dictionary<long, VariableReferenceExpression>();
            this._registerVariables = new Dictionary<Register, VariableReferenceExpression>();
            this._flagVariables = new Dictionary<Eflags, VariableReferenceExpression>();
            this.Disassembly = disassembly;
            this.ReturnRegister = returnRegister;
            // The block enumerator is obtained but not advanced here; the first MoveNext advances
            // it.
            this._blockEnumerator = disassembly.Blocks.GetEnumerator();
            this._registerVariables.Add(Registers.RCX, new UnboundVariableReferenceExpression("arg0"));
            this._registerVariables.Add(Registers.RDX, new UnboundVariableReferenceExpression("arg1"));
            this._registerVariables.Add(Registers.R8, new UnboundVariableReferenceExpression("arg2"));
            this._registerVariables.Add(Registers.R9, new UnboundVariableReferenceExpression("arg3"));
            this._registerVariables.Add(Registers.RAX, new UnboundVariableReferenceExpression("loc0"));
            this._registerVariables.Add(Registers.R10, new UnboundVariableReferenceExpression("loc1"));
            this._registerVariables.Add(Registers.R11, new UnboundVariableReferenceExpression("loc2"));
        }

        public bool IsStackFrameAllocated {
            get { return this._isStackFrameAllocated; }
            private set { this._isStackFrameAllocated = value; }
        }

        public int StackFrameSize {
            get { return this._stackFrameSize; }
            private set { this._stackFrameSize = value; }
        }

        /// <summary>
        /// Sizes add up: allocating 32 and then 16 leaves StackFrameSize at 48 and emits two
        /// localloc statements, each with its own size as a double constant.
        /// </summary>
        public void AllocateStackFrame(int size) {
            this.IsStackFrameAllocated = true;
            this.StackFrameSize += size;
            this.Statements.Add(new ExpressionStatement(new LocalAllocExpression(ConstantExpression.FromValue((double)size))));
        }

        /// <summary>
        /// Only reduces the running size; IsStackFrameAllocated stays set and no statement is
        /// emitted.
        /// </summary>
        public void DeallocateStackFrame(int size) {
            this.StackFrameSize -= size;
        }

        /// <summary>
        /// Compares register numbers rather than identity, so any general-purpose register that
        /// shares ESP's number matches, whatever its size.
        /// </summary>
        public bool IsStackPointer(Register register) {
            if (register == null) throw new ArgumentNullException("register");
            return register.Type == RegisterType.GeneralPurpose && register.Number == Registers.ESP.Number;
        }

        public Ia32Disassembly Disassembly {
            get { return this._disassembly; }
            private set { this._disassembly = value; }
        }

        /// <summary>
        /// The register that holds a procedure's result: EAX in 32-bit code, RAX in 64-bit code.
        /// </summary>
        public Register ReturnRegister {
            get { return this._returnRegister; }
            private set { this._returnRegister = value; }
        }

        public Ia32Instruction CurrentInstruction {
            get { return this._currentInstruction; }
            private set { this._currentInstruction = value; }
        }

        public long CurrentOffset {
            // Dereferences CurrentInstruction, which is null before the first MoveNext and after
            // End, so reading this then throws a NullReferenceException.
            get { return this.CurrentInstruction.Offset; }
        }

        public bool End {
            get { return this._end; }
            private set { this._end = value; }
        }

        public bool MoveNext() {
            if (this.End) return false;
            // Tries to advance within the current block first and falls back to the next block
            // only when the block is exhausted or none has been entered yet.
            bool next = (this._blockInstructionEnumerator != null && this._blockInstructionEnumerator.MoveNext());
            if (!next) {
                next = this._blockEnumerator.MoveNext();
                if (!next) {
                    this.End = true;
                }
                else {
                    this._blockInstructionEnumerator = this._blockEnumerator.Current.Instructions.GetEnumerator();
                    this._blockInstructionEnumerator.MoveNext();
                }
                // Runs both when a new block is entered and when the blocks run out, so the last
                // block's pending values are still flushed; the flush happens before the new
                // block's first instruction is handled.
                this.OnNextBlock();
            }
            // End leaves CurrentInstruction null, and later calls return false without touching
            // the enumerators.
            this.CurrentInstruction = (next ? this._blockInstructionEnumerator.Current : null);
            return next;
        }

        private void OnNextBlock() {
            this.FlushFlagsAndRegisters();
        }

        /// <summary>
        /// Flags are flushed before registers. Each pending entry emits "variable = value" and its
        /// lineage is replaced by one whose value is that variable, keeping offset, type and
        /// dependencies. For example, if a register's lineage is x + 1, the flush emits v = x + 1,
        /// and later reads see v instead of inlining x + 1 again.
        /// </summary>
        private void FlushFlagsAndRegisters() {
            foreach (Eflags flag in this._pendingFlags) {
                NativeVariableLineage lineage = this._flags[flag];
                Expression valueExpression = lineage.Value;
                Expression varForFlag = this.GetVariableForFlag(flag);
                this.Statements.Add(new AssignmentStatement(varForFlag, valueExpression));
                this._flags[flag] = new NativeVariableLineage(varForFlag, lineage.InstructionOffset, lineage.InferredType, lineage.Dependencies);
            }
            this._pendingFlags.Clear();
            foreach (Register reg in this._pendingRegisters) {
                NativeVariableLineage lineage = this._registers[reg];
                Expression valueExpression = lineage.Value;
                Expression varForReg = this.GetVariableForRegister(reg);
                this.Statements.Add(new AssignmentStatement(varForReg, valueExpression));
                this._registers[reg] = new NativeVariableLineage(varForReg, lineage.InstructionOffset, lineage.InferredType, lineage.Dependencies);
            }
            this._pendingRegisters.Clear();
        }

        public IList<Statement> Statements {
            get { return this._statements; }
            private set { this._statements = value; }
        }

        /// <summary>
        /// Emits the pending flag and register assignments at the current point in Statements, so
        /// anything added afterward comes after them.
        /// </summary>
        public void OnBranching() {
            this.FlushFlagsAndRegisters();
        }

        public IList<NativeDependency> ExternalDependencies {
            get { return this._externalDependencies; }
            private set { this._externalDependencies = value; }
        }

        /// <summary>
        /// A flag that is read before any write gets a Boolean workspace variable named "initial"
        /// plus the flag name. It is stored, so repeated reads share it, and unlike registers no
        /// external dependency is recorded.
        /// </summary>
        public NativeVariableLineage GetFlag(Eflags flag) {
            NativeVariableLineage lineage;
            if (!this._flags.TryGetValue(flag, out lineage)) {
                lineage = new NativeVariableLineage(new BoundVariableReferenceExpression(new WorkspaceVariable("initial" + flag.ToString(), SystemTypes.Boolean)), this.CurrentOffset, SystemTypes.Boolean);
                this._flags.Add(flag, lineage);
            }
            return lineage;
        }

        /// <summary>
        /// Overwrites any earlier lineage for the flag and marks the flag as pending, so that the
        /// next flush assigns it before the pending registers.
        /// </summary>
        public void SetFlag(Eflags flag, Expression value, params NativeVariableLineage[] dependencies) {
            NativeVariableLineage lineage = new NativeVariableLineage(value, this.CurrentOffset, SystemTypes.Boolean, dependencies);
            this._flags[flag] = lineage;
            if (!this._pendingFlags.Contains(flag)) this._pendingFlags.Add(flag);
        }

        /// <summary>
        /// Carry is expressed as the value falling outside 0 to 4294967295, and Overflow as falling
        /// outside the signed 32-bit range; these are symbolic comparisons, not computed bits.
        /// Together with SetLogicalFlags this sets six flags, pending in the order Carry, Overflow,
        /// AuxCarry, Zero, Sign, Parity if none were pending.
        /// </summary>
        public void SetArithmeticFlags(NativeVariableLineage lineage) {
            if (lineage == null) throw new ArgumentNullException("lineage");
            Expression expr = lineage.Value;

            SetFlag(Eflags.Carry, expr < ConstantExpression.ZeroInt || expr > ConstantExpression.FromValue(4294967295), lineage);
            SetFlag(Eflags.Overflow, expr < ConstantExpression.FromValue(-2147483648) || expr > ConstantExpression.FromValue(2147483647), lineage);
            SetFlag(Eflags.AuxCarry, new BoundFunctionCallExpression(IntrinsicFunctions.AuxCarryFunction, new Expression[] { expr }), lineage);
            SetLogicalFlags(lineage);
        }

        /// <summary>
        /// Sets only Zero, Sign and Parity; Carry, Overflow and AuxCarry keep whatever lineage they
        /// had.
        /// </summary>
        public void SetLogicalFlags(NativeVariableLineage lineage) {
            if (lineage == null) throw new ArgumentNullException("lineage");
            Expression expr = lineage.Value;
            SetFlag(Eflags.Zero, Expression.Equality(expr, ConstantExpression.ZeroInt), lineage);
            SetFlag(Eflags.Sign, expr < ConstantExpression.ZeroInt, lineage);
            SetFlag(Eflags.Parity, new BoundFunctionCallExpression(IntrinsicFunctions.ParityFunction, new Expression[] { expr }), lineage);
        }

        private VariableReferenceExpression GetVariableForAddress(long address) {
            VariableReferenceExpression variable;
            if (this._memoryVariables.TryGetValue(address, out variable)) return variable;
            variable = new UnboundVariableReferenceExpression("var" + address.ToString("X"));
            this._memoryVariables.Add(address, variable);
            return variable;
        }

        /// <summary>
        /// Caching keeps a register bound to one variable across all flushes, so every assignment
        /// to it targets the same name.
        /// </summary>
        private VariableReferenceExpression GetVariableForRegister(Register register) {
            if (register == null) throw new ArgumentNullException("register");
            VariableReferenceExpression variable;
            if (this._registerVariables.TryGetValue(register, out variable)) return variable;
            variable = new UnboundVariableReferenceExpression("$" + register.Name);
            this._registerVariables.Add(register, variable);
            return variable;
        }

        private VariableReferenceExpression GetVariableForFlag(Eflags flag) {
            VariableReferenceExpression variable;
            if (this._flagVariables.TryGetValue(flag, out variable)) return variable;
            variable = new UnboundVariableReferenceExpression("$" + flag.ToString());
            this._flagVariables.Add(flag, variable);
            return variable;
        }

        // Does not use the context memory cache
        public NativeVariableLineage OperandToLineage(Operand operand) {
            // Dispatches on runtime type in the order register, indirect, indexed, immediate, jump
            // target; base and index operands recurse back through here.
            if (operand == null) throw new ArgumentNullException("operand");
            NativeVariableLineage lineage;
            Register register = operand as Register;
            if (register != null) {
                lineage = this.RegisterOperandToLineage(register);
            }
            else {
                IndirectOperand indirect = operand as IndirectOperand;
                if (indirect != null) {
                    lineage = this.IndirectOperandToLineage(indirect);
                }
                else {
                    IndexedOperand indexed = operand as IndexedOperand;
                    if (indexed != null) {
                        lineage = this.IndexedOperandToLineage(indexed);
                    }
                    else {
                        ImmediateOperand immediate = operand as ImmediateOperand;
                        if (immediate != null) {
                            lineage = this.ImmediateOperandToLineage(immediate);
                        }
                        else {
                            JumpTarget jumpTarget = operand as JumpTarget;
                            if (jumpTarget != null) {
                                lineage = this.JumpTargetOperandToLineage(jumpTarget);
                            }
                            else {
                                throw new UnsupportedOperandException(operand);
                            }
                        }
                    }
                }
            }
            return lineage;
        }

        private NativeVariableLineage JumpTargetOperandToLineage(JumpTarget jumpTarget) {
            // The target offset becomes a numeric constant typed IntPtr; like the other constants
            // here it is converted to double first.
            return new NativeVariableLineage(ConstantExpression.FromValue((double)jumpTarget.TargetOffset), this.CurrentOffset, SystemTypes.IntPtr, null);
        }

        /// <summary>
        /// A register read before any write becomes a workspace variable named after the register
        /// plus "Param", with its default type. The lineage is cached but not marked pending, so no
        /// assignment is emitted for it.
        /// </summary>
        private NativeVariableLineage RegisterOperandToLineage(Register register) {
            NativeVariableLineage lineage;
            if (!this._registers.TryGetValue(register, out lineage)) {
                Type dataType = this.DetermineDefaultDataType(register);
                lineage = new NativeVariableLineage(new BoundVariableReferenceExpression(new WorkspaceVariable(register.Name + "Param", dataType)), this.CurrentOffset, dataType);
                this._registers.Add(register, lineage);
                if (!this._setRegisters.Contains(register)) {
                    this._setRegisters.Add(register);
                    this.ExternalDependencies.Add(new NativeRegisterDependency(this.CurrentOffset, register));
                }
            }
            return lineage;
        }

        /// <summary>
        /// The displacement is added as a positive constant or subtracted as its magnitude: -8
        /// yields base - 8 rather than base + -8, and 0 adds nothing. The lineage is typed IntPtr
        /// whatever the size of the target.
        /// </summary>
        private NativeVariableLineage IndirectOperandToLineage(IndirectOperand indirect) {
            NativeVariableLineage lineage;
            Expression baseExpression = this.OperandToLineage(indirect.BaseOperand).Value;
            Expression expr = baseExpression;
            if (indirect.Displacement > 0) expr = expr + ConstantExpression.FromValue((double)indirect.Displacement);
            else if (indirect.Displacement < 0) expr = expr - ConstantExpression.FromValue((double)(-indirect.Displacement));
            expr = new IndirectExpression(expr);
            lineage = new NativeVariableLineage(expr, this.CurrentOffset, SystemTypes.IntPtr, null);
            return lineage;
        }

        /// <summary>
        /// With an index, the address expression is index * scale plus or minus the displacement,
        /// used as an indexer on the base; for example, index i, scale 4 and displacement 16 give
        /// base[i * 4 + 16].
        /// </summary>
        private NativeVariableLineage IndexedOperandToLineage(IndexedOperand indexed) {
            NativeVariableLineage lineage;
            Expression baseExpression = this.OperandToLineage(indexed.BaseOperand).Value;
            Expression expr = null;
            if (indexed.IndexOperand != null) {
                expr = this.OperandToLineage(indexed.IndexOperand).Value;
                expr = expr * ConstantExpression.FromValue((double)indexed.Scale);
                if (indexed.Displacement > 0) expr = expr + ConstantExpression.FromValue((double)indexed.Displacement);
                else if (indexed.Displacement < 0) expr = expr - ConstantExpression.FromValue((double)(-indexed.Displacement));
            }
            else {
                // Without an index, the displacement alone becomes the indexer argument, so a zero
                // displacement gives base[0].
                expr = ConstantExpression.FromValue((double)indexed.Displacement);
            }
            Expression deref;
            if (expr != null) deref = new IndexerExpression(baseExpression, new Expression[] { expr });
            else deref = new IndirectExpression(baseExpression);
            lineage = new NativeVariableLineage(deref, this.CurrentOffset, SystemTypes.IntPtr, null);
            return lineage;
        }

        private NativeVariableLineage ImmediateOperandToLineage(ImmediateOperand immediate) {
            NativeVariableLineage lineage = new NativeVariableLineage(ConstantExpression.FromValue((double)immediate.Value), this.CurrentOffset, SystemTypes.IntPtr, null);
            return lineage;
        }

        public NativeVariableLineage LoadOperand(Operand operand) {
            if (operand == null) throw new ArgumentNullException("operand");
            return this.OperandToLineage(operand);
        }

        /// <summary>
        /// Stamps the new lineage with CurrentOffset and returns it, so callers can pass it on as a
        /// dependency or to SetArithmeticFlags.
        /// </summary>
        public NativeVariableLineage SetOperand(Operand operand, Expression value, Type inferredType, params NativeVariableLineage[] dependencies) {
            if (value == null) throw new ArgumentNullException("value");
            if (inferredType == null) throw new ArgumentNullException("inferredType");

            NativeVariableLineage lineage = new NativeVariableLineage(value, this.CurrentOffset, inferredType, dependencies);
            this.SetOperand(operand, lineage);
            return lineage;
        }

        public void SetOperand(Operand operand, NativeVariableLineage lineage) {
            if (operand == null) throw new ArgumentNullException("operand");
            if (lineage == null) throw new ArgumentNullException("lineage");
            // Register writes are deferred. Several writes to the same register within one block
            // flush as a single assignment of the last value, because the register stays pending
            // once and only its lineage is replaced. Marking it as set also stops a later read
            // from recording it as an external dependency.
            Register register = operand as Register;
            if (register != null) {
                this._registers[register] = lineage;
                if (!this._setRegisters.Contains(register)) this._setRegisters.Add(register);
                if (!this._pendingRegisters.Contains(register)) this._pendingRegisters.Add(register);
            }
            else {
                // Any other destination is turned into an expression and assigned at once, so
                // memory writes appear in Statements before the pending register assignments of
                // the same block.
                Expression expr = this.OperandToLineage(operand).Value;
                this.Statements.Add(new AssignmentStatement(expr, lineage.Value));
            }
        }

        /// <summary>
        /// After a call the return register holds the call's result, so later reads use the
        /// register's variable instead of what the register held before the call.
        /// </summary>
        public void SetCallResult() {
            // The lineage is neither marked pending nor added to the set registers, so no
            // assignment statement is emitted for the result.
            this._registers[this.ReturnRegister] = new NativeVariableLineage(this.GetVariableForRegister(this.ReturnRegister), this.CurrentOffset, this.DetermineDefaultDataType(this.ReturnRegister));
        }

        /// <summary>
        /// General-purpose, MMX, SIMD and segment registers get a type from their size;
        /// performance, test-data and control registers get Double; any other register type gets
        /// Int32.
        /// </summary>
        private Type DetermineDefaultDataType(Register register) {
            if (register == null) throw new ArgumentNullException("register");
            Type retval;
            switch (register.Type) {
                case RegisterType.GeneralPurpose:
                case RegisterType.Mmx:
                case RegisterType.Simd:
                case RegisterType.Segment:
                    retval = NativeDecompiler.GetTypeForOperandSize(register.Size, true);
                    break;
                case RegisterType.Performance:
                case RegisterType.TestData:
                case RegisterType.Control:
                    retval = SystemTypes.Double;
                    break;
                default:
                    retval = SystemTypes.Int32;
                    break;
            }
            return retval;
        }

        /// <summary>
        /// The pushed lineage is stamped with the current instruction's offset.
        /// </summary>
        public void Push(Expression value, Type inferredType, params NativeVariableLineage[] dependencies) {
            this.Push(new NativeVariableLineage(value, this.CurrentOffset, inferredType, dependencies));
        }

        public void Push(NativeVariableLineage lineage) {
            this._stack.Push(lineage);
        }

        /// <summary>
        /// Stack&lt;T&gt;.Pop throws InvalidOperationException when nothing has been pushed.
        /// </summary>
        public NativeVariableLineage Pop() {
            NativeVariableLineage value = this._stack.Pop();

            return value;
        }
    }
}
