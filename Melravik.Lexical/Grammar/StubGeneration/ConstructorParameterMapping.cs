namespace Melravik.Lexical.Grammar.StubGeneration
{
	/// <summary>
	/// Maps a constructor parameter of a generated type to the property it initializes.
	/// </summary>
	internal class ConstructorParameterMapping
	{
		/// <summary>
		/// Gets the name of the constructor parameter.
		/// </summary>
		/// <value>The name of the constructor parameter.</value>
		public string ParameterName { get; private set; }

		/// <summary>
		/// Gets the type tag for the type of the parameter.
		/// </summary>
		/// <value>The type tag for the type of the parameter.</value>
		public string TypeTag { get; private set; }

		/// <summary>
		/// Gets the name of the property that the parameter initializes.
		/// </summary>
		/// <value>The name of the property that the parameter initializes.</value>
		public string PropertyName { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConstructorParameterMapping"/> class.
		/// </summary>
		/// <param name="parameterName">The name of the constructor parameter.</param>
		/// <param name="typeTag">The type tag for the type of the parameter.</param>
		/// <param name="propertyName">The name of the property that the parameter initializes.</param>
		public ConstructorParameterMapping(string parameterName, string typeTag, string propertyName)
		{
			// All three values are needed to emit a parameter and its backing property, so each is
			// checked for null here instead of later during code generation.
			ArgumentValidation.CheckNullArgument ("parameterName", parameterName);
			ArgumentValidation.CheckNullArgument ("typeTag", typeTag);
			ArgumentValidation.CheckNullArgument ("propertyName", propertyName);

			ParameterName = parameterName;
			TypeTag = typeTag;
			PropertyName = propertyName;
		}
	}
}
