/*
 * Models a synthetic pointer type over an element type and maps it to a runtime pointer type.
 */
using System;

namespace Melravik.Mirror.CliMetadata {
	internal class CliPointerType : CliSyntheticType {
		private Type _elementType;

		internal CliPointerType(CliMemberBasicInfo basicInfo, Type elementType)
			: base(basicInfo, elementType) {
			_elementType = elementType;
		}

		public override String Name
		{
			get
			{
				return _elementType.Name + "*";
			}
		}

		protected override bool IsPointerImpl() {
			return true;
		}

		public override Type Reflect() {
            // The element type is reflected first, so the pointer is built from its runtime
            // counterpart.
            return CliReflector.Reflect(_elementType).MakePointerType();
        }
    }
}
