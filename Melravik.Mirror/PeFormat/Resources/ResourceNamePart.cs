namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// A path level given by name.
    /// </summary>
    public class ResourceNamePart : ResourcePathPart
    {
        public ResourceNamePart(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
