/*
 * Rebuilds structured statements (loops, conditions, switches, try blocks, foreach-style iterator
 * loops and anonymous-method delegates) from a method's MSIL by walking the records of one shared
 * MsilDisassemblyContext. Each analyzer owns a block range and a nested body range, and Analyze
 * steps through records while the current offset stays in the block, passing each one to
 * AnalyzeRecord. When a construct is detected, a nested analyzer is created against CurrentFlow
 * and run through AnalyzeInnerBlock, which hangs it at the end of the InnerBlock chain, lets it
 * consume records from the same context, then restores the caller's statement list. Branch and
 * conditional-branch handling in nested analyzers is passed up to the root analyzer, which
 * performs detection and attaches results to the innermost running flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Lexical;
using System.Reflection.Emit;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.ObjectGraphs;
using Melravik.Lexical.Coding;
using NullCheck = Melravik.Lexical.Expressions.BinaryOperationExpression;
using Label = Melravik.Lexical.Coding.Label;

namespace Melravik.PeInspector.Reflection.Disassembly
{
   /// <summary>
   /// Derived analyzers supply ActiveStatementBlock and override the enter/exit hooks and branch
   /// methods; this base keeps the offset ranges, the nesting chain and the record loop.
   /// </summary>
   internal abstract class MsilFlowAnalyzer
   {
      /// <summary>
      /// One context is shared by the whole chain: the nested-analyzer constructor takes it from
      /// the parent's CurrentFlow, so every analyzer reads and advances the same current record.
      /// </summary>
      private MsilDisassemblyContext _context;

      //  Internal tracking
      private MsilFlowAnalyzer _parentAnalyzer;

      //  Block scope
      private int _blockStartOffset;
      /// <summary>
      /// The block range is half-open: BlockContains accepts BlockStartOffset and rejects
      /// BlockEndOffset itself.
      /// </summary>
      private int _blockEndOffset;

      //  Body scope
      private int _bodyStartOffset;
      /// <summary>
      /// The body range is half-open like the block range, and the BodyEndOffset setter keeps its
      /// end at or below BlockEndOffset.
      /// </summary>
      private int _bodyEndOffset;

      //  Extraneous variable references
      private List<LocalVariable> _externalLocalReferences;

      //  Body state
      private List<Statement> _activeStatementBlock;
      /// <summary>
      /// Non-null only while a nested analyzer is running; the chain of these links is what
      /// CurrentFlow follows.
      /// </summary>
      private MsilFlowAnalyzer _innerBlock;

      #region Properties
      protected MsilDisassemblyContext Context
      {
         get { return _context; }
         private set { _context = value; }
      }

      public MsilFlowAnalyzer ParentAnalyzer
      {
         get { return _parentAnalyzer; }
         private set { _parentAnalyzer = value; }
      }

      public int BlockStartOffset
      {
         get { return _blockStartOffset; }
         protected set { _blockStartOffset = value; }
      }

      public int BlockEndOffset
      {
         get { return _blockEndOffset; }
         // The parent check runs only once ParentAnalyzer is set; during construction the chained
         // constructor assigns this before the nested constructor body sets the parent, so initial
         // values skip it.
         set
         {
            if (ParentAnalyzer != null)
            {
               if (value > ParentAnalyzer.BlockEndOffset) throw new ArgumentNullException("Block end offset must fit within parent block");
            }
            _blockEndOffset = value;
         }
      }

      public int BodyStartOffset
      {
         get { return _bodyStartOffset; }
         protected set { _bodyStartOffset = value; }
      }

      public int BodyEndOffset
      {
         get { return _bodyEndOffset; }
         set
         {
            // Compared against the current BlockEndOffset, which is why the constructor assigns
            // the block end before the body end.
            if (value > BlockEndOffset) throw new ArgumentException("Body end offset must fit within block limits");
            _bodyEndOffset = value;
         }
      }

      public List<LocalVariable> ExternalLocalReferences
      {
         get { return _externalLocalReferences; }
         private set { _externalLocalReferences = value; }
      }
      #endregion

      /// <summary>
      /// Creates a root analyzer with no parent; ActiveStatementBlock stays null until a derived
      /// class assigns it, and the external-locals list starts empty.
      /// </summary>
      public MsilFlowAnalyzer(MsilDisassemblyContext context, int blockStartOffset, int blockEndOffset, int bodyStartOffset, int bodyEndOffset)
      {
         if (context == null) throw new ArgumentNullException("context");
         if (blockStartOffset < 0) throw new ArgumentOutOfRangeException("blockStartOffset", blockStartOffset, "Value must be >= 0");
         if (blockEndOffset < blockStartOffset) throw new ArgumentOutOfRangeException("blockEndOffset", blockEndOffset, "Value must be >= blockStartOffset");
         if (bodyStartOffset < 0) throw new ArgumentOutOfRangeException("bodyStartOffset", bodyStartOffset, "Value must be >= 0");
         if (bodyEndOffset < 0) throw new ArgumentOutOfRangeException("bodyEndOffset", bodyEndOffset, "Value must be >= bodyStartOffset");

         Context = context;
         BlockStartOffset = blockStartOffset;
         BlockEndOffset = blockEndOffset;
         BodyStartOffset = bodyStartOffset;
         BodyEndOffset = bodyEndOffset;
         ExternalLocalReferences = new List<LocalVariable>();
      }

      /// <summary>
      /// The context and parent both come from the given analyzer's CurrentFlow, so a new analyzer
      /// always nests under whichever flow is running at that moment.
      /// </summary>
      protected MsilFlowAnalyzer(MsilFlowAnalyzer parentAnalyzer, int blockStartOffset, int blockEndOffset, int bodyStartOffset, int bodyEndOffset) : this(parentAnalyzer.CurrentFlow.Context, blockStartOffset, blockEndOffset, bodyStartOffset, bodyEndOffset)
      {
         if (parentAnalyzer == null) throw new ArgumentNullException("parentAnalyzer");
         ParentAnalyzer = parentAnalyzer.CurrentFlow;
      }

      /// <summary>
      /// Half-open test: for a block 0x10 to 0x20, offset 0x10 and 0x1F are inside and 0x20 is not.
      /// </summary>
      public bool BlockContains(int offset)
      {
         bool flag;
         flag = (offset >= BlockStartOffset) && (offset < BlockEndOffset);
         return flag;
      }

      public bool BodyContains(int offset)
      {
         bool flag;
         flag = (offset >= BodyStartOffset) && (offset < BodyEndOffset);
         return flag;
      }

      // -------------------------- Block-level methods ---------------------------
      public List<Statement> ActiveStatementBlock
      {
         get { return _activeStatementBlock; }
         protected set { _activeStatementBlock = value; }
      }

      /// <summary>
      /// Detects a do..while loop opening at the current record by looking for a backward
      /// conditional branch from later in the body to this offset. Returns a loop analyzer to run,
      /// or null, without advancing the context.
      /// </summary>
      protected MsilLoopFlowAnalyzer TryGetDoLoopContext(int? endOffsetLowerLimit)
      {
         MsilDisassemblyContext context;
         context = Context;

         bool isBlockStart;
         isBlockStart = context.IsBlockStart();

         if (isBlockStart)
         {
            //  Search for conditional branches that branch to a block in the body of this Do block
            MsilTransition precedingBranch;
            precedingBranch = context.GetTransitionJustBefore(context.CurrentRecord.Offset);

            bool canFallIntoBlock;
            // The block can only start a loop if control can fall into it: there is no transition
            // before it, it is the body's first record, or the preceding transition is
            // conditional.
            canFallIntoBlock = (precedingBranch == null) || (BodyStartOffset == context.CurrentRecord.Offset) || (precedingBranch.Type == FlowControl.Cond_Branch);

            if (canFallIntoBlock)
            {
               IEnumerable<MsilBranch> incomingBranches;
               incomingBranches = context.FindBranchesTo(context.CurrentRecord.Offset);

               MsilBranch matchingBranch;
               matchingBranch = null;

               foreach (MsilBranch branch in incomingBranches)
               {
                  // Only conditional back-edges whose source is inside this body qualify, and only
                  // those after endOffsetLowerLimit when one is given.
                  if (branch.Type == FlowControl.Cond_Branch && BodyContains(branch.SourceOffset))
                  {
                     if (!endOffsetLowerLimit.HasValue || branch.SourceOffset > endOffsetLowerLimit.Value)
                     {
                        // Among sources after the current offset, the latest wins; for back-edges
                        // from 0x30 and 0x48 to 0x10, 0x48 is chosen so the loop spans the whole
                        // body.
                        if ((branch.SourceOffset > Context.CurrentRecord.Offset) && (matchingBranch == null || branch.SourceOffset >= matchingBranch.SourceOffset))
                        {
                           matchingBranch = branch;
                        }
                     }
                  }
               }

               if (matchingBranch != null)
               {
                  //  This block opens a Do..While loop
                  LoopStatement condition;
                  // The loop statement starts with no condition; the loop analyzer builds it from
                  // the records it analyzes.
                  condition = new LoopStatement(null);

                  int blockStart;
                  blockStart = context.CurrentRecord.Offset;

                  int bodyStart;
                  bodyStart = context.GetBlockStartAfter(matchingBranch.SourceOffset).Value;

                  int blockEnd;
                  blockEnd = context.GetBlockStartBefore(matchingBranch.SourceOffset);

                  blockEnd = matchingBranch.SourceOffset;

                  // blockEnd ends up as the offset of the record just before the back-branch
                  // source.
                  blockEnd = context.GetRecordJustBefore(blockEnd).Offset;

                  MsilLoopFlowAnalyzer analyzer;
                  analyzer = new MsilLoopFlowAnalyzer(CurrentFlow, condition, blockStart, bodyStart, blockStart, blockEnd);

                  return analyzer;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Detects a while loop entered by an unconditional forward jump to its condition, with a
      /// back-edge to the record after the jump. Returns the loop analyzer or null and does not
      /// advance the context.
      /// </summary>
      protected MsilLoopFlowAnalyzer TryGetWhileLoopAnalyzer(MsilBranch branch)
      {
         MsilDisassemblyContext context;
         context = Context;

         MsilRecord currentRecord;
         currentRecord = context.CurrentRecord;

         //  If we see an unconditional branch out to the future, it may
         //  be entering a While loop. Check for this and open a While block
         //  if we detect it...
         MsilBranch nextTransition;
         nextTransition = context.GetTransitionAt(currentRecord.Offset) as MsilBranch;

         if (nextTransition != null)
         {
            //  Does this branch really branch out to the future?
            bool branchesToFuture;
            branchesToFuture = nextTransition.TargetOffset > currentRecord.Offset;

            //  Is this an unconditional branch?
            bool unconditionalBranch;
            unconditionalBranch = nextTransition.Type == FlowControl.Branch;

            // For example, a br at 0x05 (next record 0x0A) targeting 0x30 opens a while loop when
            // a branch at or after 0x30 jumps back to 0x0A.
            if (branchesToFuture && unconditionalBranch)
            {
               //  Search for a block-loop pair:
               //     1.) A branch that targets this block
               //     2.) A branch that comes after the outgoing branch detected above

               //  Try for step 1)
               MsilBranch matchingTarget;
               matchingTarget = null;

               IEnumerable<MsilBranch> incomingBranches;
               incomingBranches = context.FindBranchesTo(currentRecord.NextOffset);

               foreach (MsilBranch incomingBranch in incomingBranches)
               {
                  // Only back-edges whose source is at or after the forward jump's target count;
                  // among them the earliest source wins.
                  if (incomingBranch.SourceOffset >= nextTransition.TargetOffset)
                  {
                     if (matchingTarget == null || incomingBranch.SourceOffset < matchingTarget.SourceOffset)
                     {
                        matchingTarget = incomingBranch;
                     }
                  }
               }

               //  A qualifying branch was detected, so we're dealing with a while loop
               if (matchingTarget != null && matchingTarget.TargetOffset == currentRecord.NextOffset)
               {
                  int bodyStart;
                  bodyStart = currentRecord.Offset;

                  int blockEnd;
                  blockEnd = currentRecord.NextOffset;

                  int blockStart;
                  blockStart = context.GetBlockStartAfter(matchingTarget.SourceOffset).Value;

                  LoopStatement condition;
                  condition = new LoopStatement(null);
                  // Marks the condition as tested before the first pass, unlike the do-loop case.
                  condition.EvaluateInitially = true;

                  MsilLoopFlowAnalyzer analyzer;
                  analyzer = new MsilLoopFlowAnalyzer(CurrentFlow, condition, bodyStart, blockStart, blockEnd, nextTransition.TargetOffset);

                  return analyzer;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Among exception clauses whose try region starts at tryOffset and ends inside this body,
      /// returns the one with the greatest TryLength, or null. The end test is half-open, so a try
      /// ending exactly at BodyEndOffset does not qualify; on equal lengths the first clause found
      /// is kept.
      /// </summary>
      protected ExceptionHandlingClause GetLongestTryBlock(int tryOffset)
      {
         ExceptionHandlingClause matchingClause;
         matchingClause = null;
         bool containsTarget, longest;

         foreach (ExceptionHandlingClause clause in Context.MethodBody.ExceptionHandlingClauses)
         {
            containsTarget = (clause.TryOffset == tryOffset) && BodyContains(clause.TryOffset + clause.TryLength);
            longest = (matchingClause == null) || (clause.TryLength > matchingClause.TryLength);

            if (containsTarget && longest)
            {
               matchingClause = clause;
            }
         }

         return matchingClause;
      }

      /// <summary>
      /// An unconditional branch at this level is handled with this analyzer as the flow that
      /// receives any detected loop.
      /// </summary>
      protected virtual void AnalyzeLocalBranch(MsilBranch branch)
      {
         AnalyzeInnerBranch(branch, this);
      }

      /// <summary>
      /// Only the root analyzer, with no parent, performs detection; nested analyzers forward the
      /// call upward with innerFlow unchanged, so the detected loop is still added to the flow
      /// where the branch occurred.
      /// </summary>
      protected virtual void AnalyzeInnerBranch(MsilBranch branch, MsilFlowAnalyzer innerFlow)
      {
         MsilDisassemblyContext context;
         context = Context;

         if (ParentAnalyzer != null)
         {
            //  Let the parent analyzer handle this branch
            ParentAnalyzer.AnalyzeInnerBranch(branch, innerFlow);
         }
         else
         {
            //  While statement detection
            MsilLoopFlowAnalyzer whileFlow;
            whileFlow = TryGetWhileLoopAnalyzer(branch);

            if (whileFlow != null)
            {
               // Advancing past the forward jump first means the loop analyzer begins at the
               // record after the jump.
               context.Advance();
               innerFlow.AnalyzeInnerBlock(whileFlow);

               innerFlow.ActiveStatementBlock.Add(whileFlow.LoopStatement);
            }
            else
            {
               //  Since this wasn't a while statement, it's likely some sort of low-level branch
               bool jumpsToNextInstruction;
               // A jump to the very next record changes no control flow, so no statement is
               // recorded for it.
               jumpsToNextInstruction = (branch.TargetOffset == context.CurrentRecord.NextOffset);

               if (!jumpsToNextInstruction)
               {
                  Label label;
                  label = Context.GetLabel(branch.TargetOffset);

                  // Any other unconditional jump becomes a BranchStatement to a label at the
                  // target offset.
                  context.RecordStatement(new BranchStatement(label));
               }
               context.Advance();
            }
         }
      }

      /// <summary>
      /// Turns a switch into a nested switch analysis: pops the switched value, derives the
      /// boundaries of each case from branch targets, runs a switch analyzer over those records and
      /// records the resulting statement. The case boundaries are sorted offsets, each case running
      /// to the next boundary.
      /// </summary>
      protected virtual void AnalyzeSwitch(MsilSwitch @switch)
      {
         MsilStackEntry switchValue;
         switchValue = Context.PopStackEntry();

         Expression value;
         value = switchValue.Expression;

         Type valueType;
         valueType = switchValue.ExpressionType;

         MsilDisassemblyContext context;
         context = Context;

         var targetOffsets = @switch.TargetOffsets;

         //  Normalize the case offsets...
         List<int> caseOffsets;
         // Several case values can share one target, so duplicates are removed before the offsets
         // are used as boundaries.
         caseOffsets = (from t in targetOffsets
                        select t.TargetOffset).Distinct().ToList();

         int lastCaseOffset;
         lastCaseOffset = caseOffsets.Max();

         //  Check for a jump out of the switch...
         MsilBranch nextBranch;
         nextBranch = (MsilBranch)context.GetTransitionAt(context.CurrentRecord.NextOffset);

         int? exitBlock;
         exitBlock = null;

         // A branch right after the switch that lands before the last case target and on no case
         // is taken as the exit block and added as an extra boundary.
         if ((nextBranch != null) && (nextBranch.TargetOffset < lastCaseOffset) && (!caseOffsets.Contains(nextBranch.TargetOffset)))
         {
            caseOffsets.Add(nextBranch.TargetOffset);
            exitBlock = nextBranch.TargetOffset;
         }

         //  See if there are any branch targets after the last case within the current body...
         //  If there are none, then this switch must not have a block above it...
         int[] postOffsets;
         // Looks at the branch just before each case start and keeps targets inside the body
         // beyond the last case; these are the jumps out of a case, and the largest one marks
         // where the switch ends.
         postOffsets = (from t in caseOffsets select context.GetTransitionJustBefore(t)).OfType<MsilBranch>().Select(b => b.TargetOffset).Where(t => BodyContains(t) && t > lastCaseOffset).ToArray();

         int lastCaseEnd;

         if (postOffsets.Length == 0)
         {
            int? lastBlockStart;
            lastBlockStart = context.GetBlockStartAfter(caseOffsets.Max());

            // With no such jumps, the switch ends at the next block start after the last case, or
            // at the body end if there is none.
            lastCaseEnd = lastBlockStart.HasValue ? lastBlockStart.Value : BodyEndOffset;
         }
         else
         {
            lastCaseEnd = postOffsets.Max();
         }

         // For cases at 0x20, 0x30 and 0x40 with jumps out to 0x55, the boundaries become 0x20,
         // 0x30, 0x40, 0x55; sorting is needed because the exit block may have been appended out
         // of order.
         caseOffsets.Add(lastCaseEnd);
         caseOffsets.Sort();

         MsilSwitchFlowAnalyzer flow;
         flow = new MsilSwitchFlowAnalyzer(CurrentFlow, context.CurrentRecord.Offset, lastCaseEnd, context.CurrentRecord.NextOffset, lastCaseEnd, value, valueType, targetOffsets, exitBlock, caseOffsets.ToArray());

         context.Advance();
         AnalyzeInnerBlock(flow);

         // The analyzer's condition is read only after the inner analysis has run, then the
         // statement is added to the statement list restored by AnalyzeInnerBlock.
         flow.SwitchStatement.SwitchExpression = flow.Condition;
         context.Statements.Add(flow.SwitchStatement);
      }

      /// <summary>
      /// Only the root analyzer handles conditional branches; nested ones forward upward. A forward
      /// branch becomes a condition block over the records it skips, while a backward one throws,
      /// since back-edges that form loops are expected to be consumed earlier by loop detection.
      /// </summary>
      protected virtual void AnalyzeConditionalBranch(MsilBranch branch)
      {
         if (ParentAnalyzer != null)
         {
            ParentAnalyzer.AnalyzeConditionalBranch(branch);
         }
         else
         {
            //  The topmost object in the stack is the value being tested by the conditional branch...
            Expression value;
            value = Context.PopExpression();

            bool forward;
            forward = branch.TargetOffset > Context.CurrentRecord.Offset;

            if (forward)
            {
               //  This flow control point manifests in a block within the body
               int nextInstruction;
               nextInstruction = Context.CurrentRecord.NextOffset;

               int targetInstruction;
               targetInstruction = branch.TargetOffset;

               // Advanced before the condition analyzer runs, so it starts on the first record
               // that the branch skips.
               Context.Advance();

               //  Format the data-based condition as a true/false case...
               value = value.CoerceTo(typeof(bool));
               // The skipped records run only when the branch is not taken, so the condition is
               // negated: a brtrue on x over a block yields a block guarded by !x. Coercing to
               // bool before negating keeps the negation logical for non-bool stack values.
               value = !value;
               value = value.CoerceTo(typeof(bool));

               MsilConditionFlowAnalyzer innerFlow;
               // The condition block spans from the branch record to the target, and its body from
               // the next record to the target.
               innerFlow = new MsilConditionFlowAnalyzer(CurrentFlow, value, branch.SourceOffset, targetInstruction, nextInstruction, targetInstruction);

               CurrentFlow.AnalyzeInnerBlock(innerFlow);

               if (innerFlow.ConditionStatement != null)
               {
                  //  Check for anonymous delegates...
                  var cacheField = new BackreferenceTemplate<FieldReferenceExpression>(new MemberTemplate[] { new PropertyTemplate<FieldInfo>("Field", new DelegatedTemplate<FieldInfo>(ReflectionExtensions.IsAnonymousDelegateCacheField)) });
                  var methodExpr = new ObjectTemplate<MethodReferenceExpression>(null);
                  var anonCheck = new ObjectTemplate<NullCheck>(new MemberTemplate[] { new PropertyTemplate<FieldReferenceExpression>("Left", cacheField), new PropertyTemplate<ConstantExpression>("Right", new NodeEqualityTemplate<ConstantExpression>(NullConstantExpression.Instance)) });
                  var assignment = new ObjectTemplate<ConditionStatement>(new MemberTemplate[] { new PropertyTemplate<NullCheck>("Condition", anonCheck), new PropertyTemplate<IEnumerable<Statement>>("TrueStatements", new EnumerableTemplate<Statement>(new ElementTemplate[] { new ElementTemplate<AssignmentStatement>(0, new ObjectTemplate<AssignmentStatement>(new MemberTemplate[] { new PropertyTemplate<FieldReferenceExpression>("Variable", cacheField), new PropertyTemplate<NewObjectExpression>("Initializer", new ObjectTemplate<NewObjectExpression>(new MemberTemplate[]{  new PropertyTemplate<IEnumerable<Expression>>("Arguments", new EnumerableTemplate<Expression>(new ElementTemplate[] { new ElementTemplate<MethodReferenceExpression>(0,
                     methodExpr
                  ) }, null))}))
               }))
            }, null)) });

                  // On a match the guard is not emitted; the anonymous method is rebuilt and
                  // stored in the context's delegate table keyed by the cache field. Any other
                  // condition statement is recorded as is.
                  if (assignment.Inspect(innerFlow.ConditionStatement))
                  {
                     MethodReferenceExpression anonDelegate;
                     anonDelegate = methodExpr.CapturedValue;

                     MethodInfo method;
                     method = anonDelegate.Method;

                     // Each parameter of the anonymous method becomes a workspace variable with
                     // the same name and type, used as the arguments of the rebuilt function.
                     var parameters = method.GetParameters();
                     TypedVariable[] args;
                     args = new TypedVariable[parameters.Length];
                     for (int i = 0; i < parameters.Length; i++)
                     {
                        ParameterInfo param;
                        param = parameters[i];

                        WorkspaceVariable variable;
                        variable = new WorkspaceVariable(param.Name, param.ParameterType);

                        args[i] = variable;
                     }

                     IEnumerable<Statement> statements;
                     statements = null;
                     // Any exception while disassembling the anonymous method is swallowed and
                     // gives an empty body.
                     try
                     {
                        var analysisResult = MsilDisassembler.Disassemble(method);
                        statements = analysisResult.Statements;
                     }
                     catch
                     {
                        statements = new Statement[0];
                     }

                     Expression functionBody;
                     functionBody = null;

                     // A body that is a single return statement becomes a lambda over the returned
                     // expression; anything else becomes an anonymous method with the full
                     // statement list.
                     if (statements.Count() == 1 && statements.ElementAt(0) is ReturnStatement)
                     {
                        ReturnStatement singleStatement;
                        singleStatement = (ReturnStatement)statements.ElementAt(0);

                        functionBody = new LambdaExpression(singleStatement.Expression, args);
                     }
                     else
                     {
                        functionBody = new AnonymousMethodExpression(args, statements);
                     }

                     Context.AnonymousMethodDelegateTable[cacheField.CapturedValue.Field] = functionBody;
                  }
                  else
                  {
                     Context.Statements.Add(innerFlow.ConditionStatement);
                  }
               }
            }
            else
            {
               throw new InvalidOperationException("Invalid conditional branch");
            }
         }
      }

      protected virtual void OnEnterBlock() { }

      protected virtual void OnEnterBody() { }

      /// <summary>
      /// By default leaving the body drops both the active list and the context's list, so derived
      /// analyzers that keep collecting after the body must override this.
      /// </summary>
      protected virtual void OnExitBody()
      {
         ActiveStatementBlock = null;
         Context.Statements = null;
      }

      protected virtual void OnExitBlock() { }

      // -------------------------- Body-level methods ---------------------------
      public MsilFlowAnalyzer InnerBlock
      {
         get { return _innerBlock; }
         private set { _innerBlock = value; }
      }

      /// <summary>
      /// Follows InnerBlock links to the innermost analyzer currently running, or this one when
      /// nothing is nested.
      /// </summary>
      public MsilFlowAnalyzer CurrentFlow
      {
         get
         {
            return (InnerBlock != null) ? InnerBlock.CurrentFlow : this;
         }
      }

      /// <summary>
      /// Runs a nested analyzer on the shared context. If one is already running, the call is
      /// passed down the chain, so only the innermost flow ever nests.
      /// </summary>
      protected void AnalyzeInnerBlock(MsilFlowAnalyzer inner)
      {
         if (inner == null) throw new ArgumentNullException("inner");

         if (InnerBlock != null)
         {
            InnerBlock.AnalyzeInnerBlock(inner);
         }
         else
         {
            MsilDisassemblyContext context;
            context = Context;

            InnerBlock = inner;

            // The caller's statement list is saved because the inner Analyze replaces
            // context.Statements; restoring it before recording declarations puts them into the
            // outer list.
            List<Statement> statements;
            statements = context.Statements;

            //  Run analysis on the inner block...
            inner.Analyze();

            context.Statements = statements;
            InnerBlock = null;

            //  Map all the external local variable references...
            foreach (LocalVariable local in inner.ExternalLocalReferences)
            {
               if (!ExternalLocalReferences.Contains(local))
               {
                  bool noneWrite;
                  noneWrite = local.Usage != LocalVariableUsage.None;

                  if (noneWrite)
                  {
                     VariableDeclarationStatement variableDeclaration;
                     variableDeclaration = new VariableDeclarationStatement(local);

                     context.RecordStatement(variableDeclaration);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Builds the exception analyzer for the try region at the current record. Clauses are sorted
      /// by handler offset and the block ends at the end of the last handler: try 0x00 length 0x20
      /// with handlers at 0x20 (length 0x10) and 0x30 (length 0x08) gives a block end of 0x38.
      /// </summary>
      protected MsilExceptionFlowAnalyzer GetExceptionFlow(int tryLength)
      {
         IEnumerable<ExceptionHandlingClause> clauses;
         clauses = Context.GetExceptionHandlingClauses(Context.CurrentRecord.Offset, tryLength);

         clauses = clauses.OrderBy(c => c.HandlerOffset);

         ExceptionHandlingClause lastClause;
         lastClause = clauses.Last();

         int blockEndOffset;
         blockEndOffset = lastClause.HandlerOffset + lastClause.HandlerLength;

         MsilExceptionFlowAnalyzer flow;
         flow = new MsilExceptionFlowAnalyzer(CurrentFlow, Context.CurrentRecord.Offset, blockEndOffset, tryLength, clauses);

         return flow;
      }

      /// <summary>
      /// Main loop: decides which locals belong to this block, then processes records while the
      /// current offset lies in the block, opening nested do-loop or try analyses where detected
      /// and firing the enter/exit hooks as the body is crossed.
      /// </summary>
      public virtual void Analyze()
      {
         MsilDisassemblyContext context;
         context = Context;

         #region Variable tracking and initialization
         context.Statements = ActiveStatementBlock;

         foreach (LocalVariable local in context.LocalVariables)
         {
            // DeclaredVariables lives on the shared context, so a local claimed by any analyzer is
            // not reconsidered by later ones.
            if (context.DeclaredVariables.Contains(local))
            {
               //  Do nothing; this is just optimization...
               continue;
            }

            bool writtenInBlock;
            writtenInBlock = context.IsVariableReferencedWithin(local, BlockStartOffset, BlockEndOffset);

            bool writtenInBody;
            writtenInBody = context.IsVariableReferencedWithin(local, BodyStartOffset, BodyEndOffset);

            bool writtenOutsideBody;
            writtenOutsideBody = context.IsVariableReferencedOutsideOf(local, BodyStartOffset, BodyEndOffset);

            bool declaredOutside;
            declaredOutside = writtenInBlock && !writtenInBody;

            bool blockRelatedVariable;
            blockRelatedVariable = ((writtenOutsideBody && writtenInBlock) || (writtenInBody && declaredOutside));

            // A local referenced neither in the body nor outside it, or one tied to the block, is
            // marked declared; block-related ones are also listed as external so the enclosing
            // analyzer records their declaration.
            if ((!writtenOutsideBody && !writtenInBody) || blockRelatedVariable)
            {
               context.DeclaredVariables.Add(local);
            }

            if (blockRelatedVariable)
            {
               ExternalLocalReferences.Add(local);
            }
         }
         #endregion

         OnEnterBlock();

         bool bodyEntered;
         bodyEntered = false;

         while (context.CurrentRecord != null && BlockContains(context.CurrentRecord.Offset))
         {
            // Reset on every pass because nested analyses and OnExitBody replace the context's
            // statement list.
            context.Statements = ActiveStatementBlock;

            bool entering;
            entering = !bodyEntered && BodyContains(context.CurrentRecord.Offset);

            if (entering)
            {
               bodyEntered = true;
               OnEnterBody();
            }

            int? longestTry;
            // The longest try region starting at this record is looked up before loop detection so
            // its end can limit which back-edges count.
            longestTry = context.GetLongestTryBlockAt(context.CurrentRecord.Offset, BodyEndOffset);

            MsilLoopFlowAnalyzer doContext;
            // Adding an int to a null int? yields null, so with no try here the do-loop search has
            // no lower limit.
            doContext = TryGetDoLoopContext(context.CurrentRecord.Offset + longestTry);

            // Do loops are checked before try blocks at the same offset, and the try end limits
            // which back-edges count.
            if (doContext != null)
            {
               AnalyzeInnerBlock(doContext);

               ActiveStatementBlock.Add(doContext.LoopStatement);
            }
            else if (longestTry.HasValue)
            {
               MsilExceptionFlowAnalyzer tryFlow;
               tryFlow = GetExceptionFlow(longestTry.Value);

               context.FlushGhosts();

               Statement lastStatement;
               // Captured before the try is analyzed so it can be checked afterwards for a
               // preceding GetEnumerator declaration.
               lastStatement = ActiveStatementBlock.LastOrDefault();

               AnalyzeInnerBlock(tryFlow);

               //  If the last statement was a GetEnumerator() call, then this is an iterator; make that conversion...
               var iterType = new ObjectTemplate<LocalVariable>(null);
               var enumerable = new ObjectTemplate<Expression>(null);
               var getCall = new ObjectTemplate<VariableDeclarationStatement>(new MemberTemplate[] { new PropertyTemplate<LocalVariable>("Variable", iterType), new PropertyTemplate<BoundFunctionCallExpression>("Initializer", new ObjectTemplate<BoundFunctionCallExpression>(new MemberTemplate[] { new PropertyTemplate<BoundMethodCallFunction>("Function", new ObjectTemplate<BoundMethodCallFunction>(new MemberTemplate[] { new PropertyTemplate<MethodInfo>("Method", new ObjectTemplate<MethodInfo>(new MemberTemplate[] { new PropertyTemplate<string>("Name", new NodeEqualityTemplate<string>("GetEnumerator")) })) })), new PropertyTemplate<Expression[]>("Arguments", new ArrayTemplate<Expression>(new ElementTemplate[] { new ElementTemplate<Expression>(0, enumerable) }, new MemberTemplate[] { new PropertyTemplate<int>("Length", new NodeEqualityTemplate<int>(1)) })) })) });

               bool iteratorDetected;
               iteratorDetected = false;

               if (getCall.Inspect(lastStatement))
               {
                  var variable = new ObjectTemplate<LocalVariable>(null);

                  var inc = new ObjectTemplate<VariableDeclarationStatement>(new MemberTemplate[] { new PropertyTemplate<LocalVariable>("Variable", variable) });

                  var tryStatements = new EnumerableTemplate<Statement>(new ElementTemplate[] { new ElementTemplate<VariableDeclarationStatement>(0, inc) }, null);

                  // Built only after getCall has matched, because it reads iterType.CapturedValue:
                  // the try must start with a loop whose condition is MoveNext on that same
                  // variable and whose body starts with a variable declaration.
                  var loop = new ObjectTemplate<TryBlock>(new MemberTemplate[] { new PropertyTemplate<IEnumerable<Statement>>("TryStatements", new EnumerableTemplate<Statement>(new ElementTemplate[] { new ElementTemplate<LoopStatement>(0, new ObjectTemplate<LoopStatement>(new MemberTemplate[] { new PropertyTemplate<BoundFunctionCallExpression>("Condition", new ObjectTemplate<BoundFunctionCallExpression>(new MemberTemplate[] { new PropertyTemplate<BoundMethodCallFunction>("Function", new ObjectTemplate<BoundMethodCallFunction>(new MemberTemplate[] { new PropertyTemplate<MethodInfo>("Method", new ObjectTemplate<MethodInfo>(new MemberTemplate[] { new PropertyTemplate<string>("Name", new NodeEqualityTemplate<string>("MoveNext")) })) })), new PropertyTemplate<IEnumerable<Expression>>("Arguments", new EnumerableTemplate<Expression>(new ElementTemplate[] { new ElementTemplate<BoundVariableReferenceExpression>(0, new ObjectTemplate<BoundVariableReferenceExpression>(new MemberTemplate[] { new PropertyTemplate<LocalVariable>("Variable", new NodeEqualityTemplate<LocalVariable>(iterType.CapturedValue)) })) }, null)) })), new PropertyTemplate<IEnumerable<Statement>>("Statements", tryStatements) })) }, null)) });

                  iteratorDetected = loop.Inspect(tryFlow.TryBlock);

                  if (iteratorDetected)
                  {
                     // On a match, the GetEnumerator declaration is removed and the whole try is
                     // replaced by an iterator loop over the captured source.
                     context.Statements.Remove(lastStatement);

                     var ret = new IteratorLoop();
                     ret.Source = enumerable.CapturedValue;
                     ret.ElementVariable = variable.CapturedValue;
                     ret.Statements.AddRange(tryStatements.CapturedValue);
                     // The element declaration is dropped from the body because the iterator loop
                     // carries that variable as ElementVariable.
                     ret.Statements.Remove(inc.CapturedValue);

                     Context.RecordStatement(ret);
                  }
               }

               if (!iteratorDetected)
               {
                  ActiveStatementBlock.Add(tryFlow.TryBlock);
               }
            }

            // Runs for every pass, including after a nested do-loop or try analysis, on whichever
            // record the context has reached.
            AnalyzeRecord();

            bool exiting;
            // The body is left when records run out or the next offset falls outside it; the flag
            // is then cleared so OnEnterBody fires again if the body is re-entered.
            exiting = bodyEntered && (context.CurrentRecord == null || !BodyContains(context.CurrentRecord.Offset));

            if (exiting)
            {
               bodyEntered = false;
               OnExitBody();
            }
         }

         OnExitBlock();
      }

      /// <summary>
      /// Processes the current record: the context's opcode handler runs first, then branch records
      /// go to the switch, conditional or local branch handlers, which advance the context
      /// themselves; all other records are advanced here.
      /// </summary>
      protected virtual void AnalyzeRecord()
      {
         MsilDisassemblyContext context;
         context = Context;

         MsilRecord record;
         record = context.CurrentRecord;

         context.OpCodeHandler(context);

         bool unconditional;
         unconditional = record.OpCode.FlowControl == FlowControl.Branch;

         bool conditional;
         conditional = record.OpCode.FlowControl == FlowControl.Cond_Branch;

         if (unconditional || conditional)
         {
            //  Branch detected!
            MsilSwitch potentialSwitch;
            // A switch opcode has conditional-branch flow control, so the transition is checked
            // for a switch before being treated as a plain branch.
            potentialSwitch = context.GetTransitionAt(record.Offset) as MsilSwitch;

            if (potentialSwitch != null)
            {
               AnalyzeSwitch(potentialSwitch);
            }
            else
            {
               MsilBranch branch;
               branch = (MsilBranch)context.GetTransitionAt(record.Offset);

               if (conditional)
               {
                  AnalyzeConditionalBranch(branch);
               }
               else
               {
                  AnalyzeLocalBranch(branch);
               }
            }
         }
         else
         {
            context.Advance();
         }
      }
   }
}
