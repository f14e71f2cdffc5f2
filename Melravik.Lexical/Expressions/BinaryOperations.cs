using System;
namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// These methods use the names of the CLR operator methods and are overloaded by operand type,
	/// so a binder looking them up by name and argument types can choose int, float, double or
	/// decimal arithmetic.
	/// </summary>
	public static class BinaryOperations
	{
		#region Integer operations

		/// <summary>
		/// Performs addition of two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of adding <paramref name="x"/> and <paramref name="y"/>.</returns>
		public static int op_Addition(int x, int y)
		{
			// Integer overflow wraps around unless the build checks arithmetic; for example,
			// int.MaxValue + 1 becomes int.MinValue.
			return x + y;
		}

		/// <summary>
		/// Performs subtraction of two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of subtracting <paramref name="y"/> from <paramref name="x"/>.</returns>
		public static int op_Subtraction(int x, int y)
		{
			// Like addition, this wraps around on overflow unless the build checks arithmetic.
			return x - y;
		}

		/// <summary>
		/// Performs multiplication of two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of multiplying <paramref name="x"/> by <paramref name="y"/>.</returns>
		public static int op_Multiply(int x, int y)
		{
			// Like addition, this wraps around on overflow unless the build checks arithmetic; for
			// example, 65536 * 65536 gives 0.
			return x * y;
		}

		/// <summary>
		/// Performs division of two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of dividing <paramref name="x"/> by <paramref name="y"/>.</returns>
		public static int op_Division(int x, int y)
		{
			// Integer division truncates toward zero, so 7 / 2 is 3 and -7 / 2 is -3. Dividing by
			// zero throws DivideByZeroException.
			return x / y;
		}

		/// <summary>
		/// Performs left bit shifting of two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of left shifting <paramref name="x"/> by <paramref name="y"/>.</returns>
		public static int op_LeftShift(int x, int y)
		{
			// The C# shift operator uses only the low five bits of the count for an int, so
			// shifting by 32 leaves x unchanged and 1 << 33 is 2.
			return x << y;
		}

		/// <summary>
		/// Performs right bit shifting of two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of right shifting <paramref name="x"/> by <paramref name="y"/>.</returns>
		public static int op_RightShift(int x, int y)
		{
			// This is an arithmetic shift that keeps the sign: -8 >> 1 is -4. The count is masked
			// to five bits, as with the left shift.
			return x >> y;
		}

		/// <summary>
		/// Performs bitwise-and operation on two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of <paramref name="x"/> bitwise-and'ed with <paramref name="y"/>.</returns>
		public static int op_BitwiseAnd(int x, int y)
		{
			return x & y;
		}

		/// <summary>
		/// Performs bitwise-or operation on two integers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of <paramref name="x"/> bitwise-or'ed with <paramref name="y"/>.</returns>
		public static int op_BitwiseOr(int x, int y)
		{
			return x | y;
		}

		/// <summary>
		/// Performs a logical not operation.
		/// </summary>
		/// <param name="x">The value to not out.</param>
		/// <returns>The result of applying a logical not the <paramref name="x"/>.</returns>
		public static bool op_LogicalNot(bool x)
		{
			return !x;
		}

		/// <summary>
		/// Performs a logical and operation.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of applying a logical and on <paramref name="x"/> and <paramref name="y"/>.</returns>
		public static bool LogicalAnd(bool x, bool y)
		{
			// Both arguments are evaluated before the call, so && cannot short-circuit here; an
			// operand that would throw still throws.
			return x && y;
		}

		/// <summary>
		/// Performs a logical or operation.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of applying a logical or on <paramref name="x"/> and <paramref name="y"/>.</returns>
		public static bool LogicalOr(bool x, bool y)
		{
			// Both operands are already evaluated by the time this runs, so || does not
			// short-circuit.
			return x || y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is greater than <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first integer.</param>
		/// <param name="y">The second integer.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is greater than <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThan(int x, int y)
		{
			return x > y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is greater than or equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first integer.</param>
		/// <param name="y">The second integer.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is greater than or equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThanOrEqual(int x, int y)
		{
			return x >= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is less than <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first integer.</param>
		/// <param name="y">The second integer.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is less than <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThan(int x, int y)
		{
			return x < y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is less than or equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first integer.</param>
		/// <param name="y">The second integer.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is less than or equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThanOrEqual(int x, int y)
		{
			return x <= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first integer.</param>
		/// <param name="y">The second integer.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Equality(int x, int y)
		{
			return x == y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is not equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first integer.</param>
		/// <param name="y">The second integer.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is not equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Inequality(int x, int y)
		{
			return x != y;
		}

		#endregion

		#region Floating point operations

		/// <summary>
		/// Performs addition of two floating point numbers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of <paramref name="x"/> plus <paramref name="y"/>.</returns>
		public static float op_Addition(float x, float y)
		{
			return x + y;
		}

		/// <summary>
		/// Performs subtraction of two floating point numbers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of <paramref name="x"/> minus <paramref name="y"/>.</returns>
		public static float op_Subtraction(float x, float y)
		{
			return x - y;
		}

		/// <summary>
		/// Performs multiplication of floating point numbers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of <paramref name="x"/> times <paramref name="y"/>.</returns>
		public static float op_Multiply(float x, float y)
		{
			return x * y;
		}

		/// <summary>
		/// Performs division of floating point numbers.
		/// </summary>
		/// <param name="x">The first value.</param>
		/// <param name="y">The second value.</param>
		/// <returns>The result of <paramref name="x"/> divided by <paramref name="y"/>.</returns>
		public static float op_Division(float x, float y)
		{
			// Floating-point division by zero does not throw; it gives infinity, or NaN when 0 is
			// divided by 0.
			return x / y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is greater than <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first floating point number.</param>
		/// <param name="y">The second floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is greater than <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThan(float x, float y)
		{
			return x > y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is greater than or equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first floating point number.</param>
		/// <param name="y">The second floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is greater than or equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThanOrEqual(float x, float y)
		{
			return x >= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is less than <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first floating point number.</param>
		/// <param name="y">The second floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is less than <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThan(float x, float y)
		{
			return x < y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is less than or equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first floating point number.</param>
		/// <param name="y">The second floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is less than or equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThanOrEqual(float x, float y)
		{
			return x <= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first floating point number.</param>
		/// <param name="y">The second floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Equality(float x, float y)
		{
			// Floating-point equality is exact, so values that differ only by rounding compare as
			// unequal, and NaN is never equal to anything, including itself.
			return x == y;
		}

		/// <summary>
		/// Determines whether <paramref name="x" /> is not equal to <paramref name="y" />.
		/// </summary>
		/// <param name="x">The first floating point number.</param>
		/// <param name="y">The second floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x" /> is not equal to <paramref name="y" />; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Inequality(float x, float y)
		{
			// Because NaN compares unequal to everything, this returns true when either operand is
			// NaN.
			return x != y;
		}

		#endregion Floating point operations

		#region Double precision floating point operations

		/// <summary>
		/// Adds the specified numbers.
		/// </summary>
		/// <param name="x">The first number.</param>
		/// <param name="y">The second number.</param>
		/// <returns>The result of <paramref name="x"/> plus <paramref name="y"/>.</returns>
		public static double op_Addition(double x, double y)
		{
			return x + y;
		}

		/// <summary>
		/// Subtracts the specified numbers.
		/// </summary>
		/// <param name="x">The first number.</param>
		/// <param name="y">The second number.</param>
		/// <returns>The result of <paramref name="x"/> minus <paramref name="y"/>.</returns>
		public static double op_Subtraction(double x, double y)
		{
			return x - y;
		}

		/// <summary>
		/// Multiplies the specified numbers.
		/// </summary>
		/// <param name="x">The first number.</param>
		/// <param name="y">The second number.</param>
		/// <returns>The result of <paramref name="x"/> times <paramref name="y"/>.</returns>
		public static double op_Multiply(double x, double y)
		{
			return x * y;
		}

		/// <summary>
		/// Performs a division of the specified numbers.
		/// </summary>
		/// <param name="x">The first number.</param>
		/// <param name="y">The second number.</param>
		/// <returns>The result of <paramref name="x"/> divided by <paramref name="y"/>.</returns>
		public static double op_Division(double x, double y)
		{
			// Like the float version, this gives infinity or NaN instead of throwing when dividing
			// by zero.
			return x / y;
		}

		/// <summary>
		/// Raises a number to a power y.
		/// </summary>
		/// <param name="x">The number to be raised to a power.</param>
		/// <param name="y">The power to raise the number to.</param>
		/// <returns>The result of raising <paramref name="x"/> to the <paramref name="y"/> power.</returns>
		public static double op_Exponential(double x, double y)
		{
			// Math.Pow follows IEEE rules, so for example Pow(-8, 1.0/3) is NaN, not -2.
			return Math.Pow(x, y);
		}

		/// <summary>
		/// Performs a unary negation operation on the specified value.
		/// </summary>
		/// <param name="x">The value to be negated.</param>
		/// <returns>The result of <paramref name="x"/> negated.</returns>
		public static double op_UnaryNegation(double x)
		{
			return -x;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is greater than <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first double-precision floating point number.</param>
		/// <param name="y">The second double-precision floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is greater than <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThan(double x, double y)
		{
			return x > y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is greater than or equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first double-precision floating point number.</param>
		/// <param name="y">The second double-precision floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is greater than or equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThanOrEqual(double x, double y)
		{
			return x >= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is less than <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first double-precision floating point number.</param>
		/// <param name="y">The second double-precision floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is less than <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThan(double x, double y)
		{
			return x < y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is less than or equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first double-precision floating point number.</param>
		/// <param name="y">The second double-precision floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is less than or equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThanOrEqual(double x, double y)
		{
			return x <= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first double-precision floating point number.</param>
		/// <param name="y">The second double-precision floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Equality(double x, double y)
		{
			// Equality is exact here too, so 0.1 + 0.2 == 0.3 is false.
			return x == y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is not equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first double-precision floating point number.</param>
		/// <param name="y">The second double-precision floating point number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is not equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Inequality(double x, double y)
		{
			return x != y;
		}

		#endregion Double precision floating point operations

		#region Decimal operations

		/// <summary>
		/// Adds the specified decimal numbers.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>The result of <paramref name="x"/> plus <paramref name="y"/>.</returns>
		public static decimal op_Addition(decimal x, decimal y)
		{
			// Decimal arithmetic throws OverflowException when a result is out of range instead of
			// wrapping around.
			return x + y;
		}

		/// <summary>
		/// Subtracts the specified decimal numbers.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>The result of <paramref name="x"/> minus <paramref name="y"/>.</returns>
		public static decimal op_Subtraction(decimal x, decimal y)
		{
			return x - y;
		}

		/// <summary>
		/// Multiplies the specified numbers.
		/// </summary>
		/// <param name="x">The first number.</param>
		/// <param name="y">The second number.</param>
		/// <returns>Result of <paramref name="x"/> times <paramref name="y"/>.</returns>
		public static decimal op_Multiply(decimal x, decimal y)
		{
			return x * y;
		}

		/// <summary>
		/// Divides the first number by the second.
		/// </summary>
		/// <param name="x">The first number.</param>
		/// <param name="y">The second number.</param>
		/// <returns>The result of <paramref name="x"/> divided by <paramref name="y"/>.</returns>
		public static decimal op_Division(decimal x, decimal y)
		{
			// Decimal division by zero throws DivideByZeroException, unlike the float and double
			// versions.
			return x / y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is greater than <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is greater than <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThan(decimal x, decimal y)
		{
			return x > y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is greater or equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is greater than or equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_GreaterThanOrEqual(decimal x, decimal y)
		{
			return x >= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is less than <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is less than <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThan(decimal x, decimal y)
		{
			return x < y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is less than or equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is less than or equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_LessThanOrEqual(decimal x, decimal y)
		{
			return x <= y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Equality(decimal x, decimal y)
		{
			return x == y;
		}

		/// <summary>
		/// Determines whether <paramref name="x"/> is not equal to <paramref name="y"/>.
		/// </summary>
		/// <param name="x">The first decimal number.</param>
		/// <param name="y">The second decimal number.</param>
		/// <returns>
		/// 	<c>true</c> if <paramref name="x"/> is not equal to <paramref name="y"/>; otherwise, <c>false</c>.
		/// </returns>
		public static bool op_Inequality(decimal x, decimal y)
		{
			return x != y;
		}

		#endregion Decimal operations
	}
}
