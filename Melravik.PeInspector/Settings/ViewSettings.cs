using System.Configuration;

namespace Melravik.PeInspector.Settings
{
    /// <summary>
    /// How the analyzer's views show things; one instance, kept by the settings manager. Each
    /// change is saved at once and notified through the base class's PropertyChanged.
    /// </summary>
    public sealed class ViewSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Whether lists of types and members are grouped by their kind.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GroupTypeMembers
        {
            get { return (bool)this["GroupTypeMembers"]; }
            set
            {
                this["GroupTypeMembers"] = value;
                Save();
            }
        }
    }
}
