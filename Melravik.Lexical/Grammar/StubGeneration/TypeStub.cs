using System.Collections.Generic;

namespace Melravik.Lexical.Grammar.StubGeneration
{
	/// <summary>
	/// Contains information necessary to create a CodeDom representation of a CLR type.
	/// </summary>
	/// <remarks>This class is used by the <see cref="StubGenerator"/> class to generate CodeDom statements to aid in generating CLR assemblies from complete grammar compilation contexts.</remarks>
	internal class TypeStub
	{
		#region Properties

		/// <summary>
		/// Gets the tag for the new type.
		/// </summary>
		/// <value>The tag for the new type.</value>
		public string Tag { get; private set; }

		/// <summary>
		/// Gets the properties to be generated.
		/// </summary>
		/// <value>The properties to be generated.</value>
		public List<PropertyStub> Properties { get; private set; }

		/// <summary>
		/// Gets the constructors to be generated.
		/// </summary>
		/// <value>The constructors to be generated.</value>
		public List<ConstructorStub> Constructors { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeStub"/> class.
		/// </summary>
		/// <param name="tag">The tag for the new type.</param>
		public TypeStub(string tag)
		{
			// The tag is used as the generated type's name, so it must not be null.
			ArgumentValidation.CheckNullArgument ("tag", tag);

			Tag = tag;
			// Both lists start out empty, so a stub with no members still produces an empty type
			// declaration.
			Properties = new List<PropertyStub> ();
			Constructors = new List<ConstructorStub> ();
		}

		#endregion
	}
}
