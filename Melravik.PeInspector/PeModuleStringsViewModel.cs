using System.Collections.Generic;
using Melravik.Mirror.PeFormat;

namespace Melravik.PeInspector
{
    /// <summary>
    /// The strings found in the data sections of a module, shown as a table.
    /// </summary>
    internal class PeModuleStringsViewModel
    {
        public PeModuleStringsViewModel(PeModule module, List<PeModuleString> strings)
        {
            Module = module;
            Strings = new TypedBindingList<PeModuleString>(strings, UiString.FromString(Messages.StringsTitle));
        }

        public PeModule Module { get; private set; }

        public TypedBindingList<PeModuleString> Strings { get; private set; }
    }
}
