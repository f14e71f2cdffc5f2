using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.ObjectGraphs;
using Label = Melravik.Lexical.Coding.Label;
using SystemTypes = Melravik.Mirror.CliMetadata.SystemTypes;

namespace Melravik.PeInspector.Reflection.Disassembly.Flow
{
    internal abstract class FlowAnalyzer
    {
        /// <summary>
        /// The backing fields are hidden from the debugger so that its views show only the
        /// properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MsilDecompilationContext contextValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FlowAnalyzer parentAnalyzerValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int blockStartOffsetValue;
        /// <summary>
        /// Shared by the whole analyzer tree, since child analyzers take it from their parent. The
        /// position, evaluation stack and recorded statements all live in it.
        /// </summary>
        protected MsilDecompilationContext Context
        {
            get { return this.contextValue; }
            private set { this.contextValue = value; }
        }

        /// <summary>
        /// Null only for the root analyzer. CanExtendBlockTo, ExtendBlockTo, DeclareExternal and
        /// branch analysis climb this chain.
        /// </summary>
        public FlowAnalyzer ParentAnalyzer
        {
            get { return this.parentAnalyzerValue; }
            private set { this.parentAnalyzerValue = value; }
        }

        public int BlockStartOffset
        {
            get { return this.blockStartOffsetValue; }
            private set { this.blockStartOffsetValue = value; }
        }

        /// <summary>
        /// Exclusive end of the block. After construction it changes only through ExtendBlockTo,
        /// which first lengthens the parent when needed.
        /// </summary>
        private int _blockEndOffset;
        public int BlockEndOffset
        {
            get { return _blockEndOffset; }
        }

        /// <summary>
        /// The root can always grow. A child can grow when its parent already reaches
        /// proposedEndOffset, or when the parent can itself grow that far, so the answer comes from
        /// climbing until an ancestor is long enough or the root is reached.
        /// </summary>
        public virtual bool CanExtendBlockTo(int proposedEndOffset)
        {
            return ParentAnalyzer == null || ParentAnalyzer.BlockEndOffset >= proposedEndOffset || ParentAnalyzer.CanExtendBlockTo(proposedEndOffset);
        }

