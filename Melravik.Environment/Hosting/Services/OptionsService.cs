using Melravik.Environment.Services;
using System.Collections.Generic;

namespace Melravik.Environment.Hosting.Services
{
	public class OptionsService : IOptionsService
	{
		/// <summary>
		/// Initializes a new instance of the OptionsService class.
		/// </summary>
		public OptionsService()
		{
			// Starts empty. Providers must be added before an options dialog is built, since its
			// pages are collected once.
			this.OptionsProviders = new List<IOptionsProvider>();
		}

		public IList<IOptionsProvider> OptionsProviders { get; private set; }
	}
}
