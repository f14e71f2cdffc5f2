namespace Melravik.Environment.Hosting.Services
{
	/// <summary>
	/// Has no settings, so Apply does nothing.
	/// </summary>
	class DarkThemeOptions : IThemeOptions
	{
		#region IThemeOptions
		/// <summary>
		/// Applies the theme options.
		/// </summary>
		public void Apply()
		{
		}
		#endregion
	}
}
