using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Melravik.Lexical.Grammar.StubGeneration
{
	/// <summary>
	/// Generates CodeDom statements for a list of <see cref="TypeStub"/> instances. Intended to be used when compiling grammars.
	/// </summary>
	internal class StubGenerator
	{
		public StubGenerator(Func<string, bool, Type> typeResolver)
		{
			// Every type reference is built through this resolver, so a generator without one
			// could not produce any code.
			ArgumentValidation.CheckNullArgument ("typeResolver", typeResolver);

			ImportedNamespaces = new List<string> ();
			ResolveType = typeResolver;
		}

		/// <summary>
		/// Gets the function that resolves type tags to .NET types.
		/// </summary>
		/// <value>The function that resolves type tags to .NET types.</value>
		public Func<string, bool, Type> ResolveType { get; private set; }

		/// <summary>
		/// Gets the list of namespaces imported by the target code.
		/// </summary>
		/// <value>The list of namespaces imported by the target code.</value>
		protected List<string> ImportedNamespaces { get; private set; }

		/// <summary>
		/// Adds a namespace to the list of namespaces imported by the target code.
		/// </summary>
		/// <param name="ns">The namespace to import in the target code.</param>
		public void ImportNamespace(string ns)
		{
			ArgumentValidation.CheckNullArgument ("ns", ns);

			ImportedNamespaces.Add (ns);
		}

		/// <summary>
		/// Gets a <see cref="CodeTypeReference"/> for the specified type tag.
		/// </summary>
		/// <param name="tag">The tag.</param>
		/// <returns>A CodeDOM type reference for the type corresponsing to the given type tag, if it created by this class (e.g. it is an alias for an existent type, it will be that type).</returns>
		public CodeTypeReference GetTypeReference(string tag)
		{
			ArgumentValidation.CheckNullArgument ("tag", tag);

			CodeTypeReference typeReference;
			// This returns null for tags that belong to types still to be generated; those tags
			// are then used as type names as they stand.
			Type resolvedType = ResolveType (tag, true);

			if (resolvedType != null)
			{
				// A type whose namespace has been imported is written by its short name and any
				// other type by its full name. For example, System.String is written as String
				// only when "System" was imported first.
				typeReference = new CodeTypeReference (ImportedNamespaces.Contains (resolvedType.Namespace)
				                                       	? resolvedType.Name
				                                       	: resolvedType.FullName);
			}
			else
			{
				typeReference = new CodeTypeReference (tag);
			}

			return typeReference;
		}

		/// <summary>
		/// Generates a property based on the specified property stub.
		/// </summary>
		/// <param name="propertyStub">The property stub.</param>
		/// <returns>A CodeDom property definition generated in accordance with the given property stub.</returns>
		public CodeMemberProperty GenerateProperty(PropertyStub propertyStub)
		{
			// No getter or setter body is emitted, so how this declaration is turned into source
			// depends on the code provider used.
			CodeMemberProperty property = new CodeMemberProperty();

			property.Name = propertyStub.Name;
			CodeTypeReference type = GetTypeReference(propertyStub.TypeTag);
			property.Type = type;
			property.HasGet = true;
			property.HasSet = true;

			return property;
		}

		/// <summary>
		/// Generates a type based based on the specified type stub.
		/// </summary>
		/// <param name="typeStub">The type stub.</param>
		/// <returns>The CodeDom type definition generated in accordance with the given type stub.</returns>
		public CodeTypeDeclaration GenerateType(TypeStub typeStub)
		{
			ArgumentValidation.CheckNullArgument ("typeStub", typeStub);

			CodeTypeDeclaration typeDeclaration = new CodeTypeDeclaration(typeStub.Tag);

			Dictionary<string, PropertyStub> propertyStubMap = new Dictionary<string, PropertyStub> ();

			foreach (PropertyStub propertyStub in typeStub.Properties)
			{
				// An explicit property stub with a duplicate name replaces the earlier one, since
				// the last one written wins.
				propertyStubMap[propertyStub.Name] = propertyStub;
			}

			// Generate constructors, and while we're doing that, generate missing properties.
			foreach (ConstructorStub constructorStub in typeStub.Constructors)
			{
				CodeConstructor constructor = new CodeConstructor();
				typeDeclaration.Members.Add(constructor);

				foreach (ConstructorParameterMapping parameter in constructorStub.ParameterMap)
				{
					CodeTypeReference parameterType = GetTypeReference(parameter.TypeTag);
					CodeParameterDeclarationExpression parameterDeclaration = new CodeParameterDeclarationExpression(parameterType, parameter.ParameterName);
					constructor.Parameters.Add(parameterDeclaration);

					// A property stub that was declared explicitly takes priority over the type
					// that a constructor parameter implies.
					if (!propertyStubMap.ContainsKey (parameter.PropertyName))
					{
						// if we required it in a constructor, we must need it as a property.
						propertyStubMap[parameter.PropertyName] = new PropertyStub(parameter.PropertyName, parameter.TypeTag);
					}
				}
			}

			// Properties come after all constructors, so the ones implied by constructor
			// parameters are already in the map. Dictionary order decides the order of the
			// members.
			foreach (PropertyStub propertyStub in propertyStubMap.Values)
			{
				CodeMemberProperty property = GenerateProperty(propertyStub);

				typeDeclaration.Members.Add(property);
			}

			return typeDeclaration;
		}
	}
}
