/*
 * Holds the working state for turning one reflected method's IL into statement trees. The caller
 * steps the instruction enumerator with Advance, and the shared current instruction is used to
 * find offsets, blocks, branch transitions and exception clauses. Statements are appended to the
 * active block of the FlowAnalyzer assigned to CurrentFlow. Assignments that cannot be placed yet
 * are buffered as ghosts and emitted later. The private frame start offset links consecutive
 * statements, so each recorded statement's IL range begins where the previous one ended.
 * CurrentFlow must be set before statements are recorded, and Advance must return true before the
 * current instruction is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Lexical.Expressions;
using Melravik.PeInspector.Reflection.Disassembly.Flow;
using Melravik.Lexical.Coding;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Reflection.Disassembly
{
	using BaseEqualityComparer = MemberEqualityComparer;

	/// <summary>
	/// Mutable per-method context, filled in and queried by the opcode handler as it walks the
	/// instruction stream.
	/// </summary>
	internal class MsilDecompilationContext
	{
		/// <summary>
		/// Arguments are validated first, then the tables are built. Method and Parameters must be
		/// assigned before the two Initialize calls, which read them. The enumerator is created but
		/// not advanced, so CurrentInstruction has no value until the first successful Advance.
		/// </summary>
		public MsilDecompilationContext (MethodBase method, IEnumerable<Instruction> instructions, Action<MsilDecompilationContext> opCodeHandler)
		{
			if (method == null)
				throw new ArgumentNullException("method");

			if (instructions == null)
				throw new ArgumentNullException("instructions");

			if (opCodeHandler == null)
				throw new ArgumentNullException("opCodeHandler");

			Method = method;

			Instructions = instructions;

			Transitions = new List<MsilTransition>();

			OpCodeHandler = opCodeHandler;

			Stack = new MsilEvaluationStack();

			// Note: Parameter arity does not include the 'this' reference.

			Parameters = method.GetParameters();

			MethodBody = method.GetMethodBody();

			// The IL byte count; GetBlockEnd uses it as the end of the last block.
			MethodLength = MethodBody.GetILAsByteArray().Length;

			StatementFrameTable = new Dictionary<Statement,MsilFrameInfo>();

			StatementLocalVariableReferences = new List<LocalVariable>();

			VariableReferences = new List<MsilVariableReference>();

			DeclaredVariables = new List<Variable>();

			GhostedAssignmentTable = new Dictionary<ISettableExpression, GhostAssignment>();

			DecisionValueTable = new Dictionary<LocalVariable, Expression>();

			// Keys are compared with the shared member comparer rather than default FieldInfo
			// equality.
			AnonymousMethodDelegateTable = new Dictionary<FieldInfo, Expression>(BaseEqualityComparer.Instance);

            InitializeLocalVariables();
			InitializeParameters();

			_blockStartOffsets = new List<int>();

			Blocks = new List<MsilBlock>();

			InstructionEnumerator = Instructions.GetEnumerator();

			// GetLabel reads through this table, which is given CreateLabel to build labels from
			// offsets.
			LabelTable = new CachedLookupTable<int, Label>(CreateLabel);

			LinqParameterTable = new Dictionary<LocalVariable,TypedVariable>();

			BoxedValues = new List<Expression>();
		}

		#region Indentification

		public override string ToString ()
		{
			// Gives the declaring type's full name and the method's own text, joined by "::".
			return string.Format("{0}::{1}", Method.DeclaringType.FullName, Method);
		}

		#endregion Indentification

		#region Method Representation

		public MethodBase Method
		{ get; private set; }

		public ParameterInfo[] Parameters
		{ get; private set; }

		public MethodBody MethodBody
		{ get; private set; }

		public int MethodLength
		{ get; private set; }

		public Action<MsilDecompilationContext> OpCodeHandler
		{ get; private set; }

		/// <summary>
		/// Shared comparison used when choosing name hints for known types.
		/// </summary>
		private bool Equal (MemberInfo x, MemberInfo y)
		{
			return BaseEqualityComparer.Instance.Equals(x, y);
		}

		#endregion Method Representation

		#region MSIL Intrumentation

		public IEnumerable<Instruction> Instructions
		{ get; private set; }

		public Instruction GetInstructionAt (int offset)
		{
			// Scans the whole sequence on each call; Single throws unless exactly one instruction
			// has this offset.
			return Instructions.Where(record => record.Offset == offset).Single();
		}

		public Instruction GetInstructionJustBefore (int offset)
		{
			// Nothing precedes the first instruction, so offset 0 yields null instead of throwing.
			if (offset == 0)
				return null;

			// The preceding instruction is the one whose NextOffset equals the given offset;
			// Single throws if no such instruction exists.
			return Instructions.Where(record => record.NextOffset == offset).Single();
		}

		// Stream Evaluation

		public Instruction CurrentInstruction
		{
			get
			{
				// Only meaningful after Advance has returned true.
				return InstructionEnumerator.Current;
			}
		}

		public int CurrentOffset
		{
			get
			{
				return CurrentInstruction.Offset;
			}
		}

		private IEnumerator<Instruction> InstructionEnumerator
		{ get; set; }

		public bool Advance ()
		{
			// Returns false once the stream is exhausted, which ends the caller's walk.
			var advanced = InstructionEnumerator.MoveNext();
			return advanced;
		}

		#endregion MSIL Intrumentation

		#region Parameters and Local Variables

		public List<MethodArgumentVariable> ParameterVariables
		{ get; private set; }

		private void InitializeParameters ()
		{
			var parameterVariables = new List<MethodArgumentVariable>();

            foreach (var item in Parameters)
			{
                var parameterVariable = new MethodArgumentVariable(item);
				parameterVariables.Add(parameterVariable);
			}

            ParameterVariables = parameterVariables;
		}

		public List<LocalVariable> LocalVariables
		{ get; private set; }

		private void InitializeLocalVariables ()
		{
			var methodBody = Method.GetMethodBody();
			var localVariables = new List<LocalVariable>();

			// Names come from position in the method body, so the third local becomes "$var2".
			foreach (var localVariable in methodBody.LocalVariables)
			{
				// Note: Generated variable names are 0-based.

				var localName = "$var" + localVariables.Count;

				// Construct the new variable

				var item = new LocalVariable(localName, localVariable);

				// Add to local variable collection

				localVariables.Add(item);
			}

			this.LocalVariables = localVariables;
		}

		public List<MsilVariableReference> VariableReferences
		{ get; private set; }

		public bool IsVariableReferencedWithin (Variable variable, int blockStartOffset, int blockEndOffset)
		{
			// The range is half-open: for start 0x10 and end 0x20, a reference at 0x1F counts and
			// one at 0x20 does not.
			var exists = VariableReferences.Exists(r => r.Variable == variable && r.Offset >= blockStartOffset && r.Offset < blockEndOffset);
			return exists;
		}

		public bool IsVariableReferencedOutsideOf (Variable variable, int blockStartOffset, int blockEndOffset)
		{
			// The exact complement of IsVariableReferencedWithin's half-open range, for the same
			// variable.
			var exists = VariableReferences.Exists(r => r.Variable == variable && (r.Offset < blockStartOffset || r.Offset >= blockEndOffset));
			return exists;
		}

		public MsilVariableReference FindNextVariableReference (int offset, Variable variable)
		{
			if (variable == null)
				throw new ArgumentNullException("variable");

			// Picks the nearest reference strictly after the offset, or null when the variable is
			// not referenced again.
			var nextReference = (
				from reference in VariableReferences
				where reference.Offset > offset && reference.Variable == variable
				orderby reference.Offset
				select reference
			).FirstOrDefault();

			return nextReference;
		}

		public bool IsVariableReferencedAfter (int offset, Variable variable, MsilVariableReferenceType referenceType)
		{
			// Strictly after the offset, and only references of the requested kind count.
			var exists = VariableReferences.Exists(reference => reference.Offset > offset && reference.Variable == variable && reference.Type == referenceType);
			return exists;
		}

		public List<Variable> DeclaredVariables
		{ get; private set; }

		#endregion Parameters and Local Variables

		#region Ghost Assignments

		// During type conversion MSIL instructions may be 'ghosted'. These can appear at the end of
		// statement block (for example when the MSIL causes an old variable to be replaced with a new
		// one - in those cases our implementation silently handles the assignment after the new variable
		// has been declared so that no boolean values - for example - end up being assigned an integer value).
		//
		// In some cases we attempt to check those values when the appear, but in cases where this happens
		// at the end of a block these values must be buffered.

		// The algorithm follows a similar pattern to the one used
		// for pushing and popping values in the expression stack.

		protected Dictionary<ISettableExpression, GhostAssignment> GhostedAssignmentTable
		{ get; private set; }

		public void GhostAssign (ISettableExpression settable, Expression value)
		{
			if (settable == null)
				throw new ArgumentNullException("settable");

			if (value == null)
				throw new ArgumentNullException("value");

			// The ghost's frame runs from the start of the current statement frame to the current
			// instruction's offset.
			var info = new GhostAssignment(settable, value, new MsilFrameInfo(this._currentFrameStartOffset, this.CurrentOffset));

			// Keyed by target, so a later ghost for the same settable replaces the earlier pending
			// one.
			GhostedAssignmentTable[settable] = info;
		}

		public Expression UnghostValue (ISettableExpression settable)
		{
			if (settable == null)
				throw new ArgumentNullException("settable");

			GhostAssignment info;
			Expression value = null;

			// Removing the entry means a ghosted value can be taken back only once; null is
			// returned when nothing is pending.
			if (GhostedAssignmentTable.TryGetValue(settable, out info))
			{
				GhostedAssignmentTable.Remove(settable);
				value = info.Value;
			}

			return value;
		}

		private bool CanFlushGhosts
		{
			// Ghosts can only be emitted while there is an active statement block.
			get { return this.Statements != null; }
		}

		public void FlushGhostsIfPossible ()
		{
			if (CanFlushGhosts)
				FlushGhosts();
		}

		public void FlushGhosts ()
		{
			// This will flush ghosts saved for eventual flushing into the active statement block.

			if (Statements == null)
				throw new InvalidOperationException("Cannot flush ghosts without active statement block");

			// Iterates a snapshot of the pending ghosts; the table is cleared once all of them
			// have been emitted.
			var ghosts = GhostedAssignmentTable.ToArray();

			foreach (var ghost in ghosts)
			{
				var assignment = ghost.Value;

				var variableReference = assignment.Settable as BoundVariableReferenceExpression;
				var localVariable = variableReference == null ? null : variableReference.Variable as LocalVariable;

				Statement statement;

				// The first ghost for an undeclared local becomes a declaration carrying the value
				// as its initializer. Ghosts for declared locals or other targets become plain
				// assignments.
				if (localVariable != null && !DeclaredVariables.Contains(localVariable))
				{
					statement = new VariableDeclarationStatement(localVariable) {
						Initializer = assignment.Value
					};

					DeclaredVariables.Add(localVariable);
				}
				else
				{
					statement = new AssignmentStatement((Expression)assignment.Settable, assignment.Value);
				}

				var frameInfo = assignment.FrameInfo;

				// Each emitted ghost keeps the frame recorded when it was buffered.
				StatementFrameTable[statement] = frameInfo;

				// Moves the frame start past the ghost, so the next recorded statement's frame
				// starts where this one ended.
				_currentFrameStartOffset = frameInfo.EndOffset;

				Statements.Add(statement);
			}

			GhostedAssignmentTable.Clear();
		}

		#endregion Ghost Assignments

		#region Decision Values

		protected Dictionary<LocalVariable, Expression> DecisionValueTable
		{ get; private set; }

		public void RecordDecision (LocalVariable variable, Expression value)
		{
			if (variable == null)
				throw new ArgumentNullException("variable");

			if (value == null)
				throw new ArgumentNullException("value");

			// Pending ghosts go into the active block ahead of the decision if a block exists;
			// otherwise they stay buffered.
			FlushGhostsIfPossible();

			// A new decision for the same variable overwrites the previous one.
			DecisionValueTable[variable] = value;
		}

		public Expression GetDecision (LocalVariable variable)
		{
			if (variable == null)
				throw new ArgumentNullException("variable");

			Expression value;

			// Leaves value null when no decision was recorded for the variable.
			DecisionValueTable.TryGetValue(variable, out value);

			return value;
		}

		#endregion Decision Values

		#region Linq Parameters

		public Dictionary<LocalVariable, TypedVariable> LinqParameterTable
		{ get; private set; }

		#endregion Linq Parameters

		#region Boxed Values

		/// <summary>
		/// The values that box made objects of, which stay values where a reference is expected.
		/// </summary>
		public List<Expression> BoxedValues
		{ get; private set; }

		#endregion Boxed Values

		#region Anonymous Method Support

		// Anonymous methods are parsed as 'new-obj' expressions followed by 'field-ld' for all
		// captures (including 'this', if the new method has an instance context). Further these
		// captures are assigned to local variables and passed as constructor arguments to the
		// closure's class constructor.
		//
		// In order to properly encode anonymous methods within the AST the variable that receives
		// the new delegate (the 'target') must be removed and inserted into a set of pending
		// ghosted assignments. The reference assigned to the closure's delegate field may be
		// removed from the AST. The closure variables can be detected as the constructor's
		// arguments, but these must be translated back into the expressions from which the
		// were derived (the 'translations').

		public Dictionary<FieldInfo, Expression> AnonymousMethodDelegateTable
		{ get; private set; }

		#endregion Anonymous Method Support
		
		#region Block Analysis

		private List<int> _blockStartOffsets;

		public IEnumerable<int> BlockStartOffsets
		{
			get
			{
				return _blockStartOffsets;
			}
		}

		public void MarkBlockStartOffset (int offset)
		{
			// Duplicates are ignored, but the list stays in insertion order, which is why the
			// queries below use Min and Max rather than position.
			if (!_blockStartOffsets.Contains(offset))
				_blockStartOffsets.Add(offset);
		}

		public bool IsBlockStart()
		{
			return BlockStartOffsets.Contains(CurrentOffset);
		}

		public int GetBlockStartBefore (int offset)
		{
			// With starts {0, 0x12, 0x30} and offset 0x20 this gives 0x12. Max throws when no
			// start is at or below the offset.
			return BlockStartOffsets.Where(o => o <= offset).Max();
		}

		public int GetBlockEnd (int offset)
		{
			// Only starts strictly after the offset count. With starts {0, 0x12, 0x30}, offset
			// 0x12 ends at 0x30, and offset 0x30 ends at MethodLength.
			var blockStartOffsets = BlockStartOffsets.Where(o => o > offset).ToArray();

			var limit =
				blockStartOffsets.Length == 0
				?
					MethodLength
				:
					blockStartOffsets.Min();

			return limit;
		}

		public List<MsilBlock> Blocks
		{ get; private set; }

		public int? GetLongestTryBlockAt (int tryOffset, int tryEndOffsetLimit)
		{
			// Keeps clauses that begin at tryOffset and whose try region ends strictly before the
			// limit. For tryOffset 0x10, limit 0x40 and lengths 0x20 and 0x30, only 0x20 passes,
			// because 0x10 + 0x30 is not below 0x40. Null means no clause fits.
			var tryLengths = MethodBody.ExceptionHandlingClauses
				.Where(c => c.TryOffset == tryOffset && c.TryLength < tryEndOffsetLimit - c.TryOffset)
				.Select(c => c.TryLength)
				.ToArray();

			var tryLength =
				tryLengths.Any()
				?
					new int?(tryLengths.Max())
				:
					default(int?);

			return tryLength;
		}

		public IEnumerable<ExceptionHandlingClause> GetExceptionHandlingClauses (int tryOffset, int tryLength)
		{
			// Returns every handler that shares exactly this try region, materialised as an array.
			var clauses = (
				from c in MethodBody.ExceptionHandlingClauses
				where c.TryOffset == tryOffset && c.TryLength == tryLength
				select c
			).ToArray();

			return clauses;
		}

		public MsilBlock GetBlockAtOffset (int startOffset)
		{
			// Matches only an exact start offset; null when no block starts there.
			foreach (var block in Blocks)
			{
				if (block.StartOffset == startOffset)
					return block;
			}

			return null;
		}

		public MsilBlock GetBlockContainingOffset(int offset)
		{
			foreach (var block in Blocks)
			{
				// Block ranges are half-open, so an offset equal to EndOffset belongs to the
				// following block.
				if (block.StartOffset <= offset && block.EndOffset > offset)
				{
					return block;
				}
			}

			return null;
		}

		// Here transitions relate to the instructions found at block end offsets

		public List<MsilTransition> Transitions
		{ get; private set; }

		public IEnumerable<MsilBranch> FindBranchesTo (int offset)
		{
			// The query is deferred, so it sees transitions added before it is enumerated.
			var branches = Transitions.OfType<MsilBranch>().Where(branch => branch.TargetOffset == offset);
			return branches;
		}

		public IEnumerable<MsilBranch> FindLoopBranches (int fromAfter, int toBefore)
		{
			// Selects branches whose source is at or after fromAfter and whose target is at or
			// before toBefore.
			var loopBranches = Transitions.OfType<MsilBranch>().Where(branch => branch.SourceOffset >= fromAfter && branch.TargetOffset <= toBefore);
			return loopBranches;
		}

		public MsilTransition GetTransitionAt(int offset)
		{
			// Null when no transition starts at this offset; SingleOrDefault throws if two share
			// the same source.
			var transition = (from t in Transitions where t.SourceOffset == offset select t).SingleOrDefault();
			return transition;
		}

		public MsilTransition GetTransitionAfter (int offset)
		{
			// Finds the end of the block holding the offset, then the instruction just before that
			// end, which is the block's last instruction, and returns the transition recorded
			// there.
			int? blockEndOffset = GetBlockEnd(offset);

			if (blockEndOffset == null)
				return null;

			var blockEndInstruction = GetInstructionJustBefore(blockEndOffset.Value);
			var transition = GetTransitionAt(blockEndInstruction.Offset);

			return transition;
		}

		public MsilTransition GetTransitionJustBefore(int offset)
		{
			if (offset == 0)
				return null;

			// Looks up the transition at the instruction ending immediately before the offset.
			var precedingInstruction = GetInstructionJustBefore(offset);
			var transition = GetTransitionAt(precedingInstruction.Offset);

			return transition;
		}

		#endregion Block Analysis

		#region Labels

		public IDictionary<int, Label> LabelTable
		{ get; private set; }

		private Label CreateLabel(int key)
		{
			// Names labels by offset in at least four uppercase hex digits, so offset 0x2A becomes
			// "Label_002A".
			return new Label(string.Format("Label_{0:X4}", key));
		}

		public Label GetLabel (int offset)
		{
			return LabelTable[offset];
		}

		#endregion Labels

		#region Expression Stack

		public MsilEvaluationStack Stack
		{ get; private set; }

		#endregion Expression Stack

		#region Statement Block

		public int StatementCount
		{ get; private set; }

		private int _currentFrameStartOffset;

		private IList<Statement> _statements;

		public IList<Statement> Statements
		{
			get
			{
				return _statements;
			}

			private set
			{
				// Before switching to a different block, pending ghosts are emitted into the old
				// one, which is still current while FlushGhosts runs.
				if (_statements != null && value != _statements)
				{
					FlushGhosts();
				}

				_statements = value;
			}
		}

		private FlowAnalyzer _currentFlow;

		public FlowAnalyzer CurrentFlow
		{
			get
			{
				return _currentFlow;
			}

			set
			{
				// Unsubscribes from the previous flow so its block changes no longer redirect
				// Statements.
				if (_currentFlow != null)
				{
					_currentFlow.ActiveStatementBlockChanged -= CurrentFlow_ActiveStatementBlockChanged;
				}

				_currentFlow = value;

				if (value != null)
				{
					value.ActiveStatementBlockChanged += CurrentFlow_ActiveStatementBlockChanged;
				}

				// Statements follows the new flow's active block; assigning null clears it,
				// flushing ghosts into the old block first.
				Statements = value != null ? value.ActiveStatementBlock : null;
			}
		}
		
		private void CurrentFlow_ActiveStatementBlockChanged(object sender, EventArgs e)
		{
			// Keeps Statements in step whenever the flow changes its active block, which triggers
			// the ghost flush in the setter.
			Statements = CurrentFlow != null ? CurrentFlow.ActiveStatementBlock : null;
		}

		public List<LocalVariable> StatementLocalVariableReferences
		{ get; private set; }

		private void FlushVariableDeclarations()
		{
			// Each referenced local not yet declared gets a declaration with no initializer; the
			// pending list is then emptied.
			foreach (var variable in StatementLocalVariableReferences)
			{
				if (!DeclaredVariables.Contains(variable))
				{
					var declaration = new VariableDeclarationStatement(variable);
					Statements.Add(declaration);
					DeclaredVariables.Add(variable);
				}
			}

			StatementLocalVariableReferences.Clear();
		}

		public Dictionary<Statement, MsilFrameInfo> StatementFrameTable
		{ get; private set; }

		public void RecordStatement(Statement statement, bool ignoreGhosts = false, MsilFrameInfo frameInfo = null)
		{
			if (statement == null)
				throw new ArgumentNullException("statement");

			// Note: Since statements were inferred from expressions there may be some leftover
			// variable declarations - these can simply be flushed. Ghosts however, must not be
			// flushed until the prior statement has been recorded.

			FlushVariableDeclarations();

			if (!ignoreGhosts && GhostedAssignmentTable.Count > 0)
			{
				FlushGhosts();
			}

			if (Statements == null)
				throw new InvalidOperationException("No active statement block");

			// Counts statements recorded through this method; flushed ghosts and declarations are
			// not counted.
			StatementCount += 1;

            if(frameInfo==null)
            {
                // Without a supplied frame, the statement covers everything from the end of the
                // previous statement through the current instruction. With a start of 0x08 and a
                // current instruction whose NextOffset is 0x0E, the frame is 0x08 to 0x0E. This
                // requires a valid CurrentInstruction.
                var endOffset = CurrentInstruction.NextOffset;
                frameInfo = new MsilFrameInfo(_currentFrameStartOffset, endOffset);

                StatementFrameTable[statement] = frameInfo;
            }

			// The next statement's frame starts where this one ends.
			_currentFrameStartOffset = frameInfo.EndOffset;

			Statements.Add(statement);
		}

		#endregion Statement Block

		#region Utility Methods

		/// <summary>
		/// Produces a name stem: "text" for string, "num" for the listed numeric types and "flag"
		/// for bool. Any other type gets its Name with the first letter lower-cased, so
		/// StringBuilder gives "stringBuilder".
		/// </summary>
		protected string GenerateVariableNameHintFromType(Type type)
		{
			if (Equal(type, typeof(string)))
			{
				return "text";
			}
			else if (
				Equal(type, typeof(int))
				||
				Equal(type, typeof(short))
				||
				Equal(type, typeof(byte))
				||
				Equal(type, typeof(sbyte))
				||
				Equal(type, typeof(uint))
				||
				Equal(type, typeof(ushort))
				||
				Equal(type, typeof(long))
				||
				Equal(type, typeof(ulong))
				||
				Equal(type, typeof(float))
				||
				Equal(type, typeof(double))
				||
				Equal(type, typeof(decimal))
			)
			{
				return "num";
			}
			else if (Equal(type, typeof(bool)))
			{
				return "flag";
			}
			else
			{
				var typeName = type.Name.ToCharArray();
				typeName[0] = char.ToLower(typeName[0]);
				return new string(typeName);
			}
		}

		/// <summary>
		/// Appends a counter starting at 1 to the hint. If "num1" matches a local's name, it tries
		/// "num2", and so on until no local has that name. A null hint is derived from the type.
		/// </summary>
		protected string GenerateVariableName(Type type, string hint)
		{
			if (hint == null)
			{
				hint = GenerateVariableNameHintFromType(type);
			}

			var variableTicker = 1;
			bool collision;
			string variableName;

			do
			{
				collision = false;

				variableName = hint + variableTicker;

				foreach (var variable in LocalVariables)
				{
					if (variable.Name == variableName)
					{
						collision = true;
						variableTicker += 1;
						break;
					}
				}
			}
			while (collision);

			return variableName;
		}

		#endregion Utility Methods
	}
}
