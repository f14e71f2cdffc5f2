/*
 * Describes an array type built from an element type and a rank, for metadata that has no row of
 * its own for it. Name, rank, attributes and base type are computed from the element type and
 * rank. LoadDeclaredMethods supplies synthetic constructors and Get, Set, Address and GetValue
 * accessors as internal calls, whose Int32 index parameters are numbered from 1. Reflect turns the
 * description into a runtime array type.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    class CliArrayType : CliSyntheticType
    {
        /// <summary>
        /// Number of dimensions; both Name and Reflect treat 1 as a single-dimension vector.
        /// </summary>
        int _rank;

        internal CliArrayType(CliMemberBasicInfo basicInfo, Type elementType, int rank = 1)
            : base(basicInfo, elementType)
        {
            _rank = rank;
        }

        protected override TypeAttributes GetAttributeFlagsImpl()
        {
            // The same flags are reported for every array, whatever the visibility of the element
            // type.
            return TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Serializable;
        }

        protected override bool IsArrayImpl()
        {
            return true;
        }

        public override string Name
        {
            get 
            {
                // Rank 1 gives "Int32[]"; otherwise rank - 1 commas are inserted, so rank 3 gives
                // "Int32[,,]".
                if (_rank == 1)
                    return GetElementType().Name + "[]";
                else
                    return GetElementType().Name + "[" + new string(',', _rank - 1) + "]";
            }
        }

        public override int GetArrayRank()
        {
            return _rank;
        }

        public override Type BaseType
        {
            get { return SystemTypes.Array; }
        }

        /// <summary>
        /// Constructor taking one length per dimension; parameters are numbered from 1, as for the
        /// other synthetic methods.
        /// </summary>
        ConstructorInfo CreateConstructor1()
        {
            CliParameterInfo[] parameters = new CliParameterInfo[_rank];
            for (int i = 0; i < _rank; i++)
            {
                var param = new CliParameterInfo(basicInfo, "num", ParameterAttributes.None, i + 1, Signatures.Param.Int32Param, CliModule.CliAssembly.LoadContext.GetType(TypeCode.Int32));
                parameters[i] = param;
            }

            var ctor = new CliSyntheticConstructorInfo(basicInfo.module, this, ".ctor",
                MethodAttributes.Public, MethodImplAttributes.InternalCall, parameters);
            return ctor;
        }

        ConstructorInfo CreateConstructor2()
        {
            // Two Int32 parameters per dimension, so rank 2 gives four parameters numbered 1 to 4,
            // all named "num".
            CliParameterInfo[] parameters = new CliParameterInfo[_rank * 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                var param = new CliParameterInfo(basicInfo, "num", ParameterAttributes.None, i + 1, Signatures.Param.Int32Param, CliModule.CliAssembly.LoadContext.GetType(TypeCode.Int32));
                parameters[i] = param;
            }

            var ctor = new CliSyntheticConstructorInfo(basicInfo.module, this, ".ctor",
                MethodAttributes.Public, MethodImplAttributes.InternalCall, parameters);
            return ctor;
        }

        MethodInfo CreateGetAccessorMethod(string methodName, Type returnType, int indexCount)
        {
            var parameters = new CliParameterInfo[indexCount];
            // The return value is described by a parameter at position 0 with an empty name and a
            // default signature entry.
            var returnParameter = new CliParameterInfo(basicInfo, string.Empty, (ParameterAttributes)0, 0, new Signatures.Param(), returnType);
            for (int i = 0; i < indexCount; i++)
            {
                var param = new CliParameterInfo(basicInfo, "index" + i, ParameterAttributes.None, i + 1, Signatures.Param.Int32Param, CliModule.CliAssembly.LoadContext.GetType(TypeCode.Int32));
                parameters[i] = param;
            }

            // Each accessor gets its own basic info marked as a MethodDef, with this array type as
            // both declaring and reflected type.
            var method = new CliSyntheticMethodInfo(new CliMemberBasicInfo(basicInfo.module, (uint)MetadataTokenType.MethodDef) { declaringType = this, reflectedType = this }, methodName, parameters, returnParameter,
                MethodAttributes.Public, MethodImplAttributes.InternalCall);
            return method;
        }

        MethodInfo CreateGetMethod()
        {
            return CreateGetAccessorMethod("Get", GetElementType(), _rank);
        }

        MethodInfo CreateAddressMethod()
        {
            // The return type is a by-ref to the element type, e.g. Int32& for an Int32 array.
            return CreateGetAccessorMethod("Address", GetElementType().MakeByRefType(), _rank);
        }

        MethodInfo CreateSetMethod()
        {
            // The rank indices come first and the value last, so for rank 2 the value is parameter
            // 3 in slot 2; Set has no return parameter.
            CliParameterInfo[] parameters = new CliParameterInfo[_rank + 1];
            CliParameterInfo parameter;
            for (int i = 0; i < _rank; i++)
            {
                parameter = new CliParameterInfo(basicInfo, "num", ParameterAttributes.None, i + 1, Signatures.Param.Int32Param, CliModule.CliAssembly.LoadContext.GetType(TypeCode.Int32));
                parameters[i] = parameter;
            }
            parameter = new CliParameterInfo(basicInfo, "value", (ParameterAttributes)0, _rank + 1, new Signatures.Param(), GetElementType());
            parameters[_rank] = parameter;

            var method = new CliSyntheticMethodInfo(new CliMemberBasicInfo(basicInfo.module, (uint)MetadataTokenType.MethodDef) { declaringType = this, reflectedType = this }, "Set", parameters, null/*return parameter*/,
                MethodAttributes.Public, MethodImplAttributes.InternalCall);
            return method;
        }

        protected override MethodBase[] LoadDeclaredMethods()
        {
            // GetValue overloads for one, two and three indices are added whatever the rank, each
            // returning Object.
            return new MethodBase[]
            {
                CreateSetMethod(),
                CreateAddressMethod(),
                CreateGetMethod(),
                CreateGetAccessorMethod("GetValue", SystemTypes.Object, 1),
                CreateGetAccessorMethod("GetValue", SystemTypes.Object, 2),
                CreateGetAccessorMethod("GetValue", SystemTypes.Object, 3),
                CreateConstructor1(), CreateConstructor2()
            };
        }

        public override Type Reflect()
        {
            // Rank 1 uses MakeArrayType() because MakeArrayType(1) would yield a multidimensional
            // array of rank 1 rather than a vector.
            if (_rank == 1)
                return GetElementType().MakeArrayType();
            else
                return GetElementType().MakeArrayType(_rank);
        }
    }
}
