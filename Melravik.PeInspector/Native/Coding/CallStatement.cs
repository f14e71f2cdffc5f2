using System;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Native.Coding
{
	/// <summary>
	/// A call of the procedure at the target, such as "call 4198400" for a direct call.
	/// </summary>
	public class CallStatement : Statement
	{
		public CallStatement(Expression target)
		{
			this.Target = target;
		}

		public Expression Target { get; private set; }

		public override string ToString()
		{
			return String.Format("call {0}", this.Target);
		}

		/// <summary>
		/// Performs no checks.
		/// </summary>
		protected override void ValidateCore(CodingContext context)
		{
			return;
		}
	}
}
