/*
 * Tests the expression evaluator, the expression compiler, the C# writer and statement validation.
 * The one-variable Scope stands behind both the evaluator and the compiler, so an expression tree
 * evaluated directly and the same tree compiled to IL can be checked against the same values.
 * Evaluate runs a tree with x bound to 4 and returns the plain result. Write captures the C#
 * writer's output for comparison with literal text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection.Emit;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Xunit;

namespace AssemblyAnalyzer.Tests.Lexical
{
    public class LexicalTests
    {
        /// <summary>
        /// Binds exactly one name to one value, with a WorkspaceVariable typed by the value's
        /// runtime type, so the value must not be null.
        /// </summary>
        private class Scope : IScope
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();

            public Scope(string name, object value)
            {
                _values[name] = value;
                _variables[name] = new WorkspaceVariable(name, value.GetType());
            }

            public Variable ResolveVariable(string name)
            {
                // Unknown names give null rather than throwing; the evaluator turns that into
                // UnresolvedVariableException, as the second test shows.
                return _variables.TryGetValue(name, out var variable) ? variable : null;
            }

            public object GetValue(Variable variable)
            {
                // Looks up by the variable's name only, so any other name throws
                // KeyNotFoundException from the dictionary indexer.
                return _values[variable.Name];
            }

            public Type ResolveType(string typeName)
            {
                // Type.GetType returns null for a name it cannot find.
                return Type.GetType(typeName);
            }
        }

        /// <summary>
        /// The operator implementation types passed to evaluator and compiler; passing
        /// Type.EmptyTypes instead leaves every operator without an implementation.
        /// </summary>
        private static readonly Type[] Operators = { typeof(BinaryOperations) };

        /// <summary>
        /// Not bound to a variable object; it is resolved by name through the scope when run.
        /// </summary>
        private static readonly Expression X = new UnboundVariableReferenceExpression("x");

        private static Expression Int(int value)
        {
            return new IntegerConstantExpression(value);
        }

        private static object Evaluate(Expression expression, Type[] operators = null)
        {
            // Each call builds a new evaluator whose scope maps x to 4; the second result of
            // Execute is discarded.
            var evaluator = new ExpressionEvaluator(new Scope("x", 4), EvaluationOptions.None, operators ?? Operators);
            return evaluator.Execute(expression, out _).Value;
        }

        private static string Write(Action<CSharpCodeWriter> write)
        {
            var text = new StringWriter();
            write(new CSharpCodeWriter(text));
            // CRLF is folded to LF so the expected strings hold on every platform.
            return text.ToString().Replace("\r\n", "\n");
        }

        [Fact]
        public void EvaluatorComputesTreesThroughTheOperatorImplementations()
        {
            // With x = 4: (4 + 2) * 3 = 18; !(4 < 3) is true; 4 == 4 && 4 > 9 is false; 4 >= 4
            // picks 7.
            Assert.Equal(18, Evaluate((X + Int(2)) * Int(3)));
            Assert.Equal(true, Evaluate(!(X < Int(3))));
            Assert.Equal(false, Evaluate(Expression.op_LogicalAnd(Expression.Equality(X, Int(4)), X > Int(9))));
            Assert.Equal(7, Evaluate(new ConditionalExpression(X >= Int(4), Int(7), Int(8))));
        }

        [Fact]
        public void EvaluatorReportsUnresolvedVariablesAndUnsupportedOperations()
        {
            var unresolved = Assert.Throws<UnresolvedVariableException>(() => Evaluate(new UnboundVariableReferenceExpression("y")));
            Assert.Equal("y", unresolved.VariableName);

            // With no operator types the addition of two ints has no implementation, and the
            // exception names the operator and both operand types.
            var unsupported = Assert.Throws<UnsupportedOperationException>(() => Evaluate(X + Int(1), Type.EmptyTypes));
            Assert.Same(ExpressionOperator.Addition, unsupported.Operator);
            Assert.Equal(new[] { typeof(int), typeof(int) }, unsupported.Types);
        }

        [Fact]
        public void CompilerEmitsADynamicMethodThatReadsTheScope()
        {
            // The method's only argument is the IScope, from which the compiled code reads x at
            // run time.
            var method = new DynamicMethod("compiled", typeof(int), new[] { typeof(IScope) });
            var il = method.GetILGenerator();
            var compiler = new ExpressionCompiler(il, null, new Scope("x", 4), Operators);

            // Execute returns the type of the value the code leaves on the stack; the test then
            // emits Ret itself.
            Assert.Equal(typeof(int), compiler.Execute(X * (Int(2) + Int(3)), out _));
            il.Emit(OpCodes.Ret);

            var compiled = (Func<IScope, int>)method.CreateDelegate(typeof(Func<IScope, int>));
            // The same delegate follows the scope it is given: 4 * (2 + 3) = 20 and 7 * (2 + 3) =
            // 35.
            Assert.Equal(20, compiled(new Scope("x", 4)));
            Assert.Equal(35, compiled(new Scope("x", 7)));
        }

        [Fact]
        public void CompiledTypeChecksCollectionsAndSizesAgreeWithTheEvaluator()
        {
            // Compiles a tree into a parameterless method returning T, so T must be the type the
            // compiled code yields.
            T Run<T>(Expression expression)
            {
                var method = new DynamicMethod("compiled", typeof(T), Type.EmptyTypes);
                var il = method.GetILGenerator();
                new ExpressionCompiler(il, null, new Scope("x", 4), Operators).Execute(expression, out _);
                il.Emit(OpCodes.Ret);
                return ((Func<T>)method.CreateDelegate(typeof(Func<T>)))();
            }

            Assert.False(Run<bool>(new TypeCheckExpression(Int(4), typeof(string))));
            // An int is not a string but does implement IComparable.
            Assert.True(Run<bool>(new TypeCheckExpression(Int(4), typeof(IComparable))));

            // A collection initializer: constructs the set, then calls Add once for each element,
            // here just 3.
            var set = new NewImplicitCollectionExpression(new BoundConstructorExpression(typeof(HashSet<int>).GetConstructor(Type.EmptyTypes), new Expression[0]), new[] { Int(3) }, typeof(HashSet<int>).GetMethod("Add"));
            Assert.Equal(new[] { 3 }, Run<HashSet<int>>(set));

            var size = new SizeofExpression(new BoundTypeReference(typeof(bool)));
            // Only agreement between compiled and evaluated sizeof is asserted, not a particular
            // size.
            Assert.Equal(Run<int>(size), Evaluate(size));
        }

        [Fact]
        public void CSharpWriterWritesStatements()
        {
            // A LocalVariable needs a LocalBuilder, which a throwaway DynamicMethod supplies.
            var i = new LocalVariable("i", new DynamicMethod("m", null, null).GetILGenerator().DeclareLocal(typeof(int)));
            var iRef = new BoundVariableReferenceExpression(i);
            var condition = new ConditionStatement(iRef < Int(5));
            condition.TrueStatements.Add(new AssignmentStatement(iRef, iRef + Int(1)));
            condition.FalseStatements.Add(new LoopExitStatement());
            // With a null condition and EvaluateInitially set, the loop is written as while
            // (true).
            var loop = new LoopStatement(null) { EvaluateInitially = true };
            loop.Statements.Add(condition);
            var @switch = new SwitchStatement(iRef);
            @switch.CaseBlocks.Add(new CaseBlock(Int(1)));
            // A CaseBlock with a null label is written as default; the empty case 1 shares its
            // statements.
            @switch.CaseBlocks.Add(new CaseBlock(null));
            @switch.CaseBlocks[1].Statements.Add(new ReturnStatement(iRef));
            var @try = new TryBlock();
            @try.TryStatements.Add(@switch);
            // A CatchBlock with no type is written as a bare catch, and a ThrowStatement with no
            // value as a rethrow.
            @try.CatchBlocks.Add(new CatchBlock(null));
            @try.CatchBlocks[0].Statements.Add(new ThrowStatement());
            var statements = new Statement[] { new VariableDeclarationStatement(i) { Initializer = Int(0) }, loop, @try };

            var text = Write(writer => Array.ForEach(statements, writer.WriteElement));

            Assert.Equal(
                "int i = 0;\n" +
                "while (true) {\n" +
                "    if ((i < 5)) {\n" +
                "        i = (i + 1);\n" +
                "    } else {\n" +
                "        break;\n" +
                "    }\n" +
                "}\n" +
                "try {\n" +
                "    switch (i) {\n" +
                "        case 1:\n" +
                "        default:\n" +
                "            return i;\n" +
                "    }\n" +
                "} catch {\n" +
                "    throw;\n" +
                "}\n", text);
        }

        [Fact]
        public void CSharpWriterParenthesizesOperatorsAndPlacesReceivers()
        {
            var a = new UnboundVariableReferenceExpression("a");
            var s = new UnboundVariableReferenceExpression("s");
            var substring = typeof(string).GetMethod("Substring", new[] { typeof(int) });

            // Every binary operation gets its own parentheses while unary minus does not.
            Assert.Equal("(-a % ((a + 1) * 2))", Write(w => w.WriteExpression(-a % ((a + Int(1)) * Int(2)))));
            Assert.Equal("(a ? 1 : null)", Write(w => w.WriteExpression(new ConditionalExpression(a, Int(1), NullConstantExpression.Instance))));
            Assert.Equal("a[1, 2]", Write(w => w.WriteExpression(new IndexerExpression(a, new[] { Int(1), Int(2) }))));
            Assert.Equal("s.Substring(1)", Write(w => w.WriteExpression(new BoundFunctionCallExpression(new BoundMethodCallFunction("Substring", substring, s), new[] { Int(1) }))));
            // An instance method's receiver may be bound in the function or passed as the first
            // argument; both write s.Substring(1).
            Assert.Equal("s.Substring(1)", Write(w => w.WriteExpression(new BoundFunctionCallExpression(new BoundMethodCallFunction("Substring", substring), new[] { s, Int(1) }))));

            // A fractional constant keeps its point whatever the machine's culture.
            var culture = CultureInfo.CurrentCulture;
            // The decimal separator in de-DE is a comma, so this checks that the writer ignores
            // the current culture; finally restores it for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal("1.5", Write(w => w.WriteExpression(new DoubleConstantExpression(1.5)))); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ValidationReportsAnUnsetRequiredProperty()
        {
            // No Variable is set; validating the enclosing condition reaches the nested
            // declaration and records one error naming it.
            var declaration = new VariableDeclarationStatement();
            var condition = new ConditionStatement(BooleanConstantExpression.True);
            condition.TrueStatements.Add(declaration);
            var context = new CodingContext();

            condition.Validate(context);

            var error = Assert.Single(context.Errors);
            Assert.Same(declaration, error.Element);
            Assert.Equal("Variable", error.PropertyName);
            Assert.Equal("The property is not set.", error.Message);
        }
    }
}
