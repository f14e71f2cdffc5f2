/*
 * Holds all the mutable state for turning one method's IL records into statements and expressions,
 * with OpCodeHandler as the callback that does the per-instruction work. The walk moves through
 * Records one by one with Advance, and CurrentRecord anchors frame offsets, ghost assignments and
 * block checks. Operands pass through the expression stack. Assignments can be held back as
 * "ghosts" and either inlined with UnghostValue or emitted later as statements. Statements go into
 * whichever block the attached flow analyzer marks active. Block start offsets, exception clauses
 * and branch transitions give the offset lookups that the flow analysis relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.Reflection.Disassembly.Flow;
using Melravik.PeInspector.Reflection.Operations;

namespace Melravik.PeInspector.Reflection.Disassembly
{
	internal class MsilDisassemblyContext
	{
		/// <summary>
		/// Requires a method with an IL body, because the body, its IL length and its locals are
		/// read here. The record enumerator is created but not advanced, so CurrentRecord has no
		/// meaning until the first Advance call returns true.
		/// </summary>
		public MsilDisassemblyContext(MethodBase method, IEnumerable<MsilRecord> records, Action<MsilDisassemblyContext> opCodeHandler)
		{
			if(method == null) throw new ArgumentNullException("method");
			if(records == null) throw new ArgumentNullException("records");
			if(opCodeHandler == null) throw new ArgumentNullException("opCodeHandler");

			Method = method;
			Records = records;
			Transitions = new List<MsilTransition>();
			OpCodeHandler = opCodeHandler;
			ExpressionStack = new Stack<MsilStackEntry>();
			MethodBody = method.GetMethodBody();
			// MethodLength serves as the exclusive end offset of the last block in GetBlockEnd.
			MethodLength = MethodBody.GetILAsByteArray().Length;
			StatementFrameTable = new Dictionary<Statement, MsilFrameInfo>();
			StatementLocalVariableReferences = new List<LocalVariable>();
			VariableReferences = new List<MsilVariableReference>();
			DeclaredVariables = new List<Variable>();
			GhostedAssignmentTable = new Dictionary<ISettableExpression, GhostAssignment>();
			DecisionValueTable = new Dictionary<LocalVariable, Expression>();
			AnonymousMethodDelegateTable = new Dictionary<FieldInfo, Expression>();
			InitializeLocalVariables();
			InitializeParameters();

			_blockStartOffsets = new List<int>();
			Blocks = new List<MsilBlock>();
			RecordEnumerator = Records.GetEnumerator();
			LabelTable = new Dictionary<Int32, Label>();
			LinqParameterTable = new Dictionary<LocalVariable, TypedVariable>();
		}

		public override string ToString()
		{
			// Gives the declaring type's full name, then "::", then the method's own string form.
			return string.Format(
				"{0}::{1}",
				Method.DeclaringType.FullName,
				Method);
		}

		public MethodBase Method { get; private set; }
		public MethodBody MethodBody { get; private set; }
		public Int32 MethodLength { get; private set; }
		
		public Action<MsilDisassemblyContext> OpCodeHandler { get; private set; }
		
		public IEnumerable<MsilRecord> Records { get; private set; }
		/// <summary>
		/// Single throws unless exactly one record starts at the offset.
		/// </summary>
		public MsilRecord GetRecordAt(Int32 offset)
		{
			return Records.Single(delegate(MsilRecord record)
			{
				return record.Offset == offset;
			});
		}
		/// <summary>
		/// Finds the record whose NextOffset equals offset, which is the instruction that ends
		/// right there. Offset 0 returns null because no record comes before the first one. Any
		/// other offset without such a record makes Single throw.
		/// </summary>
		public MsilRecord GetRecordJustBefore(Int32 offset)
		{
			if (offset == 0) return null;
			return Records.Single(
				record => record.NextOffset == offset);
		}
		public MsilRecord CurrentRecord
		{
			get
			{
				return RecordEnumerator.Current;
			}
		}
		private IEnumerator<MsilRecord> RecordEnumerator { get; set; }
		/// <summary>
		/// Returns false once the records run out, and CurrentRecord must not be used after that.
		/// </summary>
		public Boolean Advance()
		{
			var result = RecordEnumerator.MoveNext();
			return result;
		}

		public List<MethodArgumentVariable> Parameters { get; private set; }
		private void InitializeParameters()
		{
			var newParams = new List<MethodArgumentVariable>();
			var @params = Method.GetParameters();
			foreach (var param in @params)
			{
				var typedVariable = new MethodArgumentVariable(param);
				newParams.Add(typedVariable);
			}
			Parameters = newParams;
		}

		public List<LocalVariable> LocalVariables { get; private set; }
		/// <summary>
		/// Names come from each local's position in the body, so the first local is "$var0" and the
		/// next is "$var1".
		/// </summary>
		private void InitializeLocalVariables()
		{
			var methodBody = Method.GetMethodBody();
			var newVars = new List<LocalVariable>();
			foreach (var localVarInfo in methodBody.LocalVariables)
			{
				var name = "$var" + newVars.Count;
				var @var = new LocalVariable(name, localVarInfo);

				newVars.Add(@var);
			}
			LocalVariables = newVars;
		}

		public List<MsilVariableReference> VariableReferences { get; private set; }
		/// <summary>
		/// The range is half-open, so a reference at exactly blockEndOffset counts as outside. For
		/// example, with the range 10 to 20, offsets 10 and 19 match but 20 does not.
		/// </summary>
		public Boolean IsVariableReferencedWithin(Variable variable, Int32 blockStartOffset, Int32 blockEndOffset)
		{
			var result = VariableReferences.Exists(r =>
				r.Variable == variable
				&& r.Offset >= blockStartOffset 
				&& r.Offset < blockEndOffset);

			return result;
		}
		/// <summary>
		/// This is the exact complement of IsVariableReferencedWithin over the same half-open
		/// range.
		/// </summary>
		public Boolean IsVariableReferencedOutsideOf(Variable variable, Int32 blockStartOffset, Int32 blockEndOffset)
		{
			var result = VariableReferences.Exists(r =>
				r.Variable == variable
				&& (r.Offset < blockStartOffset || r.Offset >= blockEndOffset));

			return result;
		}
		/// <summary>
		/// Returns the reference to the variable with the smallest offset strictly greater than
		/// offset, or null if there is none.
		/// </summary>
		public MsilVariableReference FindNextVariableReference(Int32 offset, Variable variable)
		{
			if(variable == null)
				throw new ArgumentNullException("variable");

			var result = VariableReferences
				.Where(reference =>
					reference.Offset > offset
					&& reference.Variable == variable)
				.OrderBy(reference => reference.Offset)
				.FirstOrDefault();

			return result;
		}
		public Boolean IsVariableReferencedAfter(Int32 offset, Variable variable, MsilVariableReferenceType referenceType)
		{
			var result = VariableReferences.Exists(delegate(MsilVariableReference reference)
			{
				return reference.Offset > offset
					&& reference.Variable == variable
					&& reference.Type == referenceType;
			});

			return result;
		}

		public List<Variable> DeclaredVariables { get; private set; }
		protected Dictionary<ISettableExpression, GhostAssignment> GhostedAssignmentTable { get; private set; }
		/// <summary>
		/// Adds a pending assignment operation to the ghost buffer.
		/// </summary>
		public void GhostAssign(ISettableExpression settable, Expression value)
		{
			if(settable == null)
				throw new ArgumentNullException("settable");
			if(value == null)
				throw new ArgumentNullException("value");

			// The frame of a ghost runs from the current frame start to the offset of the current
			// record. If a ghost for the same settable is still pending, it is overwritten, so
			// only the latest value for that target survives.
			var newGhostAssignment = new GhostAssignment(settable, value, new MsilFrameInfo(_currentFrameStartOffset, CurrentRecord.Offset));
			GhostedAssignmentTable[settable] = newGhostAssignment;
		}
		/// <summary>
		/// Returns a pending ghosted value or null.
		/// </summary>
		public Expression UnghostValue(ISettableExpression settable)
		{
			if(settable == null)
				throw new ArgumentNullException("settable");

			GhostAssignment ghost;
			Expression value = null;
			if(GhostedAssignmentTable.TryGetValue(settable, out ghost))
			{
				// Removing the entry means the value is consumed exactly once, so it is not also
				// emitted later as an assignment when ghosts are flushed.
				GhostedAssignmentTable.Remove(settable);
				value = ghost.Value;
			}

			return value;
		}
		private Boolean CanFlushGhosts { get { return Statements != null; } }
		/// <summary>
		/// If possible, flushes any ghost buffer operations to the current statement block as a statement.
		/// </summary>
		public void FlushGhostsIfPossible()
		{
			if(CanFlushGhosts)
				FlushGhosts();
		}
		/// <summary>
		/// Flushes any ghost buffer operations to the current statement block as a statement.
		/// </summary>
		public void FlushGhosts()
		{
			if(Statements == null)
				throw new InvalidOperationException("Cannot flush ghosts without active statement block");
			// The loop works on a copy of the entries, and the table is cleared once after the
			// loop.
			var ghosts = GhostedAssignmentTable.ToArray();
			foreach (var assignmentPair in ghosts)
			{
				var ghost = assignmentPair.Value;
				Statement statement;
				var variableReferenceExpression = ghost.Settable as BoundVariableReferenceExpression;
				var variable = variableReferenceExpression == null ? null : variableReferenceExpression.Variable as LocalVariable;
				// The first flushed write to an undeclared local becomes a declaration with an
				// initializer. Later writes to it, and writes to any other settable, become plain
				// assignments.
				if(variable != null && !DeclaredVariables.Contains(variable))
				{
					statement = new VariableDeclarationStatement(variable)
					{
						Initializer = ghost.Value
					};
					DeclaredVariables.Add(variable);
				}
				else
				{
					statement = new AssignmentStatement(ghost.Settable, ghost.Value);
				}
				var frameInfo = ghost.FrameInfo;
				StatementFrameTable[statement] = frameInfo;
				// Each flushed ghost moves the frame start to its own end offset, so the next
				// statement's frame begins after it.
				_currentFrameStartOffset = frameInfo.EndOffset;
				Statements.Add(statement);
			}
			GhostedAssignmentTable.Clear();
		}
		
		private int _currentFrameStartOffset;

		protected Dictionary<LocalVariable, Expression> DecisionValueTable { get; private set; }
		public void RecordDecision(LocalVariable variable, Expression value)
		{
			if(variable == null)
				throw new ArgumentNullException("variable");
			if(value == null)
				throw new ArgumentNullException("value");

			// Pending ghosts are emitted before the decision value is stored.
			FlushGhostsIfPossible();
			DecisionValueTable[variable] = value;
		}
		public Expression GetDecision(LocalVariable variable)
		{
			if(variable == null)
				throw new ArgumentNullException("variable");

			Expression decisionValue;
			// Returns null when no decision has been recorded for the variable.
			DecisionValueTable.TryGetValue(variable, out decisionValue);
			return decisionValue;
		}

		public Dictionary<LocalVariable, TypedVariable> LinqParameterTable { get; private set; }
		public Dictionary<FieldInfo, Expression> AnonymousMethodDelegateTable { get; private set; }

		private List<Int32> _blockStartOffsets;
		public IEnumerable<Int32> BlockStartOffsets
		{
			get
			{
				return _blockStartOffsets;
			}
		}
		/// <summary>
		/// Duplicates are ignored, so each offset is stored only once.
		/// </summary>
		public void MarkBlockStartOffset(Int32 offset)
		{
			if(!_blockStartOffsets.Contains(offset))
				_blockStartOffsets.Add(offset);
		}
		public Boolean IsBlockStart()
		{
			var offsets = BlockStartOffsets;
			var offset = CurrentRecord.Offset;
			var result = offsets.Contains(offset);
			return result;
		}
		/// <summary>
		/// Returns the nearest block start at or before offset. For example, with starts {0, 10,
		/// 24}, an offset of 15 gives 10. If no start is at or below offset, Max throws.
		/// </summary>
		public Int32 GetBlockStartBefore(Int32 offset)
		{
			var startOffset = BlockStartOffsets.Where(o => o <= offset).Max();

			return startOffset;
		}
		/// <summary>
		/// Returns the next block start strictly after offset, or MethodLength when there is none.
		/// With starts {0, 10, 24}, an offset of 15 gives 24 and an offset of 30 gives
		/// MethodLength.
		/// </summary>
		public Int32 GetBlockEnd(Int32 offset)
		{
			var startOffsets = BlockStartOffsets.Where(o => o > offset).ToArray();
			var endOffset = startOffsets.Length == 0
				? MethodLength
				: startOffsets.Min();

			return endOffset;
		}
		public List<MsilBlock> Blocks { get; private set; }
		/// <summary>
		/// Looks only at clauses whose try block starts at tryOffset and ends strictly before
		/// tryEndOffsetLimit. For example, with a try at 4, a limit of 40 and try lengths 20 and
		/// 36, only 20 passes because 36 is not below 40 - 4. The result is then 20, or null if
		/// nothing passes.
		/// </summary>
		public Int32? GetLongestTryBlockAt(Int32 tryOffset, Int32 tryEndOffsetLimit)
		{
			var tryLengths = MethodBody
				.ExceptionHandlingClauses
				.Where(c => c.TryOffset == tryOffset
					&& c.TryLength < (tryEndOffsetLimit - c.TryOffset))
				.Select(c => c.TryLength)
				.ToArray();
			Int32? result = tryLengths.Length > 0
				? tryLengths.Max()
				: default(Int32?);
			
			return result;
		}
		/// <summary>
		/// Collects every clause that shares exactly this try region, such as several catch
		/// handlers on the same try. The result is a snapshot array.
		/// </summary>
		public IEnumerable<ExceptionHandlingClause> GetExceptionHandlingClauses(Int32 tryOffset, Int32 tryLength)
		{
			var clauses = MethodBody
				.ExceptionHandlingClauses
				.Where(c =>
					c.TryOffset == tryOffset
						&& c.TryLength == tryLength)
				.ToArray();

			return clauses;
		}
		public MsilBlock GetBlockAtOffset(Int32 startOffset)
		{
			foreach (var block in Blocks)
				if (block.StartOffset == startOffset)
					return block;

			return null;
		}
		/// <summary>
		/// Blocks are half-open ranges, and the first block in list order that contains offset
		/// wins.
		/// </summary>
		public MsilBlock GetBlockContainingOffset(Int32 offset)
		{
			foreach (var block in Blocks)
				if (block.StartOffset <= offset && block.EndOffset > offset)
				{
					return block;
				}
			return null;
		}

		public List<MsilTransition> Transitions { get; private set; }
		/// <summary>
		/// The result is a lazy query, so it is evaluated against Transitions whenever it is
		/// enumerated and includes transitions added after this call.
		/// </summary>
		public IEnumerable<MsilBranch> FindBranchesTo(Int32 offset)
		{
			var branches = Transitions
				.OfType<MsilBranch>()
				.Where(branch => branch.TargetOffset == offset);

			return branches;
		}
		/// <summary>
		/// Selects branches whose source is at or after fromAfter and whose target is at or before
		/// toBefore. Like FindBranchesTo, the query is lazy.
		/// </summary>
		public IEnumerable<MsilBranch> FindLoopBranches(Int32 fromAfter, Int32 toBefore)
		{
			var branches = Transitions
				.OfType<MsilBranch>()
				.Where(branch =>
					branch.SourceOffset >= fromAfter
					&& branch.TargetOffset <= toBefore);

			return branches;
		}
		public MsilTransition GetTransitionAt(Int32 offset)
		{
			// Throws if more than one transition has the same source offset.
			var result = Transitions.SingleOrDefault(
				transition => transition.SourceOffset == offset);

			return result;
		}
		/// <summary>
		/// Finds the end of the block that holds offset, then the record ending exactly there, then
		/// the transition at that record. This gives the transition that leaves the block.
		/// </summary>
		public MsilTransition GetTransitionAfter(Int32 offset)
		{
			Int32? endOffset = GetBlockEnd(offset);
			if (!endOffset.HasValue)
				return null;

			var precedingRecord = GetRecordJustBefore(endOffset.Value);
			var transition = GetTransitionAt(precedingRecord.Offset);

			return transition;
		}
		public MsilTransition GetTransitionJustBefore(Int32 offset)
		{
			// Offset 0 has no preceding instruction, so there is no transition before it.
			if (offset == 0) return null;
			var record = GetRecordJustBefore(offset);
			var transition = GetTransitionAt(record.Offset);
			return transition;
		}

		public Dictionary<Int32, Label> LabelTable { get; private set; }
		/// <summary>
		/// Labels are created once per offset and reused after that. The name uses four uppercase
		/// hex digits, so offset 26 becomes "Label_001A".
		/// </summary>
		public Label GetLabel(Int32 offset)
		{
			Label label;
			if(!LabelTable.TryGetValue(offset, out label))
			{
				label = new Label(string.Format("Label_{0:X4}", offset));
				LabelTable[offset] = label;
			}
			return label;
		}
		protected Stack<MsilStackEntry> ExpressionStack { get; private set; }
		public Expression PopExpression()
		{
			return ExpressionStack.Pop().Expression;
		}
		public MsilStackEntry PopStackEntry()
		{
			return ExpressionStack.Pop();
		}
		public Expression PeekExpression()
		{
			return ExpressionStack.Peek().Expression;
		}
		/// <summary>
		/// Stack&lt;T&gt;.ToList lists entries from the top down, so depth 0 is the top entry and
		/// depth 1 is the one below it.
		/// </summary>
		public MsilStackEntry PeekStackEntry(Int32 depth)
		{
			var stackEntry = ExpressionStack.ToList()[depth];

			return stackEntry;
		}
		public Expression PeekExpression(Int32 depth)
		{
			return PeekStackEntry(depth).Expression;
		}
		public void PushStackEntry(MsilStackEntry stackEntry)
		{
			ExpressionStack.Push(stackEntry);
		}
		public void PushStackEntry(Expression expression, Type expressionType)
		{
			if(expression == null)
				throw new ArgumentNullException("expression");
			if(expressionType == null)
				throw new ArgumentNullException("expressionType");

			PushStackEntry(new MsilStackEntry(expression, expressionType));
		}
		public void ClearExpressions()
		{
			ExpressionStack.Clear();
		}
		public Int32 ExpressionCount
		{
			get
			{
				return ExpressionStack.Count;
			}
		}

		public Int32 StatementCount { get; private set; }
		private IList<Statement> _statements;
		/// <summary>
		/// The current block in which statements are deposited.
		/// </summary>
		public IList<Statement> Statements
		{
			get
			{
				return _statements;
			}
			private set
			{
				// Switching to a different block first flushes pending ghosts into the old block,
				// so they land where they were made. Setting the block when none was set before,
				// or setting the same list again, flushes nothing.
				if(_statements != null && !ReferenceEquals(value, _statements))
				{
					FlushGhosts();
				}
				_statements = value;
			}
		}
		private MsilFlowAnalyzer _currentFlow;
		public MsilFlowAnalyzer CurrentFlow
		{
			get
			{
				return _currentFlow;
			}
			// The handler moves from the old analyzer to the new one, so Statements keeps
			// following whichever block the current analyzer marks active.
			set
			{
				if(_currentFlow != null)
				{
					_currentFlow.ActiveStatementBlockChanged -= CurrentFlow_ActiveStatementBlockChanged;
				}
				_currentFlow = value;
				if(value != null)
				{
					value.ActiveStatementBlockChanged += CurrentFlow_ActiveStatementBlockChanged;
				}
				Statements = value != null ? value.ActiveStatementBlock : null;
			}
		}
		void CurrentFlow_ActiveStatementBlockChanged(object sender, EventArgs e)
		{
			Statements = CurrentFlow != null ? CurrentFlow.ActiveStatementBlock : null;
		}
		/// <summary>
		/// Variables referenced in statements.
		/// </summary>
		public List<LocalVariable> StatementLocalVariableReferences { get; private set; }
		/// <summary>
		/// Adds a bare declaration for each referenced local that is not yet declared, then clears
		/// the pending reference list.
		/// </summary>
		private void FlushVariableDeclarations()
		{
			foreach (var variable in StatementLocalVariableReferences)
			{
				if(!DeclaredVariables.Contains(variable))
				{
					var declaration = new VariableDeclarationStatement(variable);
					Statements.Add(declaration);
					DeclaredVariables.Add(variable);
				}
			}
			StatementLocalVariableReferences.Clear();
		}
		/// <summary>
		/// Associates statements with frame sizes.
		/// </summary>
		public Dictionary<Statement, MsilFrameInfo> StatementFrameTable { get; private set; }
		/// <summary>
		/// The order of steps is fixed: pending declarations first, then ghosts unless ignoreGhosts
		/// is set, then the statement, so declarations and earlier assignments come before it. Only
		/// a computed frame goes into StatementFrameTable, and a frame passed in only sets where
		/// the next frame starts.
		/// </summary>
		public void RecordStatement(Statement statement, Boolean ignoreGhosts = false, MsilFrameInfo frameInfo = null)
		{
			if(statement == null)
				throw new ArgumentNullException("statement");

			FlushVariableDeclarations();

			if(!ignoreGhosts && GhostedAssignmentTable.Count > 0)
			{
				FlushGhosts();
			}
			if(Statements == null)
				throw new InvalidOperationException("No active statement block");
			
			++StatementCount;
			if(frameInfo == null)
			{
				// For example, if the frame starts at 0 and the current record has NextOffset 6,
				// the frame is 0 to 6 exclusive, and the next statement's frame starts at 6.
				var endOffsetExlusive = CurrentRecord.NextOffset;
				frameInfo = new MsilFrameInfo(_currentFrameStartOffset, endOffsetExlusive);
				StatementFrameTable[statement] = frameInfo;
			}
			_currentFrameStartOffset = frameInfo.EndOffset;
			Statements.Add(statement);
		}

		protected string GenerateVariableNameHintFromType(Type type)
		{
			if (type == typeof(String))
			{
				return "text";
			}
			else if (
				type == typeof(Int32)
				|| type == typeof(Int16)
				|| type == typeof(Byte)
				|| type == typeof(SByte)
				|| type == typeof(UInt32)
				|| type == typeof(UInt16)
				|| type == typeof(Int64)
				|| type == typeof(UInt64)
				|| type == typeof(Single)
				|| type == typeof(Double)
				|| type == typeof(Decimal))
			{
				return "num";
			}
			else if (type == typeof(Boolean))
			{
				return "flag";
			}
			else
			{
				// Other types use their Type.Name with a lowercase first letter, so StringBuilder
				// gives "stringBuilder".
				var array = type.Name.ToCharArray();
				array[0] = Char.ToLower(array[0]);
				return new String(array);
			}
		}
		/// <summary>
		/// Adds a counter that starts at 1 to the hint and raises it until no name in
		/// LocalVariables matches. For example, "num1" becomes "num2" if a local already has that
		/// name. Only LocalVariables are checked, so parameter names are never compared.
		/// </summary>
		protected string GenerateVariableName(Type type, string hint)
		{
			if(hint == null)
			{
				hint = GenerateVariableNameHintFromType(type);
			}
			var counter = 1;
			Boolean restart;
			string suggestedName;
			do
			{
				restart = false;
				suggestedName = hint + counter;
				foreach (var local in LocalVariables)
				{
					if(local.Name == suggestedName)
					{
						restart = true;
						++counter;
						break;
					}
				}
			}
			while(restart);

			return suggestedName;
		}
	}
}
