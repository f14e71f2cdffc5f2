using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting
{
	[ViewType(typeof(ThemeOptionsPageView))]
	class ThemeOptionsPage : RegionViewModel, IOptionsPage
	{
		/// <summary>
		/// Initializes a new instance of the ThemeOptionsPage.
		/// </summary>
		public ThemeOptionsPage()
		{
			var themeService = EnvironmentServices.GetService<IThemeService>();
			this.Themes = themeService.Themes;
			// Set through the property so ThemeOptions is built for the current theme.
			this.SelectedTheme = themeService.CurrentTheme;
		}

		/// <summary>
		/// Gets the name of the page.
		/// </summary>
		public string Name { get { return "Themes"; } }

		public UiString DisplayName { get { return UiString.FromString(Messages.ThemesTitle); } }

		/// <summary>
		/// Gets the themes.
		/// </summary>
		public System.Collections.Generic.ICollection<Theme> Themes { get; private set; }

		private Theme _selectedTheme;
		/// <summary>
		/// Gets or sets the selected theme.
		/// </summary>
		public Theme SelectedTheme
		{
			get
			{
				return _selectedTheme;
			}
			set
			{
				if(_selectedTheme != value)
				{
					_selectedTheme = value;
					OnPropertyChanged("SelectedTheme");
					// Clearing the selection keeps the previous options object.
					if(value != null)
					{
						// Each change of theme builds a fresh options object, so edits made to the
						// previous one are dropped.
						ThemeOptions = value.CreateOptionsObject();
					}
				}
			}
		}

		/// <summary>
		/// Commit only sets the current theme. It does not call Apply on ThemeOptions.
		/// </summary>
		public void Commit()
		{
			var themeService = EnvironmentServices.GetService<IThemeService>();
			themeService.CurrentTheme = SelectedTheme;
		}

		private IThemeOptions _themeOptions;
		/// <summary>
		/// Gets or sets the options object used to set theme options.
		/// </summary>
		public IThemeOptions ThemeOptions 
		{
			get
			{
				return _themeOptions;
			}
			set
			{
				if(_themeOptions != value)
				{
					_themeOptions = value;
					OnPropertyChanged("ThemeOptions");
				}
			}
		}
	}
}
