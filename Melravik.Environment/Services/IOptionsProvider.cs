namespace Melravik.Environment.Services
{
    public interface IOptionsProvider
    {
        /// <summary>
        /// Returns a new page, or null when the provider has none.
        /// </summary>
        IOptionsPage CreateOptionsPage();
    }
}
