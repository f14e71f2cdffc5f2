using System;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Melravik.Lexical.Grammar
{
	/// <summary>
	/// Resolves short type names against one assembly and one namespace.
	/// </summary>
	public class GrammarScope
	{
		#region Methods
		/// <summary>
		/// Initializes a scope from a type.
		/// </summary>
		/// <param name="type">The <see cref="Type"/> to use to derive a <see cref="GrammarScope"/>.</param>
		/// <returns>The initialized <see cref="GrammarScope"/>.</returns>
		public static GrammarScope Containing(Type type)
		{
			ArgumentValidation.CheckNullArgument("type", type);

			// A type in the global namespace has a null Namespace, which the constructor rejects.
			return new GrammarScope(type.Assembly, type.Namespace);
		}
		/// <summary>
		/// Gets a <see cref="Type"/> by name.
		/// </summary>
		/// <param name="name">The fully-qualified name, including nested type names not equal to the namespace, of the <see cref="Type"/> to get.</param>
		/// <param name="throwOnError"><see langword="true"/> to throw an exception if the <see cref="Type"/> is not found, <see langword="false"/> to return <see langword="null"/> in that case.</param>
		/// <returns>The <see cref="Type"/> from <see cref="Assembly"/> that has the <paramref name="name"/> given.</returns>
		public Type GetType(string name, bool throwOnError)
		{
			// Always prefixes the namespace, so passing a fully qualified name doubles it. With
			// Namespace "A.B" and name "C", the lookup is "A.B.C". Nested types need '+', as in
			// "Outer+Inner".
			string qualifiedName = string.Format("{0}.{1}", this.Namespace, name);
			// With throwOnError false, a type that is not found gives null.
			Type type = this.Assembly.GetType(qualifiedName, throwOnError);
			return type;
		}
		#endregion

		#region Construction
		/// <summary>
		/// Constructs a new <see cref="GrammarScope"/>.
		/// </summary>
		public GrammarScope(Assembly assembly, string ns)
		{
			ArgumentValidation.CheckNullArgument("assembly", assembly);
			// An empty namespace passes this check, and GetType then looks up ".Name".
			ArgumentValidation.CheckNullArgument("ns", ns);

			this.Assembly = assembly;
			this.Namespace = ns;
		}
		#endregion

		#region Fields
		/// <summary>
		/// Value of property <see cref="Assembly"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Assembly FAssembly;
		/// <summary>
		/// Value of property <see cref="Namespace"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string FNamespace;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the <see cref="Assembly"/> in which types in this scope are defined.
		/// </summary>
		public Assembly Assembly
		{
			get { return FAssembly; }
			private set { FAssembly = value; }
		}
		/// <summary>
		/// Gets a <see cref="String"/> representing the namespace encompassing types in this scope.
		/// </summary>
		public string Namespace
		{
			get { return FNamespace; }
			private set { FNamespace = value; }
		}
		#endregion
	}
}
