/*
 * Describes the by-reference form of an element type, named with a trailing "&" as in "Int32&".
 * Reflect maps it to a runtime type by reflecting the element type through CliReflector and
 * applying MakeByRefType.
 */
using System;

namespace Melravik.Mirror.CliMetadata
{
    class CliByRefType : CliSyntheticType
    {
        Type _elementType;

        internal CliByRefType(CliMemberBasicInfo basicInfo, Type elementType)
            : base(basicInfo, elementType)
        {
            _elementType = elementType;
        }

        public override string Name
        {
            get { return _elementType.Name + "&"; }
        }

        protected override bool IsByRefImpl()
        {
            return true;
        }

        public override Type Reflect()
        {
            return CliReflector.Reflect(_elementType).MakeByRefType();
        }
    }
}
