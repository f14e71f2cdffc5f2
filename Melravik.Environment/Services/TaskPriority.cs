namespace Melravik.Environment.Services
{
    /// <summary>
    /// A higher priority runs first.
    /// </summary>
    public enum TaskPriority
    {
        Lowest,
        Low,
        Default,
        High,
        Highest
    }
}
