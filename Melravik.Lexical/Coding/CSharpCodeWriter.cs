/*
 * Turns a tree of code elements (type declarations, methods, statements and expressions) into C#
 * source text. Static tables, built once in the static constructor, map enum values and CLR types
 * to C# keywords and operator symbols. Statement writers start with the current indent and end
 * their line through WriteStatementEnd. Blocks pair WriteStartBlock, which writes " {" and raises
 * the indent, with WriteEndBlock, which lowers it and writes "}". Nested parts go back through
 * WriteElement and WriteExpression, so the writers recurse down the tree, and expressions are
 * written inline with no indent or line end of their own.
 */
namespace Melravik.Lexical.Coding
{
    using Melravik.Lexical.Expressions;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Represents a code writer that writes C# code.
    /// </summary>
    public class CSharpCodeWriter : CodeWriter
    {
        #region Fields

        /// <summary>
        /// Maps each kind of complex type to the keyword that opens its declaration; filled by the
        /// static constructor and read through GetComplexTypeSpecifiecKeyword.
        /// </summary>
        private static Dictionary<ComplexTypeKind, string> complexTypeSpecifierKeywords;
        /// <summary>
        /// Maps access levels to the C# modifiers written in type and method headers; a level with
        /// no entry makes the lookup in GetAccessKeyword throw.
        /// </summary>
        private static Dictionary<MemberAccessLevel, string> accessLevelKeywords;
        /// <summary>
        /// Maps CLR types to their C# keyword aliases; WriteTypeReference falls back to the full
        /// type name for any type not listed here.
        /// </summary>
        private static Dictionary<Type, string> builtInTypeKeywords;
        /// <summary>
        /// Maps each operator to the token that the binary and unary expression writers place
        /// between or before operands.
        /// </summary>
        private static Dictionary<ExpressionOperator, string> expressionOperatorSymbols;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the CSharpCodeWriter type.
        /// </summary>
        /// <param name="writer">The TextWriter used to output C# code.</param>
        public CSharpCodeWriter(TextWriter writer)
            : base(writer)
        {
            return;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a Dictionary of enumeration-to-keyword mappings for the ComplexTypeKind enumeration.
        /// </summary>
        protected static Dictionary<ComplexTypeKind, string> ComplexTypeSpecifierKeywords
        {
            get
            {
                return complexTypeSpecifierKeywords;
            }
            private set
            {
                complexTypeSpecifierKeywords = value;
            }
        }

        /// <summary>
        /// Access-level keyword table; the private setter means only this class can replace it,
        /// while derived writers can still read it.
        /// </summary>
        protected static Dictionary<MemberAccessLevel, string> AccessLevelKeywords
        {
            get
            {
                return accessLevelKeywords;
            }
            private set
            {
                accessLevelKeywords = value;
            }
        }

        /// <summary>
        /// Type-keyword table consulted by WriteTypeReference; derived writers can read it but not
        /// replace it.
        /// </summary>
        protected static Dictionary<Type, string> BuiltInTypeKeywords
        {
            get
            {
                return builtInTypeKeywords;
            }
            private set
            {
                builtInTypeKeywords = value;
            }
        }

        /// <summary>
        /// Operator-symbol table; one symbol can serve two operators, so whether it comes out as
        /// prefix or infix depends on which expression writer uses it.
        /// </summary>
        protected static Dictionary<ExpressionOperator, string> ExpressionOperatorSymbols
        {
            get
            {
                return expressionOperatorSymbols;
            }
            private set
            {
                expressionOperatorSymbols = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs once before the class is first used, so every table is complete before any writer
        /// instance emits code; all instances share these tables.
        /// </summary>
        static CSharpCodeWriter()
        {
            ComplexTypeSpecifierKeywords = new Dictionary<ComplexTypeKind, string>();
            ComplexTypeSpecifierKeywords[ComplexTypeKind.Class] = "class";
            ComplexTypeSpecifierKeywords[ComplexTypeKind.Interface] = "interface";
            ComplexTypeSpecifierKeywords[ComplexTypeKind.Struct] = "struct";

            AccessLevelKeywords = new Dictionary<MemberAccessLevel, string>();
            AccessLevelKeywords[MemberAccessLevel.Private] = "private";
            AccessLevelKeywords[MemberAccessLevel.Family] = "protected";
            AccessLevelKeywords[MemberAccessLevel.Assembly] = "internal";
            AccessLevelKeywords[MemberAccessLevel.FamilyAndAssembly] = "protected internal";
            AccessLevelKeywords[MemberAccessLevel.Public] = "public";

            // Types absent from this table, such as decimal or char, are written by their full
            // name, e.g. "System.Decimal", which is still valid C#.
            BuiltInTypeKeywords = new Dictionary<Type, string>();
            // void is listed so method return types print as "void" rather than its full name
            // "System.Void".
            BuiltInTypeKeywords[typeof(void)] = "void";
            BuiltInTypeKeywords[typeof(object)] = "object";
            BuiltInTypeKeywords[typeof(string)] = "string";
            BuiltInTypeKeywords[typeof(byte)] = "byte";
            BuiltInTypeKeywords[typeof(sbyte)] = "sbyte";
            BuiltInTypeKeywords[typeof(int)] = "int";
            BuiltInTypeKeywords[typeof(uint)] = "uint";
            BuiltInTypeKeywords[typeof(short)] = "short";
            BuiltInTypeKeywords[typeof(ushort)] = "ushort";
            BuiltInTypeKeywords[typeof(long)] = "long";
            BuiltInTypeKeywords[typeof(ulong)] = "ulong";
            BuiltInTypeKeywords[typeof(float)] = "float";
            BuiltInTypeKeywords[typeof(double)] = "double";
            BuiltInTypeKeywords[typeof(bool)] = "bool";

            ExpressionOperatorSymbols = new Dictionary<ExpressionOperator, string>();
            ExpressionOperatorSymbols[ExpressionOperator.Addition] = "+";
            ExpressionOperatorSymbols[ExpressionOperator.Subtraction] = "-";
            ExpressionOperatorSymbols[ExpressionOperator.Multiplication] = "*";
            ExpressionOperatorSymbols[ExpressionOperator.Division] = "/";
            ExpressionOperatorSymbols[ExpressionOperator.Modulus] = "%";
            ExpressionOperatorSymbols[ExpressionOperator.ShiftLeft] = "<<";
            ExpressionOperatorSymbols[ExpressionOperator.ShiftRight] = ">>";
            ExpressionOperatorSymbols[ExpressionOperator.BitwiseExclusiveOr] = "^";
            ExpressionOperatorSymbols[ExpressionOperator.BitwiseAnd] = "&";
            ExpressionOperatorSymbols[ExpressionOperator.BitwiseOr] = "|";
            ExpressionOperatorSymbols[ExpressionOperator.LogicalAnd] = "&&";
            ExpressionOperatorSymbols[ExpressionOperator.LogicalOr] = "||";
            ExpressionOperatorSymbols[ExpressionOperator.Equality] = "==";
            ExpressionOperatorSymbols[ExpressionOperator.GreaterThan] = ">";
            ExpressionOperatorSymbols[ExpressionOperator.GreaterThanOrEqualTo] = ">=";
            ExpressionOperatorSymbols[ExpressionOperator.Inequality] = "!=";
            ExpressionOperatorSymbols[ExpressionOperator.LessThan] = "<";
            ExpressionOperatorSymbols[ExpressionOperator.LessThanOrEqualTo] = "<=";
            ExpressionOperatorSymbols[ExpressionOperator.LogicalNot] = "!";
            ExpressionOperatorSymbols[ExpressionOperator.BitwiseComplement] = "~";
            // Promotion is unary plus and shares "+" with Addition; Negation below shares "-" with
            // Subtraction.
            ExpressionOperatorSymbols[ExpressionOperator.Promotion] = "+";
            ExpressionOperatorSymbols[ExpressionOperator.Increment] = "++";
            ExpressionOperatorSymbols[ExpressionOperator.Decrement] = "--";
            ExpressionOperatorSymbols[ExpressionOperator.Negation] = "-";
        }

        /// <summary>
        /// Opens a block on the current line, so callers write the header first: "if (x)" followed
        /// by this gives "if (x) {", and the statements after it are indented one level deeper.
        /// Each call needs one matching WriteEndBlock to bring the indent back.
        /// </summary>
        protected void WriteStartBlock()
        {
            this.WriteLine(" {");
            this.Indent();
        }

        protected void WriteEndBlock()
        {
            this.WriteEndBlock(true);
        }

        /// <summary>
        /// Lowers the indent before writing the brace so "}" lines up with the header that opened
        /// the block. Passing false leaves the line open so a follow-on keyword can share it, as in
        /// "} else {", "} catch {", "} finally {" or "} while (c);".
        /// </summary>
        protected void WriteEndBlock(bool newLine)
        {
            this.Exdent();
            this.WriteIndent();
            this.Write("}");

            if (newLine)
            {
                this.WriteLine();
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an access level with no table entry throws
        /// KeyNotFoundException rather than returning a default.
        /// </summary>
        protected static string GetAccessKeyword(MemberAccessLevel access)
        {
            return AccessLevelKeywords[access];
        }

        /// <summary>
        /// Same lookup rule as GetAccessKeyword: a ComplexTypeKind other than class, interface or
        /// struct throws KeyNotFoundException.
        /// </summary>
        protected static string GetComplexTypeSpecifiecKeyword(ComplexTypeKind kind)
        {
            return ComplexTypeSpecifierKeywords[kind];
        }

        /// <summary>
        /// Decides whether an operand needs its own parentheses when it is the receiver of a call
        /// or indexer, or the operand of a unary operator. It is true only for BinaryExpression and
        /// UnaryExpression instances; any other expression is written bare.
        /// </summary>
        protected static bool MustParenthesize(Expression expression)
        {
            bool result = expression is BinaryExpression || expression is UnaryExpression;

            return result;
        }

        // Expressions

        protected void WriteBinaryOperationExpression(BinaryOperationExpression expression)
        {
            // Every binary operation is wrapped in parentheses, so nesting keeps its grouping
            // without any precedence rules: a multiplication whose left side is a + b is written
            // "((a + b) * c)".
            this.Write("(");
            this.WriteExpression(expression.Left);
            this.Write(" ");
            this.Write(ExpressionOperatorSymbols[expression.Operator]);
            this.Write(" ");
            this.WriteExpression(expression.Right);
            this.Write(")");
        }

        /// <summary>
        /// Writes all arguments inside parentheses; an empty list gives "()".
        /// </summary>
        protected void WriteArgumentList(IList<Expression> argumentList)
        {
            this.WriteArgumentList(argumentList, true, 0, argumentList.Count);
        }

        protected void WriteArgumentList(IList<Expression> argumentList, bool includeParens)
        {
            this.WriteArgumentList(argumentList, includeParens, 0, argumentList.Count);
        }

        /// <summary>
        /// startIndex skips leading entries that are written elsewhere, such as a call's receiver,
        /// and count says how many entries follow it. For [x, a, b] with startIndex 1 and count 2
        /// it writes "(a, b)". When the list has no entry at startIndex, only "()" or nothing is
        /// written, depending on includeParens.
        /// </summary>
        protected void WriteArgumentList(IList<Expression> argumentList, bool includeParens, int startIndex, int count)
        {
            if (argumentList.Count > startIndex)
            {
                if (includeParens) this.Write("(");
                this.WriteExpression(argumentList[startIndex]);

                // Starts at 1 because the first argument was already written without a leading
                // separator; i is counted from startIndex.
                for (int i = 1; i < count; i++)
                {
                    this.Write(", ");
                    this.WriteExpression(argumentList[i + startIndex]);
                }

                if (includeParens) this.Write(")");
            }
            else
            {
                if (includeParens) this.Write("()");
            }
        }

        /// <summary>
        /// Writes "new T(args)", naming the type that declares the bound constructor through the
        /// same type-reference path as other bound types.
        /// </summary>
        protected void WriteBoundConstructorExpression(BoundConstructorExpression expression)
        {
            this.Write("new ");
            this.WriteElement(new BoundTypeReference(expression.Constructor.DeclaringType));
            this.WriteArgumentList(expression.Arguments);
        }

        protected void WriteBoundVariableReferenceExpression(BoundVariableReferenceExpression expression)
        {
            // Goes through the virtual WriteVariable, so an override there also changes how
            // variable references inside expressions are written.
            this.WriteVariable(expression.Variable);
        }

        protected void WriteBooleanConstantExpression(BooleanConstantExpression expression)
        {
            // Writes the lowercase C# literals rather than bool.ToString(), which gives "True" and
            // "False".
            this.Write(expression.TypedValue ? "true" : "false");
        }

        protected void WriteCastExpression(CastExpression expression)
        {
            // The outer parentheses keep the cast bound to its operand when the result sits inside
            // a larger expression, e.g. "((int)x)".
            this.Write("((");
            this.WriteElement(new BoundTypeReference(expression.TargetType));
            this.Write(")");
            this.WriteExpression(expression.Operand);
            this.Write(")");
        }

        protected void WriteConditionalExpression(ConditionalExpression expression)
        {
            // Wrapped as a whole, like a binary operation, so it can stand as an operand.
            this.Write("(");
            this.WriteExpression(expression.Condition);
            this.Write(" ? ");
            this.WriteExpression(expression.TrueValue);
            this.Write(" : ");
            this.WriteExpression(expression.FalseValue);
            this.Write(")");
        }

        protected void WriteDoubleConstantExpression(DoubleConstantExpression expression)
        {
            // The invariant culture keeps the decimal separator a dot whatever the machine's
            // culture, so 1.5 is written "1.5" and not "1,5".
            this.Write(expression.TypedValue.ToString(CultureInfo.InvariantCulture));
        }

        protected void WriteBoundFunctionCallExpression(BoundFunctionCallExpression expression)
        {
            // Only method-call functions can be written; any other bound function ends in the
            // ArgumentException below.
            var function = expression.BoundFunction as BoundMethodCallFunction;

            if (function != null)
            {
                // A static call is qualified by its declaring type, e.g. "System.Math.Max(a, b)",
                // and every argument is a parameter.
                if (function.Method.IsStatic)
                {
                    this.WriteElement(new BoundTypeReference(function.Method.DeclaringType));
                    this.Write(".");
                    this.Write(function.Name);
                    this.WriteArgumentList(expression.Arguments);
                }
                else
                {
                    // For an instance call, the receiver is the function's Instance, and every
                    // argument is a parameter. Without an Instance, Arguments[0] is the receiver
                    // and the parameters are written from index 1.
                    Expression instance = function.Instance ?? expression.Arguments[0];
                    // With no Instance and Arguments [list, item], the receiver is list and
                    // firstParameter is 1, so one argument is written, giving "list.Add(item)".
                    int firstParameter = function.Instance == null ? 1 : 0;
                    // A receiver that is an operator expression is parenthesized so the member
                    // access applies to the whole result, e.g. "(a + b).ToString()".
                    bool mustParenthesize = MustParenthesize(instance);

                    if (mustParenthesize)
                    {
                        this.Write("(");
                    }

                    this.WriteExpression(instance);

                    if (mustParenthesize)
                    {
                        this.Write(")");
                    }

                    this.Write(".");
                    this.Write(function.Method.Name);
                    this.WriteArgumentList(expression.Arguments, true, firstParameter, expression.Arguments.Count - firstParameter);
                }
            }
            else
            {
                throw new ArgumentException("The expression must reference a BoundMethodCallFunction.", "expression");
            }
        }

        protected void WriteIndexerExpression(IndexerExpression expression)
        {
            // Arguments[0] is the indexed object and the rest are the index values, so [arr, i, j]
            // becomes "arr[i, j]"; with no index values nothing is written between the brackets.
            Expression instance = expression.Arguments[0];
            bool mustParenthesize = MustParenthesize(instance);

            if (mustParenthesize)
            {
                this.Write("(");
            }

            this.WriteExpression(instance);

            if (mustParenthesize)
            {
                this.Write(")");
            }

            this.Write("[");
            // includeParens is false because the square brackets written around this call already
            // delimit the list.
            this.WriteArgumentList(expression.Arguments, false, 1, expression.Arguments.Count - 1);
            this.Write("]");
        }

        protected void WriteIntegerConstantExpression(IntegerConstantExpression expression)
        {
            this.Write(expression.TypedValue.ToString());
        }

        protected void WriteNullConstantExpression(NullConstantExpression expression)
        {
            this.Write("null");
        }

        protected void WriteStringConstantExpression(StringConstantExpression expression)
        {
            // Writes a verbatim literal, so backslashes and line breaks need no escaping and only
            // quotes are doubled: He said "hi" becomes @"He said ""hi""".
            this.Write("@\"");
            this.Write(expression.TypedValue.Replace("\"", "\"\""));
            this.Write("\"");
        }

        protected void WriteUnboundVariableReferenceExpression(UnboundVariableReferenceExpression expression)
        {
            this.Write(expression.VariableName);
        }

        protected void WriteUnaryOperationExpression(UnaryOperationExpression expression)
        {
            // The operator is written before the operand, so every unary operation, increment and
            // decrement included, comes out in prefix form.
            this.Write(ExpressionOperatorSymbols[expression.Operator]);
            bool mustParenthesize = MustParenthesize(expression.Operand);

            if (mustParenthesize)
            {
                this.Write("(");
            }

            this.WriteExpression(expression.Operand);

            if (mustParenthesize)
            {
                this.Write(")");
            }
        }

        // Statements

        protected void WriteStatementEnd()
        {
            // Ends the line; statement writers call WriteIndent first and this last, so each
            // simple statement takes exactly one line.
            this.WriteLine(";");
        }

        protected virtual void WriteVariable(Variable variable)
        {
            // Throws for a null variable before anything is written, so no partial output is left
            // behind. Being virtual, a derived writer can override how variable names are spelled.
            ArgumentValidation.CheckNullArgument("variable", variable);
            this.Write(variable.Name);
        }

        protected void WriteAssignmentStatement(AssignmentStatement statement)
        {
            this.WriteIndent();
            // The target is written as an expression, so any expression the writer accepts can
            // stand on the left of the "=".
            this.WriteExpression(statement.Variable);
            this.Write(" = ");
            this.WriteExpression(statement.Initializer);
            this.WriteStatementEnd();
        }

        protected void WriteBranchStatement(BranchStatement statement)
        {
            this.WriteIndent();
            this.Write("goto ");
            // Emits a goto to the target's name; the matching "name:" line comes from
            // WriteLabelStatement at its own indent.
            this.Write(statement.Target.Name);
            this.WriteStatementEnd();
        }

        /// <summary>
        /// Writes the statement
        /// </summary>
        protected void WriteConditionalBranchStatement(ConditionalBranchStatement statement)
        {
        	// Rather than writing its own text, the branch is rebuilt as an if holding a single
        	// goto and sent through WriteElement, giving "if (c) {", an indented "goto L;" and
        	// "}".
        	ConditionStatement conditional = new ConditionStatement (statement.Condition);
        	conditional.TrueStatements.Add (new BranchStatement (statement.Target));
            this.WriteElement(conditional);
        }

        protected void WriteConditionStatement(ConditionStatement statement)
        {
            this.WriteIndent();
            this.Write("if (");
            this.WriteExpression(statement.Condition);
            this.Write(")");
            this.WriteStartBlock();

            foreach (Statement trueStatement in statement.TrueStatements)
            {
                this.WriteElement(trueStatement);
            }

            // The else part is written only when there are false statements; the true block is
            // closed without a line break so the output reads "} else {".
            if (statement.FalseStatements.Count > 0)
            {
                this.WriteEndBlock(false);
                this.Write(" else");
                this.WriteStartBlock();

                foreach (Statement falseStatement in statement.FalseStatements)
                {
                    this.WriteElement(falseStatement);
                }
            }

            this.WriteEndBlock();
        }

        protected void WriteExpressionStatement(ExpressionStatement statement)
        {
            this.WriteIndent();
            this.WriteExpression(statement.Expression);
            this.WriteStatementEnd();
        }

        protected void WriteIteratorLoop(IteratorLoop loop)
        {
            this.WriteIndent();
            this.Write("foreach (");
            // The element variable's static type goes through WriteTypeReference, so built-in
            // types appear as keywords, e.g. "foreach (int n in items) {".
            this.WriteTypeReference(new BoundTypeReference(loop.ElementVariable.StaticVariableType));
            this.Write(" ");
            this.Write(loop.ElementVariable.Name);
            this.Write(" in ");
            this.WriteExpression(loop.Source);
            this.Write(")");
            this.WriteStartBlock();

            foreach (Statement statement in loop.Statements)
            {
                this.WriteElement(statement);
            }

            this.WriteEndBlock();
        }

        protected void WriteLabelStatement(LabelStatement statement)
        {
            this.WriteIndent();
            this.Write(statement.Label.Name);
            this.WriteLine(":");
        }

        protected void WriteLoopContinueStatement(LoopContinueStatement statement)
        {
            this.WriteIndent();
            this.Write("continue");
            this.WriteStatementEnd();
        }

        protected void WriteLoopExitStatement(LoopExitStatement statement)
        {
            this.WriteIndent();
            this.Write("break");
            this.WriteStatementEnd();
        }

        protected void WriteLoopStatement(LoopStatement loop)
        {
            this.WriteIndent();

            // EvaluateInitially picks a pretest loop, "while (c) {...}"; otherwise a posttest "do
            // {...} while (c);" is written, so the body runs at least once.
            if (loop.EvaluateInitially)
            {
                this.Write("while (");
                // A missing condition is written as the constant true, giving a loop that only
                // break, return, goto or throw can leave.
                this.WriteExpression(loop.Condition ?? BooleanConstantExpression.True);
                this.Write(")");
                this.WriteStartBlock();
            }
            else
            {
                this.Write("do");
                this.WriteStartBlock();
            }

            foreach (Statement statement in loop.Statements)
            {
                this.WriteElement(statement);
            }

            if (loop.EvaluateInitially)
            {
                this.WriteEndBlock();
            }
            else
            {
                // The closing brace stays on the line so the trailing condition and its semicolon
                // follow it: "} while (c);".
                this.WriteEndBlock(false);
                this.Write(" while (");
                this.WriteExpression(loop.Condition ?? BooleanConstantExpression.True);
                this.Write(")");
                this.WriteStatementEnd();
            }
        }

        protected void WriteReturnStatement(ReturnStatement statement)
        {
            this.WriteIndent();

            // A null expression writes a bare "return;", as used in methods with no result.
            if (statement.Expression != null)
            {
                this.Write("return ");
                this.WriteExpression(statement.Expression);
                this.WriteStatementEnd();
            }
            else
            {
                this.Write("return");
                this.WriteStatementEnd();
            }
        }

        protected void WriteSwitchStatement(SwitchStatement statement)
        {
            this.WriteIndent();
            this.Write("switch (");
            this.WriteExpression(statement.SwitchExpression);
            this.Write(")");
            this.WriteStartBlock();

            // Labels sit one level inside the switch braces and each case body one level deeper
            // through the Indent and Exdent pair below. No break is added, so each case's
            // statements must end with their own exit for the output to compile.
            foreach (CaseBlock caseBlock in statement.CaseBlocks)
            {
                this.WriteIndent();

                // A null label is the default case. Its statements are indented under it.
                if (caseBlock.Label != null)
                {
                    this.Write("case ");
                    this.WriteExpression(caseBlock.Label);
                    this.WriteLine(":");
                }
                else
                {
                    this.WriteLine("default:");
                }

                this.Indent();

                foreach (Statement caseStatement in caseBlock.Statements)
                {
                    this.WriteElement(caseStatement);
                }

                // Exdent returns to the label level so the next label lines up with this one.
                this.Exdent();
            }

            this.WriteEndBlock();
        }

        protected void WriteThrowStatement(ThrowStatement statement)
        {
            this.WriteIndent();

            // A null Exception rethrows the exception being handled.
            if (statement.Exception != null)
            {
                this.Write("throw ");
                this.WriteExpression(statement.Exception);
            }
            else
            {
                this.Write("throw");
            }

            this.WriteStatementEnd();
        }

        protected void WriteTryBlock(TryBlock block)
        {
            this.WriteIndent();
            this.Write("try");
            this.WriteStartBlock();

            foreach (Statement tryStatement in block.TryStatements)
            {
                this.WriteElement(tryStatement);
            }

            // Each catch closes the block before it without a line break, so the handlers chain on
            // as "} catch (T e) {".
            foreach (CatchBlock catchBlock in block.CatchBlocks)
            {
                this.WriteEndBlock(false);

                // A handler of a known type names it, with its variable if it keeps the
                // exception; the others are written as a general catch.
                if (catchBlock.ExceptionVariable != null || catchBlock.ExceptionType != null)
                {
                    this.Write(" catch (");
                    // The caught type comes from ExceptionType when it is set, otherwise from the
                    // variable's static type; a variable e of type System.IO.IOException with no
                    // ExceptionType gives "catch (System.IO.IOException e)".
                    this.WriteTypeReference(new BoundTypeReference(catchBlock.ExceptionType ?? catchBlock.ExceptionVariable.StaticVariableType));

                    if (catchBlock.ExceptionVariable != null)
                    {
                        this.Write(" ");
                        this.Write(catchBlock.ExceptionVariable.Name);
                    }

                    this.Write(")");
                }
                else
                {
                    this.Write(" catch");
                }

                this.WriteStartBlock();

                foreach (Statement catchStatement in catchBlock.Statements)
                {
                    this.WriteElement(catchStatement);
                }
            }

            // A finally part appears only when it has statements; the final WriteEndBlock then
            // closes whichever block was opened last.
            if (block.FinallyStatements.Count > 0)
            {
                this.WriteEndBlock(false);
                this.Write(" finally");
                this.WriteStartBlock();

                foreach (Statement finallyStatement in block.FinallyStatements)
                {
                    this.WriteElement(finallyStatement);
                }
            }

            this.WriteEndBlock();
        }

        protected void WriteVariableDeclaration(VariableDeclarationStatement statement)
        {
            this.WriteIndent();
            this.WriteTypeReference(new BoundTypeReference(statement.Variable.StaticVariableType));
            this.Write(" ");
            this.Write(statement.Variable.Name);

            // Without an initializer the declaration ends right after the name, e.g. "int count;";
            // with one it reads "int count = 0;".
            if (statement.Initializer != null)
            {
                this.Write(" = ");
                this.WriteExpression(statement.Initializer);
            }

            this.WriteStatementEnd();
        }

        protected void WriteComplexTypeDeclaration(ComplexTypeDeclaration complexType)
        {
            ArgumentValidation.CheckNullArgument("complexType", complexType);
            this.WriteIndent();
            // Writes the header, e.g. "public class Widget", and the block's " {" follows on the
            // same line.
            this.Write("{0} {1} {2}", GetAccessKeyword(complexType.Access), GetComplexTypeSpecifiecKeyword(complexType.Kind), complexType.Name);
            this.WriteStartBlock();

            foreach (TypeMemberDeclaration member in complexType.Members)
            {
                this.WriteElement(member);
            }

            this.WriteEndBlock();
        }

        /// <summary>
        /// Writes the signature as access, return type, name and parameter list, then the
        /// statements inside one block.
        /// </summary>
        private void WriteMethod(MethodDeclaration method)
        {
            ArgumentValidation.CheckNullArgument("method", method);
            this.WriteIndent();
            this.Write(GetAccessKeyword(method.Access));
            this.Write(" ");
            this.WriteTypeReference(method.ReturnType);
            this.Write(" ");
            this.Write(method.Name);
            this.Write("(");

            // The flag puts ", " before every parameter except the first, so "(int a, string b)"
            // needs no trailing cleanup.
            bool isFirstParameter = true;

            foreach (ParameterDeclaration parameter in method.Parameters)
            {
                if (!isFirstParameter)
                {
                    this.Write(", ");
                }

                this.WriteTypeReference(parameter.DataType);
                this.Write(" ");
                this.Write(parameter.Name);
                isFirstParameter = false;
            }

            this.Write(")");
            this.WriteStartBlock();

            foreach (Statement statement in method.Statements)
            {
                this.WriteElement(statement);
            }

            this.WriteEndBlock();
        }

        private void WriteTypeReference(TypeReference typeRef)
        {
            ArgumentValidation.CheckNullArgument("typeRef", typeRef);
            // A reference is either bound to a runtime Type or holds only a type name; any other
            // kind throws below.
            BoundTypeReference boundRef = typeRef as BoundTypeReference;
            UnboundTypeReference unboundRef = typeRef as UnboundTypeReference;

            if (boundRef != null)
            {
                string keyword;

                // TryGetValue leaves keyword null when the type has no alias, which triggers the
                // fallback to the full name: typeof(int) gives "int" while typeof(System.Guid)
                // gives "System.Guid".
                BuiltInTypeKeywords.TryGetValue(boundRef.BoundType, out keyword);

                if (keyword == null)
                {
                    keyword = boundRef.BoundType.FullName;
                }

                this.Write(keyword);
            }
            else if (unboundRef != null)
            {
                // An unbound name is written exactly as given, with no keyword mapping.
                this.Write(unboundRef.TypeName);
            }
            else
            {
                throw new ArgumentException("The typedRef parameter must reference a BoundTypeReference or UnboundTypeReference.", "typedRef");
            }
        }

        #endregion
    }
}
