/*
 * Rebuilds a System.Linq.Expressions tree, and optionally C# query syntax, from disassembled code
 * that builds such a tree through the Expression factory methods. TryRaiseLinqExpression takes one
 * disassembled node, replaces mapped parameters, unwraps assignments and keeps constants, then
 * reads the called factory method through TryGetMethodCallInfo. Each argument is raised by the
 * declared type of the matching factory parameter, using the typed converter table, which recurses
 * for expression arguments, matches handle-lookup casts for MethodInfo and ConstructorInfo, reads
 * type references and builds arrays. The raised values, led by the conversion context, go to the
 * converter registered for that exact factory overload, and a failure at any step returns null.
 * Both tables are static and filled once by the static constructor, and TryRaiseLinqQuery
 * separately maps already raised Queryable calls onto where, select, from and orderby clauses.
 */
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.ObjectGraphs;
using Melravik.PeInspector.Reflection.Query;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using LinqExpression = System.Linq.Expressions.Expression;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// All members are static. The only state is the two converter tables below, which every call
    /// shares and which the shown code only assigns inside the static constructor.
    /// </summary>
    internal class LinqConverter
    {
        /// <summary>
        /// Keyed by the exact factory overload. The values have different delegate signatures, one
        /// per overload shape, so they are stored as plain Delegate and can only be called through
        /// DynamicInvoke with an object array.
        /// </summary>
        private static IDictionary<MethodInfo, Delegate> _methodConverters;
        /// <summary>
        /// Keyed by a factory parameter type. Each function turns one disassembled argument into a
        /// value of that type, or returns null when it cannot. TryRaiseLinqExpression is one of the
        /// entries, so expression arguments recurse back into it.
        /// </summary>
        private static IDictionary<Type, Func<LinqConversionContext, Expression, Object>> _typedConverters;

        /// <summary>
        /// The typed converters are built before the method converters, and both tables are filled
        /// once and then only read.
        /// </summary>
        static LinqConverter()
        {
            // The static constructor runs before any static member is used, so both tables exist
            // before the first conversion. Neither initializer reads the other's table.
            InitializeTypedConverters();
            InitializeMethodConverters();
        }

        /// <summary>
        /// Matches only calls bound to a method. Any other expression, including calls bound to
        /// another kind of function, returns false with both outputs null.
        /// </summary>
        public static bool TryGetMethodCallInfo(Expression expression, out MethodInfo method, out Expression[] arguments)
        {
            BoundFunctionCallExpression callExpression;
            if ((callExpression = expression as BoundFunctionCallExpression) != null)
            {
                BoundMethodCallFunction boundFunction;
                if ((boundFunction = callExpression.BoundFunction as BoundMethodCallFunction) != null)
                {
                    // This is the method bound in the disassembled call. For a factory call it is
                    // the Expression factory overload that TryRaiseLinqExpression then looks up in
                    // the method table.
                    method = boundFunction.Method;
                    // ToArray copies the argument sequence into positions that line up with the
                    // method's parameter list, so the caller can index both arrays in step.
                    arguments = callExpression.Arguments.ToArray();
                    return true;
                }
            }

            // Both outputs are cleared on failure, because out parameters must be assigned on
            // every path.
            method = null;
            arguments = null;
            return false;
        }

        /// <summary>
        /// Each key comes from a delegate created over a factory method group. The delegate's
        /// parameter and return types select one overload, and its Method property yields that
        /// overload's MethodInfo without a lookup by name.
        /// </summary>
        private static void InitializeMethodConverters()
        {
            // Keys are compared with MemberEqualityComparer, so a MethodInfo resolved from a
            // handle in the inspected code must match the one taken from the delegate here. Each
            // entry pairs one System.Linq.Expressions factory overload with a converter whose
            // parameters mirror it after a leading context, and two overloads of the same factory
            // need two entries.
            var converters = new Dictionary<MethodInfo, Delegate>(MemberEqualityComparer.Instance);
            
            // The plain overload is paired with a converter that builds the node through an
            // operator on the disassembled Expression type. The MethodInfo overload just below
            // passes that method to a BinaryOperationExpression instead, and the same pairing
            // repeats for the other arithmetic and bitwise operators.
            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Add).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertAddExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Add).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertAddExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.And).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertAndExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.And).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertAndExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.AndAlso).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertAndAlsoExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.AndAlso).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertAndAlsoExpression);

            // Instance-form Call overloads put the target expression first, so their converters
            // take an Expression before the MethodInfo. The IEnumerable and array overloads both
            // reach the IList converter: the enumerable typed converter returns either a List or
            // an array, and both can be passed where an IList of expressions is declared.
            converters[new Func<LinqExpression, MethodInfo, IEnumerable<LinqExpression>, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, Expression, MethodInfo, IList<Expression>, Expression>(
                    ConvertCallExpression);

            converters[new Func<LinqExpression, MethodInfo, LinqExpression, LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression, Expression, Expression, Expression>(
                    ConvertCallExpression);

            converters[new Func<LinqExpression, MethodInfo, LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression, Expression, Expression>(
                    ConvertCallExpression);

            converters[new Func<LinqExpression, MethodInfo, LinqExpression[], LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, Expression, MethodInfo, IList<Expression>, Expression>(
                    ConvertCallExpression);

            // With no argument list, the factory takes only the target and the method, and its
            // converter produces a call with an empty argument array.
            converters[new Func<LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression>(
                    ConvertCallExpression);
            
            // Static overloads have no target parameter. Their converters therefore take the
            // MethodInfo directly after the context and always build a call with no target.
            converters[new Func<MethodInfo, IEnumerable<LinqExpression>, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, MethodInfo, IList<Expression>, Expression>(
                    ConvertCallExpression);

            converters[new Func<MethodInfo, LinqExpression[], LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, MethodInfo, IList<Expression>, Expression>(
                    ConvertCallExpression);

            converters[new Func<MethodInfo, LinqExpression, LinqExpression, LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, MethodInfo, Expression, Expression, Expression, Expression, Expression>(
                    ConvertCallExpression);

            converters[new Func<MethodInfo, LinqExpression, LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, MethodInfo, Expression, Expression, Expression, Expression>(
                    ConvertCallExpression);

            converters[new Func<MethodInfo, LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, MethodInfo, Expression, Expression, Expression>(
                    ConvertCallExpression);

            converters[new Func<MethodInfo, LinqExpression, LinqExpression>(
                LinqExpression.Call).Method] = new Func<LinqConversionContext, MethodInfo, Expression, Expression>(
                    ConvertCallExpression);

            // Both Constant overloads take the value as object. The Object entry of the typed
            // table passes that argument through without raising it, and the converters return it,
            // so Expression.Constant(x) raises to the disassembled x itself.
            converters[new Func<object, Type, LinqExpression>(
                LinqExpression.Constant).Method] = new Func<LinqConversionContext, Expression, Type, Expression>(
                    ConvertConstantExpression);

            converters[new Func<object, LinqExpression>(
                LinqExpression.Constant).Method] = new Func<LinqConversionContext, Expression, Expression>(
                    ConvertConstantExpression);

            // For Convert, the Type argument is raised by TryRaiseLinqType, so the target type
            // must appear as a type reference node. When it does not, the whole Convert call is
            // not raised.
            converters[new Func<LinqExpression, Type, MethodInfo, LinqExpression>(
                LinqExpression.Convert).Method] = new Func<LinqConversionContext, Expression, Type, MethodInfo, Expression>(
                    ConvertConvertExpression);

            converters[new Func<LinqExpression, Type, LinqExpression>(
                LinqExpression.Convert).Method] = new Func<LinqConversionContext, Expression, Type, Expression>(
                    ConvertConvertExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Divide).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertDivideExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Divide).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertDivideExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Equal).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertEqualExpression);

            converters[new Func<LinqExpression, FieldInfo, LinqExpression>(
                LinqExpression.Field).Method] = new Func<LinqConversionContext, Expression, FieldInfo, Expression>(
                    ConvertFieldExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.GreaterThan).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertGreaterThanExpression);

            // Comparison overloads carry a lifting flag before the method. Their converters
            // declare a bool in the same position so the DynamicInvoke argument count and order
            // stay aligned.
            converters[new Func<LinqExpression, LinqExpression, Boolean, MethodInfo, LinqExpression>(
                LinqExpression.GreaterThan).Method] = new Func<LinqConversionContext, Expression, Expression, Boolean, MethodInfo, Expression>(
                    ConvertGreaterThanExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.GreaterThanOrEqual).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertGreaterThanOrEqualExpression);

            converters[new Func<LinqExpression, LinqExpression, Boolean, MethodInfo, LinqExpression>(
                LinqExpression.GreaterThanOrEqual).Method] = new Func<LinqConversionContext, Expression, Expression, Boolean, MethodInfo, Expression>(
                    ConvertGreaterThanOrEqualExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.LeftShift).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertLeftShiftExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.LeftShift).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertLeftShiftExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.LessThan).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertLessThanExpression);

            converters[new Func<LinqExpression, LinqExpression, Boolean, MethodInfo, LinqExpression>(
                LinqExpression.LessThan).Method] = new Func<LinqConversionContext, Expression, Expression, Boolean, MethodInfo, Expression>(
                    ConvertLessThanExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.LessThanOrEqual).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertLessThanOrEqualExpression);

            converters[new Func<LinqExpression, LinqExpression, Boolean, MethodInfo, LinqExpression>(
                LinqExpression.LessThanOrEqual).Method] = new Func<LinqConversionContext, Expression, Expression, Boolean, MethodInfo, Expression>(
                    ConvertLessThanOrEqualExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Modulo).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertModuloExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Modulo).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertModuloExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Multiply).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertMultiplyExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Multiply).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertMultiplyExpression);

            // Unary factories follow the same pattern with one operand. The plain form uses an
            // operator on Expression, and the MethodInfo form builds a UnaryOperationExpression.
            converters[new Func<LinqExpression, LinqExpression>(
                LinqExpression.Negate).Method] = new Func<LinqConversionContext, Expression, Expression>(
                    ConvertNegateExpression);

            converters[new Func<LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Negate).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression>(
                    ConvertNegateExpression);

            converters[new Func<LinqExpression, LinqExpression>(
                LinqExpression.Not).Method] = new Func<LinqConversionContext, Expression, Expression>(
                    ConvertNotExpression);

            converters[new Func<LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Not).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression>(
                    ConvertNotExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.NotEqual).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertNotEqualExpression);

            converters[new Func<LinqExpression, LinqExpression, bool, MethodInfo, LinqExpression>(
                LinqExpression.NotEqual).Method] = new Func<LinqConversionContext, Expression, Expression, bool, MethodInfo, Expression>(
                    ConvertNotEqualExpression);

            converters[new Func<LinqExpression, LinqExpression>(
                LinqExpression.OnesComplement).Method] = new Func<LinqConversionContext, Expression, Expression>(
                    ConvertOnesComplementExpression);
            
            converters[new Func<LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.OnesComplement).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression>(
                    ConvertOnesComplementExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Or).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertOrExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Or).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertOrExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.OrElse).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertOrElseExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.OrElse).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertOrElseExpression);

            // Only the overload taking the accessor as a MethodInfo is registered. That is the
            // form the handle-lookup pattern can supply for its second argument.
            converters[new Func<LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Property).Method] = new Func<LinqConversionContext, Expression, MethodInfo, Expression>(
                    ConvertPropertyExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.RightShift).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertRightShiftExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.RightShift).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertRightShiftExpression);

            converters[new Func<LinqExpression, LinqExpression, LinqExpression>(
                LinqExpression.Subtract).Method] = new Func<LinqConversionContext, Expression, Expression, Expression>(
                    ConvertSubtractExpression);

            converters[new Func<LinqExpression, LinqExpression, MethodInfo, LinqExpression>(
                LinqExpression.Subtract).Method] = new Func<LinqConversionContext, Expression, Expression, MethodInfo, Expression>(
                    ConvertSubtractExpression);

            // TypeIs and TypeAs share one factory shape, an expression and a Type, but map to
            // different nodes: a type check and an "as" cast.
            converters[new Func<LinqExpression, Type, LinqExpression>(
                LinqExpression.TypeIs).Method] = new Func<LinqConversionContext, Expression, Type, Expression>(
                    ConvertTypeIsExpression);

            converters[new Func<LinqExpression, Type, LinqExpression>(
                LinqExpression.TypeAs).Method] = new Func<LinqConversionContext, Expression, Type, Expression>(
                    ConvertTypeAsExpression);

            // Both New overloads that name members map to the same converter. Its IEnumerable of
            // MemberInfo parameter accepts the MemberInfo array that TryRaiseLinqArray builds for
            // the array overload.
            converters[new Func<ConstructorInfo, IEnumerable<LinqExpression>, IEnumerable<MemberInfo>, LinqExpression>(
                LinqExpression.New).Method] = new Func<LinqConversionContext, ConstructorInfo, IEnumerable<Expression>, IEnumerable<MemberInfo>, Expression>(
                    ConvertNewExpression);

            converters[new Func<ConstructorInfo, IEnumerable<LinqExpression>, MemberInfo[], LinqExpression>(
                LinqExpression.New).Method] = new Func<LinqConversionContext, ConstructorInfo, IEnumerable<Expression>, IEnumerable<MemberInfo>, Expression>(
                    ConvertNewExpression);

            // The field is assigned once, after every entry is in place, so readers never see a
            // partly filled table.
            _methodConverters = converters;
        }

        private static Expression ConvertTypeIsExpression(LinqConversionContext context, Expression expression, Type type)
        {
            // The type arrives already raised by TryRaiseLinqType. The context is unused here, as
            // in most converters, but must stay in the signature because DynamicInvoke always
            // passes it first.
            return new TypeCheckExpression(expression, type);
        }

        /// <summary>
        /// The final true marks the cast as an "as" conversion, unlike Convert, which passes false.
        /// </summary>
        private static Expression ConvertTypeAsExpression(LinqConversionContext context, Expression expression, Type type)
        {
            return new CastExpression(expression, type, true);
        }

        private static Expression ConvertAddExpression(LinqConversionContext context, Expression left, Expression right)
        {
            // Uses the + operator of the disassembled Expression type rather than building a
            // BinaryOperationExpression directly. The other plain binary and unary converters do
            // the same, except AndAlso, Equal, NotEqual, OrElse and the two shifts.
            return left + right;
        }

        private static Expression ConvertAddExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            // The supplied operator method is handed to the node along with Addition. That
            // MethodInfo was produced by TryRaiseLinqMethodInfo from the factory call's method
            // argument.
            return new BinaryOperationExpression(left, right, ExpressionOperator.Addition, method);
        }

        private static Expression ConvertSubtractExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left - right;
        }

        private static Expression ConvertSubtractExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Subtraction, method);
        }

        private static Expression ConvertGreaterThanExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left > right;
        }

        /// <summary>
        /// The lifting flag is not used, so lifted and unlifted comparisons display the same.
        /// </summary>
        private static Expression ConvertGreaterThanExpression(LinqConversionContext context, Expression left, Expression right, bool isLifted, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.GreaterThan, method);
        }

        private static Expression ConvertGreaterThanOrEqualExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left >= right;
        }

        private static Expression ConvertGreaterThanOrEqualExpression(LinqConversionContext context, Expression left, Expression right, bool isLifted, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.GreaterThanOrEqualTo, method);
        }

        private static Expression ConvertLessThanExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left < right;
        }

        private static Expression ConvertLessThanExpression(LinqConversionContext context, Expression left, Expression right, bool isLifted, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LessThan, method);
        }

        private static Expression ConvertLessThanOrEqualExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left <= right;
        }

        private static Expression ConvertLessThanOrEqualExpression(LinqConversionContext context, Expression left, Expression right, bool isLifted, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LessThanOrEqualTo, method);
        }

        private static Expression ConvertAndExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left & right;
        }

        private static Expression ConvertAndExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.BitwiseAnd, method);
        }

        private static Expression ConvertAndAlsoExpression(LinqConversionContext context, Expression left, Expression right)
        {
            // Calls a static helper on Expression by name instead of an operator, in the same way
            // Equality and Inequality are used for Equal and NotEqual below.
            return Expression.op_LogicalAnd(left, right);
        }

        private static Expression ConvertAndAlsoExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LogicalAnd, method);
        }

        private static Expression ConvertOrExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left | right;
        }

        private static Expression ConvertOrExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.BitwiseOr, method);
        }

        /// <summary>
        /// Built directly with a null method instead of through an operator overload.
        /// </summary>
        private static Expression ConvertOrElseExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LogicalOr, null);
        }

        private static Expression ConvertOrElseExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.LogicalOr, method);
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, Expression instance, MethodInfo method, IList<Expression> arguments)
        {
            // Instance-method calls keep the instance as the call target. A static method, given a
            // null instance here, has no target, as in the static overloads further down.
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, method.IsStatic ? null : instance), arguments);

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, Expression instance, MethodInfo method, Expression arg0, Expression arg1, Expression arg2)
        {
            // The three separate arguments are packed into a new array in the order the factory
            // received them. As in the list form, a static method drops the target.
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, method.IsStatic ? null : instance), new Expression[]{ arg0, arg1, arg2 });

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, Expression instance, MethodInfo method, Expression arg0, Expression arg1)
        {
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, method.IsStatic ? null : instance), new Expression[] { arg0, arg1 });

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, Expression instance, MethodInfo method)
        {
            // A call with no arguments still gets an empty array rather than null, so the call
            // node always has an argument list that can be counted and indexed.
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, method.IsStatic ? null : instance), new Expression[0]);

            return expression;
        }

        /// <summary>
        /// Static calls have no target. Arguments are kept in the order the factory received them.
        /// </summary>
        private static Expression ConvertCallExpression(LinqConversionContext context, MethodInfo method, IList<Expression> arguments)
        {
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, null), arguments);

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, MethodInfo method, Expression arg0, Expression arg1, Expression arg2, Expression arg3)
        {
            // Four-argument static form. Together with the three-, two- and one-argument forms
            // below, it mirrors every fixed-arity static Call overload registered above.
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, null), new Expression[] { arg0, arg1, arg2, arg3 });

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, MethodInfo method, Expression arg0, Expression arg1, Expression arg2)
        {
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, null), new Expression[] { arg0, arg1, arg2 });

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, MethodInfo method, Expression arg0, Expression arg1)
        {
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, null), new Expression[] { arg0, arg1 });

            return expression;
        }

        private static Expression ConvertCallExpression(LinqConversionContext context, MethodInfo method, Expression arg0)
        {
            var expression = new BoundFunctionCallExpression(new BoundMethodCallFunction(method.Name, method, null), new Expression[] { arg0 });

            return expression;
        }

        private static Expression ConvertConstantExpression(LinqConversionContext context, Expression obj)
        {
            return obj;
        }

        private static Expression ConvertConstantExpression(LinqConversionContext context, Expression obj, Type type)
        {
            // The requested type is not applied, so Expression.Constant(value, type) raises to the
            // same node as Expression.Constant(value).
            return obj;
        }

        private static Expression ConvertNegateExpression(LinqConversionContext context, Expression expression)
        {
            return -expression;
        }

        private static Expression ConvertNegateExpression(LinqConversionContext context, Expression expression, MethodInfo method)
        {
            // Negation keeps the operator method, while the plain form above relies on the unary
            // minus of Expression.
            return new UnaryOperationExpression(expression, ExpressionOperator.Negation, method);
        }

        private static Expression ConvertNotExpression(LinqConversionContext context, Expression expression)
        {
            return !expression;
        }

        private static Expression ConvertNotExpression(LinqConversionContext context, Expression expression, MethodInfo method)
        {
            return new UnaryOperationExpression(expression, ExpressionOperator.LogicalNot, method);
        }

        private static Expression ConvertOnesComplementExpression(LinqConversionContext context, Expression expression)
        {
            return ~expression;
        }

        private static Expression ConvertOnesComplementExpression(LinqConversionContext context, Expression expression, MethodInfo method)
        {
            return new UnaryOperationExpression(expression, ExpressionOperator.BitwiseComplement, method);
        }

        private static Expression ConvertConvertExpression(LinqConversionContext context, Expression expression, Type targetType)
        {
            return new CastExpression(expression, targetType, false);
        }

        /// <summary>
        /// The conversion method is not kept, so a user-defined conversion displays as a plain
        /// cast.
        /// </summary>
        private static Expression ConvertConvertExpression(LinqConversionContext context, Expression expression, Type targetType, MethodInfo method)
        {
            return new CastExpression(expression, targetType, false);
        }

        private static Expression ConvertDivideExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left / right;
        }

        private static Expression ConvertDivideExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Division, method);
        }

        /// <summary>
        /// Built directly with a null method, as for the other shift below.
        /// </summary>
        private static Expression ConvertLeftShiftExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.ShiftLeft, null);
        }

        private static Expression ConvertLeftShiftExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.ShiftLeft, method);
        }

        private static Expression ConvertRightShiftExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.ShiftRight, null);
        }

        private static Expression ConvertRightShiftExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.ShiftRight, method);
        }

        private static Expression ConvertModuloExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left % right;
        }

        private static Expression ConvertModuloExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Modulus, method);
        }

        private static Expression ConvertMultiplyExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return left * right;
        }

        private static Expression ConvertMultiplyExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Multiplication, method);
        }

        private static Expression ConvertEqualExpression(LinqConversionContext context, Expression left, Expression right)
        {
            // Equality and Inequality are static helpers on Expression. The plain forms use them,
            // while the MethodInfo forms construct the node with the method.
            return Expression.Equality(left, right);
        }

        private static Expression ConvertNotEqualExpression(LinqConversionContext context, Expression left, Expression right)
        {
            return Expression.Inequality(left, right);
        }

        private static Expression ConvertNotEqualExpression(LinqConversionContext context, Expression left, Expression right, bool isLiftedToNull, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Inequality, method);
        }

        private static Expression ConvertEqualExpression(LinqConversionContext context, Expression left, Expression right, MethodInfo method)
        {
            return new BinaryOperationExpression(left, right, ExpressionOperator.Equality, method);
        }

        private static Expression ConvertFieldExpression(LinqConversionContext context, Expression instance, FieldInfo field)
        {
            // The instance expression and the field go straight into the node. No raising happens
            // here because both arrive already raised.
            return new FieldReferenceExpression(instance, field);
        }

        /// <summary>
        /// The factory receives the accessor method, and the property it belongs to is recovered
        /// from it for display.
        /// </summary>
        private static Expression ConvertPropertyExpression(LinqConversionContext context, Expression expression, MethodInfo propertyAccessor)
        {
            return new PropertyReferenceExpression(expression, propertyAccessor.Property());
        }

        /// <summary>
        /// Object creation is shown as an initializer over a parameterless new, pairing each
        /// constructor argument with a member in order. Zip stops at the shorter sequence, so
        /// surplus arguments or members are dropped. Each member must be a property accessor
        /// method, as the cast assumes.
        /// </summary>
        private static Expression ConvertNewExpression(LinqConversionContext context, ConstructorInfo constructor, IEnumerable<Expression> arguments, IEnumerable<MemberInfo> members)
        {
            // The constructor's ReflectedType names the created type, and the constructor itself
            // is not kept in the node. For a call with arguments a and b and accessor members p
            // and q, the result has one initializer setting p's property to a and one setting q's
            // property to b.
            var expression = new ObjectInitializerExpression(new UnboundNewObjectExpression(new BoundTypeReference(constructor.ReflectedType), new Expression[0]), 
                arguments.Zip(members, (arg, member) => new MemberInitializer(((MethodInfo)member).Property(), arg)).ToList());

            return expression;
        }

        /// <summary>
        /// Returns the expression the disassembled node describes. It returns null when the node is
        /// neither a mapped parameter, an assignment, a constant, nor a registered factory call
        /// whose arguments can all be raised. Null context or expression throws. It is also the
        /// typed converter for Expression parameters, so nested arguments take this path too.
        /// </summary>
        public static Expression TryRaiseLinqExpression(LinqConversionContext context, Expression expression)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (expression == null) throw new ArgumentNullException("expression");

            MethodInfo method;
            Expression[] arguments;
            ParameterInfo[] parameters;
            object[] args;
            Delegate converter;
            Expression linqExpression;

            Expression parameterVariable;
            // Expressions already mapped to lambda parameters are replaced by their variable
            // before any other matching, so a parameter built through a factory call is not raised
            // as that call.
            if (context.ParameterVariables.TryGetValue(expression, out parameterVariable))
                return parameterVariable;

            AssignmentExpression assignment;
            // Only the left side of an assignment is raised. The assigned value is ignored, so an
            // assignment is read as the variable or target it writes to.
            if ((assignment = expression as AssignmentExpression) != null)
            {
                // Recursing keeps all the other checks in force for the left side, so a target
                // that is itself a mapped parameter comes back as its variable.
                return TryRaiseLinqExpression(context, assignment.Left);
            }

            // Constants pass through unchanged, which is why the Constant converters only return
            // their first argument.
            var constant = expression as ConstantExpression;
            if (constant != null)
                return constant;

            // Any node that is not a call bound to a method cannot be a factory call and gives
            // null.
            if (!TryGetMethodCallInfo(expression, out method, out arguments))
                return null;

            // The factory's own parameter list supplies the target type for each argument.
            // Arguments and parameters are paired by position.
            parameters = method.GetParameters();

            // Slot 0 holds the context and the raised arguments start at slot 1. For a factory
            // taking two expressions and a MethodInfo, the array has four entries.
            args = new object[arguments.Length + 1];
            args[0] = context;

            // Each argument is raised by the declared type of the matching factory parameter, so a
            // MethodInfo argument is matched as a method-handle lookup and an Expression argument
            // is raised recursively. Any argument that cannot be raised aborts the whole call with
            // null, so a partial tree is never returned.
            for (int index = 0; index < arguments.Length; index++)
            {
                Expression arg = arguments[index];
                ParameterInfo parameter = parameters[index];
                // For Expression.Convert(x, typeof(int)), x is raised through
                // TryRaiseLinqExpression and the second argument through TryRaiseLinqType, which
                // accepts only a type reference node.
                object typed = TryRaiseTypedLinqExpression(context, arg, parameter.ParameterType);
                if (typed == null)
                    return null;

                args[index + 1] = typed;
            }

            linqExpression = null;
            // A method-call shape that is not a registered factory overload yields null even when
            // all its arguments could be raised.
            if (_methodConverters.TryGetValue(method, out converter))
            {
                // The delegate is invoked with the context followed by the raised arguments, so
                // each registered converter must take a LinqConversionContext first and then one
                // parameter per factory parameter, of the type the typed converters produce. A
                // mismatch in count or type makes DynamicInvoke throw rather than return null.
                linqExpression = (Expression)converter.DynamicInvoke(args);
            }

            // Every registered converter is declared to return Expression, so the cast applied to
            // the DynamicInvoke result holds for any converter's result.
            return linqExpression;
        }

        private static void InitializeTypedConverters()
        {
            // Keyed by exact parameter type. A type not listed here is only handled when it is an
            // array, through TryRaiseLinqArray, and otherwise the argument cannot be raised. The
            // keys are compared by identity, so that parameter types read from metadata find them.
            var converters = new Dictionary<Type, Func<LinqConversionContext, Expression, Object>>(MemberEqualityComparer.Instance);
            // Registering the public entry point makes nested expression arguments pass through
            // the same parameter, assignment and constant checks as the outermost node.
            converters[typeof(LinqExpression)] = TryRaiseLinqExpression;
            // MethodInfo and ConstructorInfo arguments are recognised by the same handle-lookup
            // pattern. They differ only in the cast type the pattern requires.
            converters[typeof(MethodInfo)] = TryRaiseLinqMethodInfo;
            converters[typeof(ConstructorInfo)] = TryRaiseLinqConstructorInfo;
            // The enumerable and array forms of an expression list share one converter. The exact
            // lookup in TryRaiseTypedLinqExpression finds this entry for the array type before its
            // array fallback is tried.
            converters[typeof(IEnumerable<LinqExpression>)] = TryRaiseLinqExpressionEnumerable;
            converters[typeof(LinqExpression[])] = TryRaiseLinqExpressionEnumerable;
            // An object parameter, as used by Expression.Constant, receives the disassembled
            // argument as it is, without any raising.
            converters[SystemTypes.Object] = (cxt, expr) => expr;
            // A MemberInfo argument is matched only as a method reference, so a member given in
            // another form yields null.
            converters[typeof(MemberInfo)] = (cxt, expr) => TryRaiseLinqMemberInfo(cxt, expr);
            // A Type argument is read from a type reference node.
            converters[typeof(Type)] = TryRaiseLinqType;

            _typedConverters = converters;
        }

        /// <summary>
        /// Returns null when the type has no converter or the converter fails; callers treat null
        /// as "cannot raise".
        /// </summary>
        private static object TryRaiseTypedLinqExpression(LinqConversionContext context, Expression expression, Type type)
        {
            Func<LinqConversionContext, Expression, Object> converter;
            // The exact-type table is consulted first, so an array type with its own entry, such
            // as an expression array, never reaches the generic array path.
            if (_typedConverters.TryGetValue(type, out converter))
            {
                object value = converter(context, expression);
                return value;
            }
            else if (type.IsArray)
            {
                // The element type drives per-element raising. A MemberInfo array parameter, for
                // example, raises each element as a method reference and produces a MemberInfo[].
                return TryRaiseLinqArray(context, expression, type.GetElementType());
            }

            // Any other parameter type has no converter and yields null, which stops the enclosing
            // factory call from being raised.
            return null;
        }

        /// <summary>
        /// Builds a pattern for a cast to methodType whose operand is a call to
        /// MethodBase.GetMethodFromHandle, in either the one-argument form taking a method handle
        /// or the two-argument form that also takes a declaring type handle. The out templates
        /// capture the handle constants when the pattern matches.
        /// </summary>
        private static ObjectTemplate<CastExpression> CreateLinqMethodReferenceTemplate(Type methodType, out ObjectTemplate<ConstantExpression<RuntimeMethodHandle>> methodHandleTemplate, out ObjectTemplate<ConstantExpression<RuntimeTypeHandle>> typeHandleTemplate)
        {
            // These are fresh, empty capture templates for this one pattern. The type-handle
            // template is only filled when the two-argument GetMethodFromHandle form matches.
            methodHandleTemplate = new ObjectTemplate<ConstantExpression<RuntimeMethodHandle>>();
            typeHandleTemplate = new ObjectTemplate<ConstantExpression<RuntimeTypeHandle>>();

            // The outer cast must target methodType, compared with MemberEqualityComparer, so the
            // pattern built for ConstructorInfo does not accept a cast to MethodInfo. Through the
            // choice template the operand may take either call shape, and each shape is recognised
            // by comparing its bound method with the GetMethodFromHandle overload taken from a
            // delegate.
            var linqMethodTemplate = new ObjectTemplate<CastExpression>(
                new PropertyTemplate<Type>(
                    "TargetType",
                    new NodeEqualityTemplate<Type>(methodType, MemberEqualityComparer.Instance)),
                new PropertyTemplate<BoundFunctionCallExpression>(
                    "Operand",
                    new ChoiceNodeTemplate<BoundFunctionCallExpression>(
                        new ObjectTemplate<BoundFunctionCallExpression>(
                            new PropertyTemplate<BoundMethodCallFunction>(
                                "Function",
                                new ObjectTemplate<BoundMethodCallFunction>(
                                    new PropertyTemplate<MethodInfo>(
                                        "Method",
                                        new NodeEqualityTemplate<MethodInfo>(new Func<RuntimeMethodHandle, MethodBase>(MethodInfo.GetMethodFromHandle).Method, MemberEqualityComparer.Instance)))),
                            new PropertyTemplate<Expression[]>(
                                "Arguments",
                                new ArrayTemplate<Expression>(
                                    new ElementTemplate<ConstantExpression<RuntimeMethodHandle>>(0, methodHandleTemplate))))
                        ,
                        new ObjectTemplate<BoundFunctionCallExpression>(
                            new PropertyTemplate<BoundMethodCallFunction>(
                                "Function",
                                new ObjectTemplate<BoundMethodCallFunction>(
                                    new PropertyTemplate<MethodInfo>(
                                        "Method",
                                        new NodeEqualityTemplate<MethodInfo>(new Func<RuntimeMethodHandle, RuntimeTypeHandle, MethodBase>(MethodInfo.GetMethodFromHandle).Method, MemberEqualityComparer.Instance)))),
                            new PropertyTemplate<Expression[]>(
                                "Arguments",
                                new ArrayTemplate<Expression>(
                                    new ElementTemplate<ConstantExpression<RuntimeMethodHandle>>(0, methodHandleTemplate), 
                                    new ElementTemplate<ConstantExpression<RuntimeTypeHandle>>(1, typeHandleTemplate)))))));

            return linqMethodTemplate;
        }

        private static Type TryRaiseLinqType(LinqConversionContext context, Expression expression)
        {
            // Only a type reference node carries a Type here. Any other node gives null, which
            // makes the enclosing factory call fail to raise.
            TypeReferenceExpression typeReference = expression as TypeReferenceExpression;
            if (typeReference == null)
                return null;

            return typeReference.Type;
        }

        private static MethodInfo TryRaiseLinqMethodInfo(LinqConversionContext context, Expression expression)
        {
            // Resolving a method reference does not need the context, so only the expression is
            // passed on.
            return TryRaiseLinqMethodReference<MethodInfo>(expression);
        }

        private static MemberInfo TryRaiseLinqMemberInfo(LinqConversionContext context, Expression expression)
        {
            // The result is returned under the wider MemberInfo type to fit the MemberInfo entry
            // of the typed table. The value is a MethodInfo or null.
            MethodInfo methodInfo = TryRaiseLinqMethodInfo(context, expression);

            return methodInfo;
        }

        private static ConstructorInfo TryRaiseLinqConstructorInfo(LinqConversionContext context, Expression expression)
        {
            // Uses the same pattern, but the cast must target ConstructorInfo, so Expression.New
            // receives a constructor recovered from its handle or from a constant token.
            return TryRaiseLinqMethodReference<ConstructorInfo>(expression);
        }

        /// <summary>
        /// Builds a real array of elementType from an explicit array initializer, raising each
        /// element by the element type. An array created without an initializer becomes an empty
        /// array, and any other expression or an element that fails gives null.
        /// </summary>
        private static Array TryRaiseLinqArray(LinqConversionContext context, Expression expression, Type elementType)
        {
            Array array = null;
            NewImplicitArrayExpression arrayConstructor = expression as NewImplicitArrayExpression;
            if (arrayConstructor != null)
            {
                Expression[] elements = arrayConstructor.Arguments.ToArray();
                // Array.CreateInstance makes an array of the element type itself rather than of
                // object, so DynamicInvoke can pass it to a parameter typed as MemberInfo[] or
                // IEnumerable of MemberInfo.
                array = Array.CreateInstance(elementType, elements.Length);
                for (int index = 0; index < elements.Length; index++)
                {
                    Expression element = elements[index];
                    // Elements go back through the typed lookup, so an element type that is itself
                    // an array recurses into this method again.
                    object value = TryRaiseTypedLinqExpression(context, element, elementType);
                    if (value == null)
                        return null;

                    // SetValue stores each raised value at its original index, which keeps the
                    // element order.
                    array.SetValue(value, index);
                }
            }
            else if (expression is NewArrayExpression)
            {
                array = Array.CreateInstance(elementType, 0);
            }

            // Stays null for any node that is neither array form, and the caller then treats the
            // argument as not raisable.
            return array;
        }

        /// <summary>
        /// Handles both IEnumerable of expressions and expression arrays. An initializer is raised
        /// element by element, and one failing element makes the whole result null. An array
        /// created without an initializer becomes empty, and any other expression gives null.
        /// </summary>
        private static IEnumerable<Expression> TryRaiseLinqExpressionEnumerable(LinqConversionContext context, Expression expression)
        {
            IEnumerable<Expression> arguments = null;
            NewImplicitArrayExpression arrayConstructor = expression as NewImplicitArrayExpression;
            if (arrayConstructor != null)
            {
                var list = new List<Expression>();
                foreach (var arg in arrayConstructor.Arguments)
                {
                    // Every element is an Expression, so each is raised through
                    // TryRaiseLinqExpression directly rather than through the typed table.
                    Expression linqExpression = TryRaiseLinqExpression(context, arg);
                    if (linqExpression == null)
                        return null;

                    list.Add(linqExpression);
                }

                // The list keeps the elements in initializer order, which is the argument order
                // the Call and New converters rely on.
                arguments = list;
            }
            else if (expression is NewArrayExpression)
            {
                arguments = new Expression[0];
            }

            return arguments;
        }

        /// <summary>
        /// A fresh template is built on every call because the templates keep the captured handles.
        /// Sharing one would let captures from one match leak into another.
        /// </summary>
        private static TMethod TryRaiseLinqMethodReference<TMethod>(Expression expression) where TMethod : MethodBase
        {
            ObjectTemplate<ConstantExpression<RuntimeMethodHandle>> methodHandleTemplate;
            ObjectTemplate<ConstantExpression<RuntimeTypeHandle>> typeHandleTemplate;
            var linqMethodTemplate = CreateLinqMethodReferenceTemplate(typeof(TMethod), out methodHandleTemplate, out typeHandleTemplate);

            TMethod method;
            method = default(TMethod);
            // A successful Inspect fills the capture templates. Both shapes capture the method
            // handle from the first argument, so only the type-handle capture tells them apart.
            if (linqMethodTemplate.Inspect(expression))
            {
                // A captured type handle means the two-argument form matched, so the method is
                // resolved within that declaring type. Returns the default of TMethod, null, when
                // the pattern does not match.
                method = (TMethod)(object)(typeHandleTemplate.CapturedValue == null 
                    ? MethodBase.GetMethodFromHandle(methodHandleTemplate.CapturedValue.TypedValue)
                    : MethodBase.GetMethodFromHandle(methodHandleTemplate.CapturedValue.TypedValue, typeHandleTemplate.CapturedValue.TypedValue));
            }
            else
            {
                // A method read from metadata has no runtime handle: its token is loaded as the
                // method itself, which the same cast of the handle call carries.
                var cast = expression as CastExpression;
                // Walks the same cast-over-call shape without checking which method the call
                // binds, and stops at the first step that is missing.
                var call = cast == null ? null : cast.Operand as BoundFunctionCallExpression;
                var token = call == null || call.Arguments.Count == 0 ? null : call.Arguments[0] as ConstantExpression;
                // The token must already be a TMethod, so a constructor value is not returned
                // where a MethodInfo is wanted, nor the reverse.
                if (token != null && token.Value is TMethod)
                    method = (TMethod)token.Value;
            }

            // default(TMethod) is null for these reference types, and TryRaiseTypedLinqExpression
            // treats null as "cannot raise".
            return method;
        }

        /// <summary>
        /// When the source is already a query over a range variable with the same name, its source
        /// clause is reused so chained calls merge into one query rather than nesting a query
        /// inside a from clause. Matching is by name only.
        /// </summary>
        private static QueryClause GetSourceClause(Expression source, TypedVariable rangeVariable)
        {
            var queryExpression = source as QueryExpression;
            // Take Where(x => x.A) followed by Select(x => x.B). The Select's source is the
            // QueryExpression built for Where, with range variable x, and the names match, so its
            // clause is reused and the result reads from x in source where x.A select x.B. Had the
            // Select lambda used y instead, a new from clause would wrap the whole Where query.
            if (queryExpression != null && queryExpression.RangeVariable.Name == rangeVariable.Name)
            {
                return queryExpression.Source;
            }
            else
            {
                // A fresh from clause binds rangeVariable over source, which may itself be a query
                // with a different variable name.
                return new FromClause(source, rangeVariable);
            }
        }

        /// <summary>
        /// Rebuilds query syntax from a Queryable method call whose arguments have already been
        /// raised, with the lambdas as LambdaExpression nodes. Returns null when the method is not
        /// recognised or a lambda argument is missing.
        /// </summary>
        public static QueryExpressionBase TryRaiseLinqQuery(MethodInfo queryMethod, Expression[] arguments)
        {
            // Stays null for any method not recognised below, including non-generic ones.
            QueryExpressionBase newExpression = null;
            // Generic method definitions are compared, so the object type arguments used to build
            // these delegates do not affect which calls match.
            var whereMethod = new Func<IQueryable<object>, System.Linq.Expressions.Expression<Func<object, bool>>, IQueryable<object>>(Queryable.Where).Method.GetGenericMethodDefinition();
            var selectMethod = new Func<IQueryable<object>, System.Linq.Expressions.Expression<Func<object, object>>, IQueryable<object>>(Queryable.Select).Method.GetGenericMethodDefinition();
            // SelectMany is matched only in its form with both a collection selector and a result
            // selector. The one-selector form falls through with a null result.
            var selectManyMethod = new Func<IQueryable<object>, System.Linq.Expressions.Expression<Func<object, IEnumerable<object>>>, System.Linq.Expressions.Expression<Func<object, object, object>>, IQueryable<object>>(Queryable.SelectMany).Method.GetGenericMethodDefinition();
            // OrderBy and OrderByDescending are taken in their forms with a key selector only,
            // without a comparer.
            var orderByMethod = new Func<IQueryable<object>, System.Linq.Expressions.Expression<Func<object, object>>, IEnumerable<object>>(Queryable.OrderBy).Method.GetGenericMethodDefinition();
            var orderByDescendingMethod = new Func<IQueryable<object>, System.Linq.Expressions.Expression<Func<object, object>>, IEnumerable<object>>(Queryable.OrderByDescending).Method.GetGenericMethodDefinition();
            var groupByMethod = new Func<IQueryable<object>, System.Linq.Expressions.Expression<Func<object, object>>, System.Linq.Expressions.Expression<Func<object, object>>, IQueryable<IGrouping<object, object>>>(Queryable.GroupBy).Method.GetGenericMethodDefinition();

            // Every operator recognised here is generic, so a non-generic method skips all
            // branches and returns null.
            if (queryMethod.IsGenericMethod)
            {
                // The open definition lets Where<string> and Where<int> both compare equal to the
                // Where taken above.
                var genericMethodDef = queryMethod.GetGenericMethodDefinition();

                if (MemberEqualityComparer.Equal(genericMethodDef, whereMethod))
                {
                    Expression source = arguments[0];
                    // A predicate that is not a lambda, such as a variable holding one, cannot be
                    // shown as a where clause.
                    var predicate = arguments[1] as LambdaExpression;
                    if (predicate == null)
                        return null;

                    // The predicate's parameter becomes the range variable, so later clauses can
                    // continue this query when they use the same name.
                    var sourceRangeVariable = predicate.Parameters[0];

                    QueryClause source2 = GetSourceClause(source, sourceRangeVariable);

                    // The predicate's body, not the lambda, forms the where condition, because the
                    // lambda's parameter is already named by the range variable.
                    var whereClause = new WhereClause(source2, predicate.Body);
                    newExpression = new QueryExpression(whereClause, sourceRangeVariable);
                }
                else if (MemberEqualityComparer.Equal(genericMethodDef, selectMethod))
                {
                    Expression source = arguments[0];
                    // As with Where, a selector that is not a lambda ends the conversion with
                    // null.
                    var selector = arguments[1] as LambdaExpression;
                    if (selector == null)
                        return null;

                    var sourceRangeVariable = selector.Parameters[0];
                    QueryClause source2 = GetSourceClause(source, sourceRangeVariable);

                    // A select ends the query with a projection rather than continuing it through
                    // a range variable.
                    newExpression = new ProjectedQueryExpression(source2, selector.Body);
                }
                // Compared by identity like the others, as a method read from metadata is never
                // the runtime's instance.
                else if (MemberEqualityComparer.Equal(genericMethodDef, selectManyMethod))
                {
                    Expression source = arguments[0];
                    var collectionSelector = arguments[1] as LambdaExpression;
                    if (collectionSelector == null)
                        return null;

                    // Both selectors must be lambdas. If either is not, no query is built.
                    var resultSelector = arguments[2] as LambdaExpression;
                    if (resultSelector == null)
                        return null;

                    // The collection selector's only parameter is the outer element, so it names
                    // the source range variable. Parameters[1] of the result selector is the inner
                    // element, which becomes the new range variable.
                    var collectionRangeVariable = collectionSelector.Parameters[0];
                    var resultRangeVariable = resultSelector.Parameters[1];

                    QueryClause source2 = GetSourceClause(source, collectionRangeVariable);

                    // Take from a in xs from b in a.Items select b, which arrives as
                    // SelectMany(xs, a => a.Items, (a, b) => b). The clause binds b over a.Items,
                    // and because the result body is just b, the query continues with b instead of
                    // ending in a projection.
                    var selectManyClause = new SelectManyClause(source2, collectionSelector.Body, resultRangeVariable);

                    // When the result selector only returns the collection element, no select
                    // clause is needed and the query continues with that variable. Any other body
                    // becomes a projection.
                    if (Equals(resultSelector.Body, new BoundVariableReferenceExpression(resultRangeVariable)))
                        newExpression = new QueryExpression(selectManyClause, resultRangeVariable);
                    else
                        newExpression = new ProjectedQueryExpression(selectManyClause, resultSelector.Body);
                }
                else if (MemberEqualityComparer.Equal(genericMethodDef, orderByMethod) || MemberEqualityComparer.Equal(genericMethodDef, orderByDescendingMethod))
                {
                    // Both sort directions share this branch, and only the direction passed to the
                    // clause differs.
                    bool isDescending = MemberEqualityComparer.Equal(genericMethodDef, orderByDescendingMethod);
                    Expression source = arguments[0];
                    var keySelector = arguments[1] as LambdaExpression;
                    if (keySelector == null)
                        return null;

                    // The key selector's parameter becomes the range variable, as with Where.
                    var sourceRangeVariable = keySelector.Parameters[0];
                    QueryClause source2 = GetSourceClause(source, sourceRangeVariable);

                    // Ascending is the default. Descending is chosen only for OrderByDescending.
                    var sortClause = new OrderByClause(source2, keySelector.Body, isDescending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                    // Sorting keeps the query open on the same variable, so a following Select
                    // with the same name can end it with a projection.
                    newExpression = new QueryExpression(sortClause, sourceRangeVariable);
                }
                else if (MemberEqualityComparer.Equal(genericMethodDef, groupByMethod))
                {
                    var groupKeySelectorLambda = arguments[1] as LambdaExpression;
                    if (groupKeySelectorLambda == null)
                        return null;

                    var elementSelectorLambda = arguments[2] as LambdaExpression;
                    if (elementSelectorLambda == null)
                        return null;
                }
            }
            // Recognised operators with a non-lambda argument have already returned null. Every
            // other path returns whatever the matching branch assigned, or null.
            return newExpression;
        }
    }
}
