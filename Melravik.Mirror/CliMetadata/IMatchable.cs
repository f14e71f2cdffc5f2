namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An object that can tell whether another object stands for the same metadata item.
    /// </summary>
    internal interface IMatchable
    {
        bool Matches(object obj);
    }
}
