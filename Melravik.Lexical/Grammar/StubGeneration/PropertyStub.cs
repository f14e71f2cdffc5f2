namespace Melravik.Lexical.Grammar.StubGeneration
{
	/// <summary>
	/// Contains the information necessary to generate a CodeDom representation for a property.
	/// </summary>
	/// <remarks>This class is used by the <see cref="StubGenerator"/> class when generating type definitions for CodeDom blueprinting.</remarks>
	public class PropertyStub
	{
		/// <summary>
		/// Gets the name of the property.
		/// </summary>
		/// <value>The name of the property.</value>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the name of the type tag.
		/// </summary>
		/// <remarks>The type provided will be the type of the property.</remarks>
		/// <value>The name of the type tag.</value>
		public string TypeTag { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyStub"/> class.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="typeTag">The type tag for the type of the property.</param>
		public PropertyStub(string name, string typeTag)
		{
			// Both values are needed later to emit the member, so a null is rejected when the stub
			// is created.
			ArgumentValidation.CheckNullArgument ("name", name);
			ArgumentValidation.CheckNullArgument ("typeTag", typeTag);

			// The name is used as the key when properties are merged, so two stubs with the same
			// name turn into a single property.
			Name = name;
			TypeTag = typeTag;
		}
	}
}
