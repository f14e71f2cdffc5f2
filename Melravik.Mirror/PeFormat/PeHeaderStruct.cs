namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Base of the header classes that <see cref="StructSerializer"/> reads. Each carries a
    /// Description attribute naming the header, and Category attributes on its fields.
    /// </summary>
    public abstract class PeHeaderStruct
    {
    }
}
