/*
 * Describes a method known only from its definition signature, with no resolved runtime method
 * behind it. Parameters are built from the signature and named by position. Attributes are
 * inferred: always public, and static when the signature lacks the HasThis flag.
 */
using System;
using System.Reflection;
using Melravik.Mirror.CliMetadata.Signatures;

namespace Melravik.Mirror.CliMetadata {
	internal class CliUnresolvedMethodInfo : CliMethodInfoBase {
		private MethodDefSignature _signature;
		private String _name;
		
		public CliUnresolvedMethodInfo(CliMemberBasicInfo basicInfo, MethodDefSignature signature, String name)
			: base(basicInfo, name) 
		{
            if ( signature == null ) throw new ArgumentNullException( "signature" );

			_signature = signature;
			_name = name;
		}

        protected override System.Reflection.ParameterInfo[] LoadParameters( out System.Reflection.ParameterInfo returnParameter ) {
            System.Reflection.ParameterInfo[] infos = new System.Reflection.ParameterInfo[_signature.parameters.Length];

            for ( int i = 0; i < infos.Length; i++ ) {
                Param param = _signature.parameters[i];
                // Each parameter is named arg plus its zero-based index, but its position starts
                // at one because position zero is used by the return parameter; for a
                // two-parameter signature this yields arg0 at position 1 and arg1 at position 2.
                infos[i] = new CliParameterInfo( basicInfo, "arg" + i, System.Reflection.ParameterAttributes.None, i + 1, param, null ) { owner = this };
            }

            // The return parameter comes from the signature too, unless the method returns nothing.
            returnParameter = _signature.returnType.IsVoid ? null : new CliParameterInfo( basicInfo, string.Empty, System.Reflection.ParameterAttributes.None, 0, _signature.returnType, null ) { owner = this };
            return infos;
        }

		public override MethodAttributes Attributes
		{
			get
			{
				MethodAttributes attributes = MethodAttributes.PrivateScope;
				// Without HasThis the method takes no instance, so it is reported as static.
				if (!_signature.flags.HasFlag(SignatureFlags.HasThis))
					attributes |= MethodAttributes.Static;

				attributes |= MethodAttributes.Public;

				return attributes;
			}
		}

		public override System.Reflection.MethodImplAttributes GetMethodImplementationFlags() {
			return MethodImplAttributes.IL | MethodImplAttributes.Managed;
		}
	}
}
