using System.Configuration;

namespace Melravik.Environment.Services
{
    public interface ISettingsManager
    {
        /// <summary>
        /// Returns the one instance of the settings class.
        /// </summary>
        T GetSettings<T>() where T : ApplicationSettingsBase, new();
    }
}
