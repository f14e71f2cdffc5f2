using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Signatures
{
  /// <summary>
  /// Describes the metadata of Method Definitions.
  /// </summary>
  public class MethodDefSignature : Signature
  {
    /// <summary>
    /// Flags of the signature.
    /// </summary>
    public SignatureFlags flags;
    
    /// <summary>
    /// Number of generic parameters of the method.
    /// </summary>
    public int genericParameterCount;
    
    /// <summary>
    /// Return type of the method.
    /// </summary>
    public ReturnType returnType;
    
    /// <summary>
    /// Represents the parameters to a method.
    /// </summary>
    public Param[] parameters;
    
    /// <summary>
    /// Start index (zero based) into parameters if 
    /// <see cref="flags"/> has <see cref="SignatureFlags.VarArg"/>.
    /// </summary>
    public int? varArgStartIndex;

    /// <summary>
    /// Internal constructor: instances come from signature parsing within this assembly, which
    /// fills the public fields.
    /// </summary>
    internal MethodDefSignature() {
    }
    
    /// <summary>
    /// Determines if this instance has a return value.
    /// </summary>
    /// <returns>True if the return type is known and not void.</returns>    
    public bool HasReturnValue ()
    {
      // A null return type counts as no return value, and so does a primitive void; any
      // non-primitive type spec counts as a return value.
      return returnType != null && 
        (!(returnType.type is PrimitiveTypeSpec) ||
        ((PrimitiveTypeSpec)returnType.type).elementType != SignatureElementType.Void);
    }

    /// <summary>
    /// Determines weather the specified method is an exact match
    /// to an instance of <see cref="MethodDefSignature"/>
    /// </summary>
    /// <param name="method">Method to compare.</param>
    /// <param name="module">Owning module for type resolution.</param>
    /// <param name="genericTypeArguments">Generic type arguments.</param>
    /// <param name="genericMethodArguments">Generic method arguments.</param>
    /// <returns>True if the match is exact.</returns>    
    public bool Matches (MethodBase method,
      Module module, Type[] genericTypeArguments, Type[] genericMethodArguments)
    {
      if(method == null) throw new ArgumentNullException("method");      

      ParameterInfo[] parameters = method.GetParameters();
      
      // Parameters are compared by position, so counts must agree before indexing both arrays in
      // step.
      if(this.parameters.Length != parameters.Length)
        return false;
      
      // The first parameter that does not match ends the comparison with false.
      for (int index = 0; index < parameters.Length; 
        index = unchecked (index + 1)) 
      {        
        Param pd = this.parameters[index];
        ParameterInfo p = parameters[index];
        
        if (!pd.Matches (p, module,
          genericTypeArguments, genericMethodArguments)) {
          return false;
        }
      }

      MethodInfo minfo = method as MethodInfo;      
      
      // Constructors are not MethodInfo instances, so their return side is not checked.
      if(minfo != null) {
        ParameterInfo returnParameter = minfo.ReturnParameter;
          
        // When a return value is expected, the return parameter must be present and of the
        // signature's return type.
        if (this.HasReturnValue ()) {
          if (returnParameter == null || !this.returnType.Matches (returnParameter,
            module, genericTypeArguments, genericMethodArguments)) {
            return false;
          }
        }
        else {
          // When no return value is expected, a reflected method matches only if its return
          // parameter is absent or of type void.
          if (returnParameter != null && 
            !MemberEqualityComparer.Equal (
              returnParameter.ParameterType, SystemTypes.Void)) {
              return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Determines weather this instance is a match to the specified object.
    /// </summary>
    /// <param name="ownerModule">Owning module of instance.</param>
    /// <param name="other">Other signature to match to.</param>
    /// <param name="otherModule">Owning module of other signature.</param>
    /// <returns>True if the match is exact.</returns>
    public bool Matches (Module ownerModule, MethodDefSignature other,
      Module otherModule)
    {
      if (ownerModule == null) throw new ArgumentNullException("ownerModule");
      if (other == null) throw new ArgumentNullException("other");
      if (otherModule == null) throw new ArgumentNullException("otherModule");
      
      Param[] parameters = other.parameters;

      // Parameter counts are compared first, so differing arity fails before the return types are
      // resolved.
      if(this.parameters.Length != parameters.Length)
        return false;
      
      if (returnType != null && other.returnType != null) {
        if (!returnType.Matches (ownerModule, other.returnType, otherModule)) {
          return false;
        }
      }
      else {
        // Reached when at least one return type is null, so a signature without a known return
        // type never matches, even when the other signature also lacks one.
        if (returnType == null || other.returnType == null) {
          return false;
        }
      }

      for (int index = 0; index < parameters.Length; 
        index = unchecked (index + 1)) 
      {        
        Param pd = this.parameters[index];
        Param p = parameters[index];
        
        if (!pd.Matches (ownerModule, p, otherModule)) {
          return false;
        }
      }
      
      return true;
    }
  }
}
