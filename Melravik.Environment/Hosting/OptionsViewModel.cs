using Melravik.Environment.Services;
using System.Collections.Generic;
using System.Windows.Input;

namespace Melravik.Environment.Hosting
{
	[ViewType(typeof(OptionsView))]
	class OptionsViewModel : DocumentViewModel
	{
		private IOptionsPage _selectedPage;
		private DelegatedCommand _applyCommand;

		public OptionsViewModel()
		{
			Title = UiString.FromString(Messages.OptionsTitle);
			_applyCommand = new DelegatedCommand(Apply);

			// The provider list is read once, here, so providers registered after the dialog is
			// built are not shown.
			var optionsService = EnvironmentServices.GetService<IOptionsService>();
			var optionsPages = new List<IOptionsPage>(optionsService.OptionsProviders.Count);
			foreach (var provider in optionsService.OptionsProviders)
			{
				var page = provider.CreateOptionsPage();
				// A provider may return null when it has no page. Those are skipped, so Apply
				// never sees a null page.
				if (page != null) optionsPages.Add(page);
			}
			this.OptionsPages = optionsPages;
		}

		/// <summary>
		/// Gets the pages of the options dialog.
		/// </summary>
		public System.Collections.Generic.ICollection<Melravik.Environment.Services.IOptionsPage> OptionsPages { get; private set; }

		/// <summary>
		/// Gets or sets the selected page.
		/// </summary>
		public IOptionsPage SelectedPage
		{
			get
			{
				return _selectedPage;
			}
			set
			{
				if(_selectedPage != value)
				{
					_selectedPage = value;
					OnPropertyChanged("SelectedPage");
				}
			}
		}

		/// <summary>
		/// Gets the command that applies the options.
		/// </summary>
		public ICommand ApplyCommand
		{
			get
			{
				return _applyCommand;
			}
		}

		/// <summary>
		/// Commits all options pages.
		/// </summary>
		public void Apply()
		{
			// Pages commit in provider order. A failing Commit stops the pages after it.
			foreach (var page in OptionsPages)
			{
				page.Commit();
			}
		}
	}
}
