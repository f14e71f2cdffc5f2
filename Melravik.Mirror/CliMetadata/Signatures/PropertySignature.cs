namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// The signature of a property (PROPERTY, II.23.2.5): whether it has a this, its type and the
    /// types of its index parameters.
    /// </summary>
    public class PropertySignature : Signature
    {
        public PropertySignature(bool hasThis, Param propertyType, Param[] parameters)
        {
            this.HasThis = hasThis;
            this.PropertyType = propertyType;
            this.Parameters = parameters;
        }

        public bool HasThis { get; private set; }

        public Param PropertyType { get; private set; }

        public Param[] Parameters { get; private set; }
    }
}
