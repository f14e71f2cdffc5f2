using System;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using System.Diagnostics;
namespace Melravik.PeInspector.Reflection.Disassembly {
   internal class TypeStackTypeRefEntry : TypeStackEntry {
      private ModuleMemberReference _memberRef;
      public TypeStackTypeRefEntry( ModuleMemberReference memberRef ) {
         _memberRef = memberRef;
      }
      /// <summary>
      /// The type is loaded from the reference on every read, so a reference that cannot be loaded
      /// fails here rather than at construction.
      /// </summary>
      public override Type Type { get { return _memberRef.LoadType(); } }
      public override ModuleMemberReference TypeRef { get { return _memberRef; } }
   }
   internal class TypeStackTypeEntry : TypeStackEntry {
      private Type _type;
      public TypeStackTypeEntry( Type type ) {
         if( type == null )
            throw new ArgumentNullException( "type" );
         _type = type;
      }
      public override Type Type { get { return _type; } }
      /// <summary>
      /// A new reference is built on each read from the stored type; this entry keeps no reference
      /// of its own.
      /// </summary>
      public override ModuleMemberReference TypeRef { get { return new ModuleMemberReference( _type ); } }
   }
   public abstract class MsilMemberDependency : MsilDependency {
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private int _metadataToken;
      protected MsilMemberDependency( Module targetModule, int metadataToken, int offset ) : base( targetModule, offset ) {
         MetadataToken = metadataToken;
      }
      public int MetadataToken { get { return _metadataToken; } private set { _metadataToken = value; } }
      /// <summary>
      /// Gets the <see cref="MemberInfo"/> dependency of the IL instruction.
      /// </summary>
      public MemberInfo GetMemberDependency() {
         // Resolution goes through the module that holds the instruction, because the token only
         // has meaning in that module's metadata.
         return TargetModule.ResolveMember( MetadataToken );
      }
      /// <summary>
      /// Indicates if a <see cref="MemberInfo"/> object matches this <see cref="MsilMemberDependency"/> object.
      /// </summary>
      /// <param name="member">
      /// A <see cref="MemberInfo"/> that refers to the same member as this <see cref="MsilMemberDependency"/>.
      /// </param>
      /// <returns>
      /// True if <paramref name="member"/> matches this <see cref="MsilMemberDependency"/>. 
      /// Otherwise, false.
      /// </returns>
      public bool Matches( MemberInfo member ) {
         if( member == null )
            throw new ArgumentNullException( "member" );
         // Matching compares the owning module and the metadata token, because a token is only
         // unique within one module; two different members in different modules can share the same
         // token value.
         return TargetModule == member.Module && MetadataToken == member.MetadataToken;
      }
      /// <summary>
      /// Indicates if a <see cref="ModuleMemberReference"/> object matches this <see cref="MsilMemberDependency"/> object.
      /// </summary>
      /// <param name="member">
      /// A <see cref="ModuleMemberReference"/> that refers to the same member as this <see cref="MsilMemberDependency"/>.
      /// </param>
      /// <returns>
      /// True if <paramref name="member"/> matches this <see cref="MsilMemberDependency"/>. 
      /// Otherwise, false.
      /// </returns>
      public bool Matches( ModuleMemberReference member ) {
         // An empty reference is rejected as a null argument, since it has no module or token to
         // compare against.
         if( ModuleMemberReference.IsEmpty( member ) )
            throw new ArgumentNullException( "member" );
         return TargetModule == member.Module && MetadataToken == member.Token;
      }
   }
   internal class ArgumentListExpression : Melravik.Lexical.Expressions.Expression {
      public override string ToString() {
         return "<arglist>";
      }
      public override Melravik.Lexical.Expressions.ExpressionResult Evaluate( Melravik.Lexical.Expressions.ExpressionEvaluateContext context ) {
         // An argument list cannot be evaluated as an expression, so evaluation always throws.
         throw new NotSupportedException();
      }
   }
}
