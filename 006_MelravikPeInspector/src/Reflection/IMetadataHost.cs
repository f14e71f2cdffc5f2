namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The host of the member detail pages and their graphs.
    /// </summary>
    internal interface IMetadataHost
    {
    }
}
