using System;

namespace Melravik.Mirror.CliMetadata
{
  /// <summary>
  /// Used to mark properties that hold CLI metadata fields.
  /// </summary>  
  [AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
    "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification="Documented")]
  public class MetadataFieldAttribute : Attribute {
  }
}
