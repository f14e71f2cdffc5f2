namespace Melravik.Environment
{
    /// <summary>
    /// Base of view models that fill a region of a view.
    /// </summary>
    public class RegionViewModel : NotifierObject
    {
    }
}
