using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Converts the operand to a target type, either as a cast or as an "as" conversion, which
    /// gives null instead of failing.
    /// </summary>
    public class CastExpression : UnaryExpression
    {
        /// <summary>
        /// The conversion opcodes between primitive types, by target type.
        /// </summary>
        private static readonly Dictionary<Type, OpCode> ConversionOpCodes = new Dictionary<Type, OpCode>
        {
            { typeof(sbyte), OpCodes.Conv_I1 }, { typeof(byte), OpCodes.Conv_U1 },
            { typeof(short), OpCodes.Conv_I2 }, { typeof(ushort), OpCodes.Conv_U2 }, { typeof(char), OpCodes.Conv_U2 },
            { typeof(int), OpCodes.Conv_I4 }, { typeof(uint), OpCodes.Conv_U4 },
            { typeof(long), OpCodes.Conv_I8 }, { typeof(ulong), OpCodes.Conv_U8 },
            { typeof(float), OpCodes.Conv_R4 }, { typeof(double), OpCodes.Conv_R8 },
            { typeof(IntPtr), OpCodes.Conv_I }, { typeof(UIntPtr), OpCodes.Conv_U },
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="CastExpression"/> class.
        /// </summary>
        /// <param name="operand">The expression to convert.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="isAs">True for an "as" conversion, false for a cast.</param>
        public CastExpression(Expression operand, Type targetType, bool isAs)
            : base(operand)
        {
            ArgumentValidation.CheckNullArgument("targetType", targetType);

            TargetType = targetType;
            IsAs = isAs;
        }

        /// <summary>
        /// Gets the type the operand is converted to.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets whether the conversion is an "as" conversion.
        /// </summary>
        public bool IsAs { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult operand = context.ExecuteSubexpression(Operand);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(TargetType);

            object value = operand.Value;

            // A value that already is of the target type passes unchanged; otherwise a cast uses
            // a user-defined conversion, then a conversion between primitive types.
            if (IsAs || value == null || TargetType.IsInstanceOfType(value))
            {
                value = TargetType.IsInstanceOfType(value) ? value : null;
            }
            else
            {
                var conversion = ReflectionExtensions.FindConversion(operand.ResultType, TargetType, false);

                value = conversion != null ? conversion.Convert(value) : Convert.ChangeType(value, TargetType, CultureInfo.InvariantCulture);
            }

            return new ExpressionResult(TargetType, value);
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            ILGenerator il = context.ILGenerator;
            Type operandType = context.ExecuteSubexpression(Operand);
            var conversion = ReflectionExtensions.FindConversion(operandType, TargetType, false);

            if (!IsAs && conversion != null)
            {
                il.Emit(OpCodes.Call, conversion.Method);
            }
            else if (!IsAs && operandType.IsPrimitive && ConversionOpCodes.ContainsKey(TargetType))
            {
                il.Emit(ConversionOpCodes[TargetType]);
            }
            else if (!TargetType.IsAssignableFrom(operandType) || operandType.IsValueType != TargetType.IsValueType)
            {
                // Everything else goes through a reference: a value-type operand is boxed, then
                // checked (isinst, castclass) or unboxed to the target value type.
                if (operandType.IsValueType) il.Emit(OpCodes.Box, operandType);

                il.Emit(IsAs ? OpCodes.Isinst : TargetType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, TargetType);
            }

            return TargetType;
        }
    }
}
