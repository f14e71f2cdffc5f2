/*
 * Reads custom attribute blobs from CLI metadata into the shape of reflection's
 * CustomAttributeData. Parse resolves the attribute constructor and then reads the blob in a fixed
 * order: a 16-bit prolog, one fixed argument per constructor parameter, a 16-bit named-argument
 * count, and that many named arguments. Fixed arguments go through ReadFixedArg, which sends
 * arrays to ReadArrayArg and single values to ReadValue. Object-typed values go through ReadObject
 * and ReadFieldOrPropType, which read the encoded type first and hand it back by ref or out. Every
 * reader advances one shared BitReader, so the calls must follow the blob's layout exactly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
	internal class CliCustomAttributeData : CustomAttributeData
	{
		public override ConstructorInfo Constructor
		{
			get
			{
				return _constructor;
			}
		}

		public override IList<CustomAttributeTypedArgument> ConstructorArguments
		{
			get
			{
				return _constructorArguments;
			}
		}

		public override IList<CustomAttributeNamedArgument> NamedArguments
		{
			get
			{
				return _namedArguments;
			}
		}
		
		ConstructorInfo _constructor;
		IList<CustomAttributeTypedArgument> _constructorArguments;
		IList<CustomAttributeNamedArgument> _namedArguments;

		static CustomAttributeNamedArgument ReadNamedArg(BitReader reader, Type attributeType, CliModule module)
		{
			// The first byte says whether a property or a field is named; it is checked in the
			// switch below.
			var kind = reader.ReadByte();
			var typeKind = (SignatureElementType) reader.ReadByte();

			// An array names its element type next (II.23.3 FieldOrPropType), which may be an enum.
			if (typeKind == SignatureElementType.SzArray)
				typeKind = (SignatureElementType) reader.ReadByte();

			// Reading the enum's type name moves the reader past it. The value's type comes from
			// the member found below, not from these bytes.
			if (typeKind == SignatureElementType.Enum)
			{
				var fullTypeName = reader.ReadSerString();
			}

			Type type;

			var memberName = reader.ReadSerString();
			MemberInfo member;

			// A property or a field is named here. Any other byte throws.
			switch (kind)
			{
				case (byte)SignatureElementType.Property:
					{
						// Non-public and public instance members are both searched. The argument
						// is then read by the member's declared type.
						var property = attributeType.GetProperty(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
						member = property;
						type = property.PropertyType;
					}
					break;

				case (byte)SignatureElementType.Field:
					{
						var field = attributeType.GetField(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
						member = field;
						type = field.FieldType;
					}
					break;

				default:
					throw new MalformedSignatureException(null, 0);
			}

			var argument = ReadFixedArg(reader, type, module);
			return new CustomAttributeNamedArgument(member, argument);
		}

		/// <summary>
		/// For object-typed values, ReadValue may replace argumentType through ref, so the returned
		/// argument carries the boxed value's real type rather than object.
		/// </summary>
		static CustomAttributeTypedArgument ReadFixedArg(BitReader reader, Type argumentType, CliModule module)
		{
			object value;

			if (argumentType.IsArray)
				value = ReadArrayArg(reader, argumentType.GetElementType(), module);
			else
				value = ReadValue(reader, ref argumentType, module);

			return new CustomAttributeTypedArgument(argumentType, value);
		}

		/// <summary>
		/// Returns the elements as a read-only list of typed arguments, as runtime reflection does;
		/// an array of the element type cannot be made when that type is read from metadata.
		/// </summary>
		static ReadOnlyCollection<CustomAttributeTypedArgument> ReadArrayArg(BitReader reader, Type elementType, CliModule module)
		{
			// A count of uint.MaxValue encodes a null array rather than an empty one.
			var count = reader.ReadUInt32();

			if (count == uint.MaxValue)
				return null;

			// Every encoded element occupies at least one byte of the blob.
			if (count > reader.Data.Length - reader.Position)
				throw new MalformedSignatureException(reader.Data, reader.Position);

			var result = new CustomAttributeTypedArgument[count];

			for (var i = 0; i < count; i++)
			{
				// A fresh copy is passed for each element because ReadValue can overwrite it. In
				// an object[] holding an int and a string, each element keeps its own type.
				var expectedType = elementType;
				var value = ReadValue(reader, ref expectedType, module);
				result[i] = new CustomAttributeTypedArgument(expectedType, value);
			}

			return Array.AsReadOnly(result);
		}

		static object ReadValue(BitReader reader, ref Type valueType, CliModule module)
		{
			// An enum is read as its underlying integer type, but valueType is left as the enum so
			// the typed argument still reports the enum.
			var type = valueType.IsEnum ? valueType.GetEnumUnderlyingType() : valueType;

			if (MemberEqualityComparer.Equal(type, SystemTypes.Type))
				return ReadType(reader, module);
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Boolean))
				return reader.ReadByte() != 0;
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Char))
				return (char) reader.ReadUInt16();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Single))
				return reader.ReadSingle();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Double))
				return reader.ReadDouble();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Byte))
				return reader.ReadByte();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.SByte))
				return reader.ReadSByte();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Int16))
				return reader.ReadInt16();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.UInt16))
				return reader.ReadUInt16();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Int32))
				return reader.ReadInt32();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.UInt32))
				return reader.ReadUInt32();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Int64))
				return reader.ReadInt64();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.UInt64))
				return reader.ReadUInt64();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.String))
				return reader.ReadSerString();
			else if (MemberEqualityComparer.Equal(type, SystemTypes.Object))
				return ReadObject(reader, module, out valueType);

			// Any type not matched above, such as a struct or class other than Type, String or
			// Object, is not readable here.
			throw new NotSupportedException();
		}

		static Type ReadType(BitReader reader, CliModule module)
		{
			var name = reader.ReadSerString();
			// The name is looked up in this module first without throwing. Only then is it tried
			// in the assembly's load context, and the result may be null.
			var retVal = module.GetType(name, false, false);
			if (retVal == null)
				retVal = module.CliAssembly.LoadContext.GetType(name);
			return retVal;
		}

		/// <summary>
		/// Decodes the type tag that precedes a boxed value. An SzArray tag recurses once for its
		/// element type, so a tag pair of SzArray then String yields string[].
		/// </summary>
		static Type ReadFieldOrPropType(BitReader reader, CliModule module)
		{
			var elementType = (SignatureElementType) reader.ReadByte();
			Type type;

			if (elementType == SignatureElementType.SzArray)
			{
				var elementTypeType = ReadFieldOrPropType(reader, module);
				type = elementTypeType.MakeArrayType();
			}
			else if (elementType == SignatureElementType.Enum)
			{
				type = ReadType(reader, module);
			}
			else if (elementType == SignatureElementType.String)
			{
				type = SystemTypes.String;
			}
			else if (elementType == SignatureElementType.Boxed)
			{
				// A boxed value (an object argument) names its own type before the value.
				type = SystemTypes.Object;
			}
			else if (elementType == SignatureElementType.Type)
			{
				type = SystemTypes.Type;
			}
			else if (elementType >= SignatureElementType.Boolean && elementType <= SignatureElementType.Double)
			{
				type = Signatures.PrimitiveTypeSpec.GetSystemType(elementType);
			}
			else
			{
				throw new MalformedSignatureException(reader.Data, reader.Position);
			}

			return type;
		}

		/// <summary>
		/// The type read from the blob is returned through the out parameter, so the caller's typed
		/// argument shows the actual type instead of object.
		/// </summary>
		static object ReadObject(BitReader reader, CliModule module, out Type type)
		{
			type = ReadFieldOrPropType(reader, module);
			// A boxed array yields a read-only collection of typed arguments, the same as a
			// declared array parameter.
			if (type.IsArray)
				return ReadArrayArg(reader, type.GetElementType(), module);
			var result = ReadValue(reader, ref type, module);
			return result;
		}

		/// <summary>
		/// Returns null when the constructor cannot be resolved (its assembly is missing, so the
		/// reference stays an unresolved method); the other attributes of the member still read.
		/// </summary>
		internal static CliCustomAttributeData Parse(CliModule module, Tables.CustomAttributeRow customAttributeRow)
		{
			var constructor = module.ResolveMethod(customAttributeRow.Type.Token) as ConstructorInfo;
			if (constructor == null)
				return null;
			// A null blob means the attribute was applied with no arguments. The attribute is
			// still returned, with empty argument lists.
			var blob = module.Metadata.GetBlob(customAttributeRow.Value);

			if (blob == null)
				return new CliCustomAttributeData(constructor);
			var parameters = constructor.GetParameters();
			var reader = new BitReader(blob);
			// The prolog is read only to advance past it; its value is not checked.
			var prolog = reader.ReadUInt16();
			var constructorArguments = new CustomAttributeTypedArgument[parameters.Length];

			// Each constructor parameter's declared type decides how its bytes are decoded, so
			// parameters must be read in declaration order.
			for (var i = 0; i < parameters.Length; i++)
			{
				var parameter = parameters[i];
				var argument = ReadFixedArg(reader, parameter.ParameterType, module);
				constructorArguments[i] = argument;
			}

			var namedArgumentCount = reader.ReadUInt16();
			var namedArguments = new CustomAttributeNamedArgument[namedArgumentCount];

			for (var i = 0; i < namedArgumentCount; i++)
			{
				// Named members are looked up on the constructor's declaring type, which is the
				// attribute class itself.
				var namedArgument = ReadNamedArg(reader, constructor.DeclaringType, module);
				namedArguments[i] = namedArgument;
			}

			var retVal = new CliCustomAttributeData(constructor, constructorArguments, namedArguments);
			return retVal;
		}

		/// <summary>
		/// Null lists are replaced with empty arrays, so ConstructorArguments and NamedArguments
		/// never return null.
		/// </summary>
		internal CliCustomAttributeData(ConstructorInfo constructor, IList<CustomAttributeTypedArgument> constructorArguments = null, IList<CustomAttributeNamedArgument> namedArguments = null)
		{
			_constructor = constructor;

			if (constructorArguments == null)
				constructorArguments = new CustomAttributeTypedArgument[0];
			_constructorArguments = constructorArguments;

			if (namedArguments == null)
				namedArguments = new CustomAttributeNamedArgument[0];
			_namedArguments = namedArguments;
		}
	}
}
