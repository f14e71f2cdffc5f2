namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// An object that can tell whether another <typeparamref name="T"/> stands for the same
    /// metadata item.
    /// </summary>
    internal interface IMatchable<T>
    {
        bool Matches(T other);
    }
}
