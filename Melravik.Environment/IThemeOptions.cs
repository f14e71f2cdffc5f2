namespace Melravik.Environment
{
    /// <summary>
    /// The settings object of a theme.
    /// </summary>
    public interface IThemeOptions
    {
        void Apply();
    }
}
