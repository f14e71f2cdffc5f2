using System.ComponentModel;

namespace Melravik.PeInspector
{
    /// <summary>
    /// A string found in a section of a module, with where it lies.
    /// </summary>
    internal class PeModuleString
    {
        public PeModuleString(string text, long address, string sectionName, uint rva)
        {
            Text = text;
            Address = address;
            SectionName = sectionName;
            Rva = rva;
        }

        [DisplayName("Text")]
        public string Text { get; private set; }

        /// <summary>
        /// The address in memory when the module is loaded at its preferred base.
        /// </summary>
        [DisplayName("Address")]
        public long Address { get; private set; }

        [DisplayName("Section")]
        public string SectionName { get; private set; }

        [DisplayName("RVA")]
        public uint Rva { get; private set; }
    }
}
