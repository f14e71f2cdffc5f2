namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// One level of a resource path: a name or a numeric id.
    /// </summary>
    public abstract class ResourcePathPart
    {
    }
}
