using System.Configuration;

namespace Melravik.Environment.Hosting.Settings
{
    /// <summary>
    /// The environment's user settings.
    /// </summary>
    public sealed class GeneralSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Paths of the recently opened documents, newest first.
        /// </summary>
        [UserScopedSetting]
        public string[] RecentDocumentList
        {
            get { return (string[])this["RecentDocumentList"]; }
            set { this["RecentDocumentList"] = value; }
        }
    }
}
