namespace Melravik.Environment.Infrastructure
{
    /// <summary>
    /// Something that is scheduled by priority; a higher value runs first.
    /// </summary>
    public interface IHavePriority
    {
        int Priority { get; }
    }
}
