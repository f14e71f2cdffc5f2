using System.Collections.Generic;

namespace Melravik.Environment.Services
{
    public interface IOptionsService
    {
        /// <summary>
        /// The providers whose pages the options dialog shows.
        /// </summary>
        IList<IOptionsProvider> OptionsProviders { get; }
    }
}
