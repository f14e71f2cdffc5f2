/*
 * Wraps a method-definition row as a MethodInfo. Its generic parameters are queried from the
 * module once, in the constructor, and kept for the object's lifetime. The return type is resolved
 * from the signature on each read, using the declaring type's and the method's own generic
 * arguments.
 */
using System;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Tables;

namespace Melravik.Mirror.CliMetadata
{
	internal class CliMethodInfo : CliImplementedMethodInfo
	{
		private readonly Type[] _genericParams;

		public CliMethodInfo(MethodDefRow methodDefRow, CliMemberBasicInfo basicInfo, string name)
			: base(
				basicInfo, name, methodDefRow)
		{
			// Runs after the base constructor, so basicInfo is already available when the module
			// is queried with this instance.
			_genericParams = LoadGenericParams();
		}

		public override bool HasReturnValue
		{
			get
			{
				var signature = GetSignature();
				return !signature.returnType.IsVoid;
			}
		}

		public override Type ReturnType
		{
			get
			{
				var signature = GetSignature();
				// Stays null when there is no declaring type, leaving only the method's own
				// generic arguments for the resolver.
				Type[] ownerArgs = null;
				if (DeclaringType != null)
					ownerArgs = DeclaringType.GetGenericArguments();
				var methodArgs = GetGenericArguments();

				var retType = signature.returnType.ResolveType(basicInfo.module, true, ownerArgs, methodArgs);

				return retType;
			}
		}

		private Type[] LoadGenericParams()
		{
			return basicInfo.module.QueryGenericParams(this);
		}

		public override Type[] GetGenericArguments()
		{
			return _genericParams;
		}

		public override bool ContainsGenericParameters
		{
			get { return _genericParams.Length != 0; }
		}

		/// <summary>
		/// All three generic flags reduce to one test: with two type parameters each reads true,
		/// and with none each reads false.
		/// </summary>
		public override bool IsGenericMethod
		{
			get { return IsGenericMethodDefinition; }
		}

		public override bool IsGenericMethodDefinition
		{
			get { return ContainsGenericParameters; }
		}

		private void ValidateGenericArgument(Type argumentType, Type parameterType)
		{
			if (argumentType == null)
				throw new ArgumentNullException("argumentType");
			if (parameterType == null)
				throw new ArgumentNullException("parameterType");

			var genericParamAttrs = parameterType.GenericParameterAttributes;
			var isConstraintViolated =
				(genericParamAttrs.HasFlag(GenericParameterAttributes.ReferenceTypeConstraint) && !argumentType.IsClass) ||
				(genericParamAttrs.HasFlag(GenericParameterAttributes.NotNullableValueTypeConstraint) &&
				 !argumentType.IsValueType);

			if (isConstraintViolated)
				throw new ArgumentException("Invalid generic type argument");
		}

		public override MethodInfo MakeGenericMethod(params Type[] typeArguments)
		{
			var genericParams = GetGenericArguments();

			// Only the count is checked. For two type parameters, passing one type throws, while
			// passing two returns a new generic-method wrapper around this definition.
			if (typeArguments.Length != genericParams.Length)
				throw new ArgumentException("Incorrect number of type arguments");

			var genericMethodInfo = new CliGenericMethodInfo(basicInfo, this, Name, typeArguments);

			return genericMethodInfo;
		}
	}
}
