using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting
{
    /// <summary>
    /// Offers the theme page of the options dialog.
    /// </summary>
    internal class ThemeOptionsProvider : IOptionsProvider
    {
        public IOptionsPage CreateOptionsPage()
        {
            return new ThemeOptionsPage();
        }
    }
}