        /// <summary>
        /// Throws InvalidOperationException when CanExtendBlockTo refuses. Otherwise it grows the
        /// parent first when the parent ends earlier, then this block. Example: child ends at 0x20,
        /// parent at 0x18; extending to 0x24 sets the parent to 0x24 and then the child.
        /// </summary>
        public void ExtendBlockTo(int newEndOffset)
        {
            if (!CanExtendBlockTo(newEndOffset))
                throw new InvalidOperationException();
            
            if (ParentAnalyzer != null && ParentAnalyzer.BlockEndOffset < newEndOffset)
            {
                ParentAnalyzer.ExtendBlockTo(newEndOffset);
            }

            _blockEndOffset = newEndOffset;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int bodyStartOffsetValue;
        /// <summary>
        /// Start of the statements of the body. The part of the block before it, such as the
        /// leading jump of a while loop, belongs to the block only.
        /// </summary>
        public int BodyStartOffset
        {
            get { return this.bodyStartOffsetValue; }
            protected set { this.bodyStartOffsetValue = value; }
        }
        
        private int _bodyEndOffset;
        /// <summary>
        /// Exclusive end of the body. The setter throws ArgumentException for values past
        /// BlockEndOffset.
        /// </summary>
        public int BodyEndOffset
        {
            get { return _bodyEndOffset; }
            set
            {
                if (value > BlockEndOffset)
                    throw new ArgumentException(Messages.BodyEndOffsetOutOfRangeMessage);

                _bodyEndOffset = value;
            }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<LocalVariable> externalLocalReferencesValue;
        /// <summary>
        /// Locals this analyzer found used both inside its block and outside its body.
        /// AnalyzeInnerBlock in the parent reads them after Analyze and declares them.
        /// </summary>
        public List<LocalVariable> ExternalLocalReferences
        {
            get { return this.externalLocalReferencesValue; }
            private set { this.externalLocalReferencesValue = value; }
        }
        
        /// <summary>
        /// Places the declaration in the nearest statement list up the parent chain: this
        /// analyzer's active block if it has one, otherwise the parent's, and so on. It throws when
        /// no analyzer in the chain has an active block, for example once every body has exited.
        /// </summary>
        public void DeclareExternal(VariableDeclarationStatement declaration)
        {
            if (declaration == null)
                throw new ArgumentNullException("declaration");

            if (ActiveStatementBlock != null)
            {
                ActiveStatementBlock.Add(declaration);
            }
            else if (ParentAnalyzer != null)
            {
                ParentAnalyzer.DeclareExternal(declaration);
            }
            else
            {
                throw new InvalidOperationException("No active statement block");
            }
        }

        /// <summary>
        /// Validates the offsets and stores them. The block end goes straight into the field
        /// because the BodyEndOffset setter compares against it.
        /// </summary>
        protected FlowAnalyzer(MsilDecompilationContext context, int blockStartOffset, int blockEndOffset, int bodyStartOffset, int bodyEndOffset)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (blockStartOffset < 0)
                throw new ArgumentOutOfRangeException("blockStartOffset", blockStartOffset, "Value must be >= 0");

            if (blockEndOffset < blockStartOffset)
                throw new ArgumentOutOfRangeException("blockEndOffset", blockEndOffset, "Value must be >= blockStartOffset");

            if (bodyStartOffset < 0)
                throw new ArgumentOutOfRangeException("bodyStartOffset", bodyStartOffset, "Value must be >= 0");

            if (bodyEndOffset < 0)
                throw new ArgumentOutOfRangeException("bodyEndOffset", bodyEndOffset, "Value must be >= bodyStartOffset");

            Context = context;

            BlockStartOffset = blockStartOffset;
            _blockEndOffset = blockEndOffset;

            BodyStartOffset = bodyStartOffset;
            // Must follow the block end assignment, since the setter rejects a body end beyond
            // BlockEndOffset.
            BodyEndOffset = bodyEndOffset;

            // Starts empty; Analyze fills it while classifying the context's locals.
            ExternalLocalReferences = new List<LocalVariable>();
        }

        /// <summary>
        /// Child constructor: it reuses the parent's context and records the parent, which links
        /// the new analyzer into the chains used for extension, declarations and branch handling.
        /// </summary>
        protected FlowAnalyzer(FlowAnalyzer parentAnalyzer, int blockStartOffset, int blockEndOffset, int bodyStartOffset, int bodyEndOffset)
            : this(parentAnalyzer.Context, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
        {
            if (parentAnalyzer == null)
                throw new ArgumentNullException("parentAnalyzer");

            ParentAnalyzer = parentAnalyzer;
        }

        public override string ToString()
        {
            // Example: block 0x10 to 0x40 with body 0x12 to 0x30 prints Block=[0010, 0040],
            // Body=[0012, 0030].
            return string.Format("Block=[{0:X4}, {1:X4}], Body=[{2:X4}, {3:X4}]", BlockStartOffset, BlockEndOffset, BodyStartOffset, BodyEndOffset);
        }
        
        public bool BlockContains(int offset)
        {
            // Half-open range: an instruction at BlockEndOffset is outside, belonging to what
            // follows the block.
            return offset >= BlockStartOffset && offset < BlockEndOffset;
        }

        public bool BodyContains(int offset)
        {
            return offset >= BodyStartOffset && offset < BodyEndOffset;
        }

        private IList<Statement> _activeStatementBlock;
        /// <summary>
        /// The list that statements produced in this flow are added to. Setting the same list again
        /// raises no event, and OnExitBody sets it to null.
        /// </summary>
        public IList<Statement> ActiveStatementBlock
        {
            get { return _activeStatementBlock; }
            protected set
            {
                if (value != _activeStatementBlock)
                {
                    _activeStatementBlock = value;
                    OnActiveStatementBlockChanged();
                }
            }
        }

        #region ActiveStatementBlockChanged
        public event EventHandler ActiveStatementBlockChanged;

        protected virtual void OnActiveStatementBlockChanged()
        {
            if (ActiveStatementBlockChanged != null)
                ActiveStatementBlockChanged(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Tries to read the current offset as the head of a do-loop closed by a backward
        /// conditional branch. It returns an unrun LoopFlowAnalyzer whose parent is
        /// Context.CurrentFlow, or null. When endOffsetLowerLimit has a value, the closing branch
        /// must start after it.
        /// </summary>
        protected LoopFlowAnalyzer TryGetDoLoopContext(int? endOffsetLowerLimit)
        {
            MsilDecompilationContext context = Context;

            // The head must be a block start, and control must be able to fall into it: no
            // transition ends just before it, it is the body's start, or the preceding transition
            // is conditional.
            if (context.IsBlockStart())
            {
                MsilTransition conditionalTransition = context.GetTransitionJustBefore(context.CurrentOffset);
                if (conditionalTransition == null || BodyStartOffset == context.CurrentOffset || conditionalTransition.IsConditional)
                {
                    IEnumerable<MsilBranch> branches = context.FindBranchesTo(context.CurrentOffset);
                    MsilBranch earlyBranch = null;

                    // Keeps conditional branches back to this offset that start inside the body,
                    // after the limit and after the head. Among several, the largest source offset
                    // wins, so the loop reaches the last of them.
                    foreach (MsilBranch branch in branches)
                    {
                        if (branch.IsConditional && BodyContains(branch.SourceOffset) &&
                            (!endOffsetLowerLimit.HasValue || (branch.SourceOffset > endOffsetLowerLimit.Value)) &&
                            branch.SourceOffset > Context.CurrentOffset &&
                            (earlyBranch == null || branch.SourceOffset >= earlyBranch.SourceOffset))
                        {
                            earlyBranch = branch;
                        }
                    }

                    if (earlyBranch != null)
                    {
                        LoopStatement loopStatement = new LoopStatement(null);
                        int blockStartOffset = context.CurrentOffset;
                        int blockEndOffset = context.GetBlockEnd(earlyBranch.SourceOffset);
                        int previousEndOffset = context.GetBlockStartBefore(earlyBranch.SourceOffset);
                        previousEndOffset = earlyBranch.SourceOffset;
                        // The body ends, exclusively, at the instruction just before the back
                        // branch. The block still holds that instruction and the branch, outside
                        // the body.
                        previousEndOffset = context.GetInstructionJustBefore(previousEndOffset).Offset;

                        LoopFlowAnalyzer analyzer = new LoopFlowAnalyzer(Context.CurrentFlow, loopStatement, blockStartOffset, blockEndOffset, blockStartOffset, previousEndOffset);

                        return analyzer;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to read the current unconditional forward jump as the entry of a while loop: the
        /// jump leads to condition code that later branches back to the instruction after the jump.
        /// Example: br at 0x10 (next 0x12) targets 0x30, and a branch at 0x36 returns to 0x12; the
        /// body becomes 0x12 to 0x30 and the block runs from 0x10 to the block end after 0x36.
        /// </summary>
        protected LoopFlowAnalyzer TryGetWhileLoopAnalyzer(MsilBranch branch)
        {
            MsilDecompilationContext context = Context;
            Instruction instruction = context.CurrentInstruction;
            MsilBranch transition = context.GetTransitionAt(instruction.Offset) as MsilBranch;

            if (transition != null && transition.TargetOffset > instruction.Offset && !transition.IsConditional)
            {
                MsilBranch earlyBranch = null;
                IEnumerable<MsilBranch> branches = context.FindBranchesTo(instruction.NextOffset);

                // Among branches back to the instruction after the jump, takes the one with the
                // smallest source offset at or after the jump's target.
                foreach (MsilBranch jump in branches)
                {
                    if (jump.SourceOffset >= transition.TargetOffset && (earlyBranch == null || jump.SourceOffset < earlyBranch.SourceOffset))
                    {
                        earlyBranch = jump;
                    }
                }

                if (earlyBranch != null && earlyBranch.TargetOffset == instruction.NextOffset)
                {
                    int blockStartOffset = context.CurrentOffset;
                    int bodyStartOffset = context.CurrentInstruction.NextOffset;
                    int blockEndOffset = context.GetBlockEnd(earlyBranch.SourceOffset);

                    // Only this while form sets EvaluateInitially; the do-loop form leaves it
                    // unset.
                    LoopStatement loopStatement = new LoopStatement(null) { EvaluateInitially = true };
                    LoopFlowAnalyzer analyzer = new LoopFlowAnalyzer(Context.CurrentFlow, loopStatement, blockStartOffset, blockEndOffset, bodyStartOffset, transition.TargetOffset);
                    
                    return analyzer;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the clause with the greatest try length among those starting at tryOffset whose
        /// try end lies inside this body, or null if none. A try ending exactly at BodyEndOffset is
        /// rejected, because BodyContains excludes the end.
        /// </summary>
        protected ExceptionHandlingClause GetLongestTryBlock(int tryOffset)
        {
            ExceptionHandlingClause longestTryBlock = null;

            foreach (ExceptionHandlingClause c in Context.MethodBody.ExceptionHandlingClauses)
            {
                if (c.TryOffset == tryOffset && BodyContains(c.TryOffset + c.TryLength) &&
                    (longestTryBlock == null || c.TryLength > longestTryBlock.TryLength))
                {
                    longestTryBlock = c;
                }
            }

            return longestTryBlock;
        }
        
        /// <summary>
        /// Entry for an unconditional branch met in this flow. AnalyzeInnerBranch does the work,
        /// with this flow as the one receiving statements.
        /// </summary>
        protected virtual void AnalyzeLocalBranch(MsilBranch branch)
        {
            AnalyzeInnerBranch(branch, this);
        }

        /// <summary>
        /// Climbs to the root, keeping innerFlow as the flow that met the branch. The root first
        /// tries a while loop run inside innerFlow, and otherwise emits a return or a goto. Either
        /// path moves the position past the branch instruction.
        /// </summary>
        protected virtual void AnalyzeInnerBranch(MsilBranch branch, FlowAnalyzer innerFlow)
        {
            MsilDecompilationContext context = Context;

            if (ParentAnalyzer != null)
            {
                ParentAnalyzer.AnalyzeInnerBranch(branch, innerFlow);
            }
            else
            {
                LoopFlowAnalyzer whileContext = TryGetWhileLoopAnalyzer(branch);

                if (whileContext != null)
                {
                    // Steps past the leading jump so that the loop analysis begins at the body's
                    // first instruction.
                    context.Advance();
                    innerFlow.AnalyzeInnerBlock(whileContext);
                    // The loop statement is added only after its analyzer has filled it.
                    innerFlow.ActiveStatementBlock.Add(whileContext.LoopStatement);
                }
                else
                {
                    // A jump to the very next instruction changes nothing, so no goto is emitted
                    // for it. A jump to a ret, taken while a value waits on the stack, returns
                    // that value; the conditional one leaves it to the code that falls through.
                    if (branch.TargetOffset != context.CurrentInstruction.NextOffset)
                    {
                        MethodInfo method = context.Method as MethodInfo;
                        // Applies only when context.Method is a MethodInfo, so constructors never
                        // take this path, and the value is coerced to the method's return type.
                        if (method != null && context.Stack.ExpressionCount > 0 && context.GetInstructionAt(branch.TargetOffset).OpCode.FlowControl == FlowControl.Return)
                        {
                            Expression value = branch.IsConditional ? context.Stack.PeekExpression() : context.Stack.PopExpression();
                            context.RecordStatement(new ReturnStatement(MsilDecompiler.CoerceExpression(value, method.ReturnType, context)));
                        }
                        else
                        {
                            // Any other jump becomes a goto to the label at its target.
                            Label label = Context.GetLabel(branch.TargetOffset);
                            context.RecordStatement(new BranchStatement(label));
                        }
                    }
                    
                    context.Advance();
                }
            }
        }

        /// <summary>
        /// Takes the selector value from the top of the stack and builds a SwitchFlowAnalyzer from
        /// the switch's offset, the next instruction's offset and the target offsets. The resulting
        /// switch statement goes into context.Statements after the inner analysis.
        /// </summary>
        protected virtual void AnalyzeSwitch(MsilSwitch @switch)
        {
            MsilBranchTarget[] targetOffsets = @switch.TargetOffsets;
            MsilEvaluationStackEntry selectorEntry = Context.Stack.PopStackEntry();

            SwitchFlowAnalyzer switchFlow = new SwitchFlowAnalyzer(Context.CurrentFlow, Context.CurrentOffset, Context.CurrentInstruction.NextOffset, targetOffsets, selectorEntry);
            
            MsilDecompilationContext context = Context;
            // Steps past the switch first, so the inner analysis starts at the instruction after
            // it.
            context.Advance();
            Context.CurrentFlow.AnalyzeInnerBlock(switchFlow);
            context.Statements.Add(switchFlow.SwitchStatement);
        }

        protected virtual void AnalyzeLocalConditionalBranch(MsilBranch branch)
        {
            AnalyzeInnerConditionalBranch(this, branch);
        }

        /// <summary>
        /// Like AnalyzeInnerBranch, it climbs to the root while innerFlow stays the flow that met
        /// the branch. A forward jump within innerFlow's block is read as an if around the skipped
        /// code. Any other jump becomes if (condition) followed by the branch's goto or return.
        /// </summary>
        protected virtual void AnalyzeInnerConditionalBranch(FlowAnalyzer innerFlow, MsilBranch branch)
        {
            if (ParentAnalyzer != null)
            {
                ParentAnalyzer.AnalyzeInnerConditionalBranch(innerFlow, branch);
            }
            else
            {
                // The condition is popped before either form is built, so in the goto form the
                // branch handling sees the stack without it.
                Expression expression = Context.Stack.PopExpression();

                if (branch.TargetOffset > Context.CurrentOffset && (innerFlow.BlockContains(branch.TargetOffset) || branch.TargetOffset == innerFlow.BodyEndOffset))
                {
                    // Example: a jump at 0x20 (next 0x22) to 0x30 makes the code from 0x22 up to
                    // 0x30 the conditional part.
                    int firstBlockStartOffset = Context.CurrentInstruction.NextOffset;
                    int secondBlockStartOffset = branch.TargetOffset;

                    // Make sure the expression is boolean
                    Context.Advance();
                    // Branch opcodes may test integers or references, so the value is made Boolean
                    // before negation. The skipped code runs only when the jump is not taken, so
                    // it sits under the negated condition, and the second coercion makes that
                    // result Boolean too.
                    expression = expression.CoerceTo(SystemTypes.Boolean);
                    expression = !expression;
                    expression = expression.CoerceTo(SystemTypes.Boolean);

                    ConditionFlowAnalyzer condFlow = new ConditionFlowAnalyzer(innerFlow, expression, branch.SourceOffset, secondBlockStartOffset, firstBlockStartOffset, secondBlockStartOffset);

                    innerFlow.AnalyzeInnerBlock(condFlow);
                    
                    // A switch statement from the condition analyzer takes precedence over its if
                    // statement.
                    if (condFlow.SwitchStatement != null)
                    {
                        Context.Statements.Add(condFlow.SwitchStatement);
                    }
                    else if (condFlow.ConditionStatement != null)
                    {
                        // Matches a field accepted by IsAnonymousDelegateCacheField. As a
                        // back-reference compared with FieldReferenceEqualityComparer, it requires
                        // the same field wherever it appears in the pattern.
                        BackreferenceTemplate<FieldReferenceExpression> field = new BackreferenceTemplate<FieldReferenceExpression>(
                            new MemberTemplate[] { new PropertyTemplate<FieldInfo>("Field", new DelegatedTemplate<FieldInfo>(ReflectionExtensions.IsAnonymousDelegateCacheField)) },
                            FieldReferenceEqualityComparer.Instance
                            );

                        ObjectTemplate<MethodReferenceExpression> methodTemplate = new ObjectTemplate<MethodReferenceExpression>(null);

                        // Matches if (F == null) whose true part starts with F = new D(M...),
                        // where F is the cache field above and the constructor's first argument is
                        // a method reference captured by methodTemplate.
                        ObjectTemplate<ConditionStatement> template = new ObjectTemplate<ConditionStatement>(
                            new PropertyTemplate<BinaryOperationExpression>("Condition", new ObjectTemplate<BinaryOperationExpression>(
                                new PropertyTemplate<FieldReferenceExpression>("Left", field),
                                new PropertyTemplate<ConstantExpression>("Right", new NodeEqualityTemplate<ConstantExpression>(NullConstantExpression.Instance))
                                )),
                            new PropertyTemplate<IEnumerable<Statement>>("TrueStatements", new EnumerableTemplate<Statement>(new ElementTemplate[] {
                                new ElementTemplate<AssignmentStatement>(0, new ObjectTemplate<AssignmentStatement>(
                                    new PropertyTemplate<FieldReferenceExpression>("Variable", field),
                                    new PropertyTemplate<NewObjectExpression>("Initializer", new ObjectTemplate<NewObjectExpression>(
                                        new PropertyTemplate<IEnumerable<Expression>>("Arguments", new EnumerableTemplate<Expression>(new ElementTemplate[] { new ElementTemplate<MethodReferenceExpression>(0, methodTemplate) }))
                                        ))
                                    ))
                                }))
                            );

                        if (template.Inspect(condFlow.ConditionStatement))
                        {
                            MethodInfo method = methodTemplate.CapturedValue.Method;

                            ParameterInfo[] parameters = method.GetParameters();
                            // Each parameter becomes a variable with the same name and type,
                            // giving the signature of the lambda or anonymous method.
                            TypedVariable[] methodParameters = new TypedVariable[parameters.Length];

                            for (int p = 0; p < parameters.Length; ++p)
                            {
                                ParameterInfo parameter = parameters[p];
                                TypedVariable var = new WorkspaceVariable(parameter.Name, parameter.ParameterType);
                                methodParameters[p] = var;
                            }

                            IEnumerable<Statement> methodStatements = null;

                            try
                            {
                                MethodDecompilation anonymousMethod = MsilDecompiler.Decompile(method);
                                methodStatements = anonymousMethod.Statements;
                            }
                            catch
                            {
                                methodStatements = new Statement[0];
                            }

                            Expression methodExpression = null;

                            // A body of exactly one return becomes a lambda of the returned
                            // expression. Every other statement count, zero included, gives an
                            // anonymous method.
                            if (methodStatements.Count() == 1 && methodStatements.ElementAt(0) is ReturnStatement)
                            {
                                ReturnStatement returnStatement = (ReturnStatement)methodStatements.ElementAt(0);
                                LambdaExpression lambdaExpression = new LambdaExpression(returnStatement.Expression, methodParameters);
                                methodExpression = lambdaExpression;
                            }
                            else
                            {
                                methodExpression = new AnonymousMethodExpression(methodParameters, methodStatements);
                            }

                            Context.AnonymousMethodDelegateTable[field.CapturedValue.Field] = methodExpression;
                        }
                        else
                        {
                            Context.Statements.Add(condFlow.ConditionStatement);
                        }
                    }
                }
                else
                {
                    // Goto form: the true part becomes innerFlow's active block while the branch
                    // is handled as unconditional. Then the previous block is restored and the
                    // condition appended to it. The condition is not negated, because the goto
                    // runs when the jump is taken.
                    IList<Statement> previousStatements = innerFlow.ActiveStatementBlock;
                    ConditionStatement conditional = new ConditionStatement(expression);

                    innerFlow.ActiveStatementBlock = conditional.TrueStatements;
                    innerFlow.AnalyzeLocalBranch(branch);
                    innerFlow.ActiveStatementBlock = previousStatements;

                    previousStatements.Add(conditional);
                }
            }
        }

        #region Block/Body enter/exit methods

        /// <summary>
        /// Hooks for subclasses. Analyze calls OnEnterBlock before its first instruction,
        /// OnEnterBody when the position enters the body, OnExitBody when it leaves, and
        /// OnExitBlock after the loop.
        /// </summary>
        protected virtual void OnEnterBlock() { }

        protected virtual void OnEnterBody() { }

        /// <summary>
        /// Clearing the active block raises ActiveStatementBlockChanged and makes DeclareExternal
        /// fall back to the parent.
        /// </summary>
        protected virtual void OnExitBody()
        {
            ActiveStatementBlock = null;
        }

        protected virtual void OnExitBlock() { }

        #endregion

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FlowAnalyzer activeChildValue;
        /// <summary>
        /// Set only while AnalyzeInnerBlock runs a child, and used to refuse a second child at the
        /// same time.
        /// </summary>
        public FlowAnalyzer ActiveChild
        {
            get { return this.activeChildValue; }
            private set { this.activeChildValue = value; }
        }
        
        /// <summary>
        /// Runs a child analyzer to completion inside this one. The child consumes instructions
        /// from the shared context, so on return the position is outside the child's block or at
        /// the end of the method.
        /// </summary>
        protected void AnalyzeInnerBlock(FlowAnalyzer inner)
        {
            if (inner == null)
                throw new ArgumentNullException("inner");
            else if (ActiveChild != null)
                throw new InvalidOperationException("This flow already has an inner block");

            MsilDecompilationContext context = Context;

            ActiveChild = inner;
            // inner.Analyze makes itself the context's CurrentFlow, so the current flow is saved
            // here and restored afterwards.
            FlowAnalyzer savedFlow = context.CurrentFlow;

            inner.Analyze();

            context.CurrentFlow = savedFlow;
            ActiveChild = null;

            // Locals the child reported as used outside its body get declarations here, unless
            // this analyzer already lists them or they are parameters. DeclareExternal puts each
            // one in this flow's active block or the nearest ancestor's.
            foreach (LocalVariable var in inner.ExternalLocalReferences)
            {
                if (!ExternalLocalReferences.Contains(var) && var.Usage != LocalVariableUsage.Parameter)
                {
                    VariableDeclarationStatement declaration = new VariableDeclarationStatement(var);
                    DeclareExternal(declaration);
                }
            }
        }

        /// <summary>
        /// Builds the analyzer for a try region at the current offset. Its block ends where the
        /// handler with the greatest start offset ends. Example: handlers at 0x10 with length 8 and
        /// at 0x18 with length 6 give an end of 0x1E.
        /// </summary>
        protected ExceptionFlowAnalyzer GetExceptionFlow(int tryLength)
        {
            IEnumerable<ExceptionHandlingClause> handlers = Context.GetExceptionHandlingClauses(Context.CurrentOffset, tryLength);
            handlers = handlers.OrderBy(c => c.HandlerOffset);

            // Last throws on an empty sequence, so at least one clause must start here with this
            // try length.
            ExceptionHandlingClause longestHandler = handlers.Last();
            int handlerEndOffset = longestHandler.HandlerOffset + longestHandler.HandlerLength;

            ExceptionFlowAnalyzer exceptionFlow = new ExceptionFlowAnalyzer(Context.CurrentFlow, Context.CurrentOffset, handlerEndOffset, tryLength, handlers);
            
            return exceptionFlow;
        }
        
        /// <summary>
        /// Makes this the context's current flow, decides which locals this block declares, then
        /// consumes instructions until the position leaves the block. Each round tries a do-loop
        /// first, then a try region, and only if neither applies handles one instruction.
        /// </summary>
        public virtual void Analyze()
        {
            MsilDecompilationContext context = Context;
            context.CurrentFlow = this;
            
            // A local not yet declared is claimed here when it is referenced neither inside nor
            // outside the body, or when it is used within the block and also outside the body. The
            // second kind are also listed as external. Example: loop block 0x10 to 0x40 with body
            // 0x12 to 0x30 and a local used at 0x14 and 0x50; the local is claimed and listed, and
            // the parent declares it.
            foreach (LocalVariable variable in context.LocalVariables)
            {
                if (context.DeclaredVariables.Contains(variable))
                    continue;

                bool variableReferencedWithin = context.IsVariableReferencedWithin(variable, BlockStartOffset, BlockEndOffset);
                bool variableReferencedWithinBody = context.IsVariableReferencedWithin(variable, BodyStartOffset, BodyEndOffset);
                
                bool variableReferencedOutsideOfBody = context.IsVariableReferencedOutsideOf(variable, BodyStartOffset, BodyEndOffset);

                bool externalInputSrc = variableReferencedWithin && !variableReferencedWithinBody;

                bool maybeExternalOutputSrc = (variableReferencedOutsideOfBody && variableReferencedWithin) || (variableReferencedWithinBody && externalInputSrc);
                bool internalInputSrc = !variableReferencedOutsideOfBody && !variableReferencedWithinBody;

                if (internalInputSrc || maybeExternalOutputSrc)
                {
                    context.DeclaredVariables.Add(variable);
                }

                if (maybeExternalOutputSrc)
                {
                    ExternalLocalReferences.Add(variable);
                }
            }
            
            OnEnterBlock();

            bool bodyEntered = false;

            // Runs until the instructions end or the position leaves this block. Inner analyzers
            // and branch handlers advance the position, so a round may cover many instructions.
            while (context.CurrentInstruction != null && BlockContains(context.CurrentOffset))
            {
                if (!bodyEntered && BodyContains(context.CurrentOffset))
                {
                    bodyEntered = true;
                    OnEnterBody();
                }

                int? longestTryBlockLength = context.GetLongestTryBlockAt(context.CurrentOffset, BodyEndOffset);
                // A do-loop takes precedence over a try block at the same offset. The try
                // end offset is passed in so that a found loop encloses the whole try region.
                LoopFlowAnalyzer doContext = TryGetDoLoopContext(context.CurrentOffset + longestTryBlockLength);
                bool innerBlockAnalyzed = doContext != null || longestTryBlockLength.HasValue;

                if (doContext != null)
                {
                    AnalyzeInnerBlock(doContext);
                    ActiveStatementBlock.Add(doContext.LoopStatement);
                }
                else
                {
                    if (longestTryBlockLength.HasValue)
                    {
                        ExceptionFlowAnalyzer exceptionFlow = GetExceptionFlow(longestTryBlockLength.Value);

                        context.FlushGhosts();

                        // Taken before the try is analyzed, so this is the statement just ahead of
                        // the try: the candidate enumerator declaration checked below.
                        Statement previousStatement = ActiveStatementBlock.LastOrDefault();

                        AnalyzeInnerBlock(exceptionFlow);

                        // Pattern for e = X.GetEnumerator() with a single argument;
                        // loopVariableTemplate captures e and containerTemplate captures X.
                        ObjectTemplate<LocalVariable> loopVariableTemplate = new ObjectTemplate<LocalVariable>(null);
                        ObjectTemplate<Expression> containerTemplate = new ObjectTemplate<Expression>(null);
                        ObjectTemplate<VariableDeclarationStatement> declarationTemplate = new ObjectTemplate<VariableDeclarationStatement>(
                            new PropertyTemplate<LocalVariable>("Variable", loopVariableTemplate),
                            new PropertyTemplate<BoundFunctionCallExpression>("Initializer", new ObjectTemplate<BoundFunctionCallExpression>(
                                new PropertyTemplate<BoundMethodCallFunction>("Function", new ObjectTemplate<BoundMethodCallFunction>(
                                    new PropertyTemplate<MethodInfo>("Method", new ObjectTemplate<MethodInfo>(
                                        new PropertyTemplate<string>("Name", new NodeEqualityTemplate<string>("GetEnumerator"))
                                        ))
                                    )),
                                new PropertyTemplate<Expression[]>("Arguments", new ArrayTemplate<Expression>(
                                    new ElementTemplate[] { new ElementTemplate<Expression>(0, containerTemplate) },
                                    new MemberTemplate[] { new PropertyTemplate<int>("Length", new NodeEqualityTemplate<int>(1)) }))
                                ))
                            );

                        bool inlineUsingSyntax = false;

                        // The try pattern is built only after this match, because its construction
                        // reads loopVariableTemplate.CapturedValue.
                        if (declarationTemplate.Inspect(previousStatement))
                        {
                            ObjectTemplate<LocalVariable> elementVariableTemplate = new ObjectTemplate<LocalVariable>(null);
                            ObjectTemplate<VariableDeclarationStatement> elementDeclarationTemplate = new ObjectTemplate<VariableDeclarationStatement>(
                                new PropertyTemplate<LocalVariable>("Variable", elementVariableTemplate)
                                );

                            EnumerableTemplate<Statement> conditionStatementsTemplate = new EnumerableTemplate<Statement>(new ElementTemplate[] {
                                new ElementTemplate<VariableDeclarationStatement>(0, elementDeclarationTemplate)
                                });

                            // Matches a try whose first statement is a loop with a MoveNext
                            // condition on e, and whose body opens with a declaration of the
                            // element variable. The handlers are not inspected.
                            ObjectTemplate<TryBlock> template = new ObjectTemplate<TryBlock>(
                                new PropertyTemplate<IEnumerable<Statement>>("TryStatements", new EnumerableTemplate<Statement>(new ElementTemplate[] {
                                    new ElementTemplate<LoopStatement>(0, new ObjectTemplate<LoopStatement>(
                                        new PropertyTemplate<BoundFunctionCallExpression>("Condition", new ObjectTemplate<BoundFunctionCallExpression>(
                                            new PropertyTemplate<BoundMethodCallFunction>("Function", new ObjectTemplate<BoundMethodCallFunction>(
                                                new PropertyTemplate<MethodInfo>("Method", new ObjectTemplate<MethodInfo>(
                                                    new PropertyTemplate<string>("Name", new NodeEqualityTemplate<string>("MoveNext"))
                                                    ))
                                                )),
                                            new PropertyTemplate<IEnumerable<Expression>>("Arguments", new EnumerableTemplate<Expression>(new ElementTemplate[] {
                                                new ElementTemplate<BoundVariableReferenceExpression>(0, new ObjectTemplate<BoundVariableReferenceExpression>(
                                                    new PropertyTemplate<LocalVariable>("Variable", new NodeEqualityTemplate<LocalVariable>(loopVariableTemplate.CapturedValue))
                                                    )) })))),
                                        new PropertyTemplate<IEnumerable<Statement>>("Statements", conditionStatementsTemplate)
                                        )) }))
                                );

                            inlineUsingSyntax = template.Inspect(exceptionFlow.TryBlock);

                            if (inlineUsingSyntax)
                            {
                                // On a match, the enumerator declaration is removed and an
                                // IteratorLoop over X replaces the whole try. Its body is the loop
                                // body without the element declaration, and the try's handlers are
                                // dropped.
                                context.Statements.Remove(previousStatement);

                                IteratorLoop iteratorLoop = new IteratorLoop();
                                iteratorLoop.Source = containerTemplate.CapturedValue;
                                iteratorLoop.ElementVariable = elementVariableTemplate.CapturedValue;
                                iteratorLoop.Statements.AddRange(conditionStatementsTemplate.CapturedValue);
                                iteratorLoop.Statements.Remove(elementDeclarationTemplate.CapturedValue);

                                Context.RecordStatement(iteratorLoop);
                            }
                        }

                        if (!inlineUsingSyntax)
                        {
                            // Otherwise the try statement is added as analyzed.
                            ActiveStatementBlock.Add(exceptionFlow.TryBlock);
                        }
                    }
                }

                // After an inner block the position is already past it, maybe past this body or
                // block too (a try ending where its finally starts), or past the last
                // instruction, so the next instruction waits for the next round's checks.
                if (!innerBlockAnalyzed)
                    AnalyzeInstruction();

                // Fires OnExitBody once the position leaves the body or the instructions run out,
                // before the loop condition is tested again.
                if (bodyEntered && (context.CurrentInstruction == null || !BodyContains(context.CurrentOffset)))
                {
                    bodyEntered = false;
                    OnExitBody();
                }
            }

            OnExitBlock();
        }

        /// <summary>
        /// Handles a single instruction: its opcode handler, then any flow handling for branches
        /// and switches.
        /// </summary>
        protected virtual void AnalyzeInstruction()
        {
            MsilDecompilationContext context = Context;
            Instruction instruction = context.CurrentInstruction;

            // The opcode handler runs before the flow handling below, which then works on the
            // stack the handler leaves.
            context.OpCodeHandler(context);
       
            bool isBranch = instruction.OpCode.FlowControl == FlowControl.Branch;
            bool isConditionalBranch = instruction.OpCode.FlowControl == FlowControl.Cond_Branch;

            if (isBranch || isConditionalBranch)
            {
                // The switch opcode reports Cond_Branch, so it is checked before the transition is
                // cast to MsilBranch.
                MsilSwitch @switch = context.GetTransitionAt(instruction.Offset) as MsilSwitch;

                if (@switch != null)
                {
                    AnalyzeSwitch(@switch);
                }
                else
                {
                    MsilBranch branch = (MsilBranch)context.GetTransitionAt(instruction.Offset);

                    if (isConditionalBranch)
                    {
                        AnalyzeLocalConditionalBranch(branch);
                    }
                    else
                    {
                        AnalyzeLocalBranch(branch);
                    }
                }
            }
            else
            {
                // Only non-branch instructions advance here, since the branch handlers move the
                // position themselves.
                context.Advance();
            }
        }

        /// <summary>
        /// True when the branch targets this block's end, or when the instruction at the block end
        /// is an unconditional branch to the same target. Example: the block ends at 0x30, where br
        /// 0x50 sits; branches to 0x30 or to 0x50 both count.
        /// </summary>
        protected bool IsBranchToSubsequentBlock(MsilBranch branch)
        {
            if (branch == null)
                throw new ArgumentNullException("branch");

            if (branch.TargetOffset == BlockEndOffset) return true;

            MsilBranch lastBranch = Context.GetTransitionAt(BlockEndOffset) as MsilBranch;
            // An end offset at or past the method length has no instruction, so the second test
            // fails there.
            Instruction endInstruction = BlockEndOffset < Context.MethodLength ? Context.GetInstructionAt(BlockEndOffset) : null;

            return lastBranch != null && endInstruction != null &&
                lastBranch.TargetOffset == branch.TargetOffset && endInstruction.OpCode.FlowControl == FlowControl.Branch;
        }
    }
}
