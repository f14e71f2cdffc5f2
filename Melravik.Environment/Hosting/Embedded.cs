using System.ComponentModel.Design;
using Melravik.Environment.Hosting.Services;
using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting
{
    /// <summary>
    ///     Provides methods to register services when using the environment as an embedded class library.
    /// </summary>
    public static class Embedded
    {
        #region Methods

        /// <summary>
        ///     Registers the environment's services for embedded use and provides the recommended configurations for certain services.
        /// </summary>
        /// <remarks>
        /// 
        ///     The environment's services will be registered with the <see cref="EnvironmentServices.Services" /> container.
        /// 
        ///     You will probably want to supply some default value(s) to the <see cref="IOptionsService" /> and to register image resources with the <see cref="IImageProvider" />.
        /// 
        /// </remarks>
        public static void RegisterEmbedded()
        {
            // The image manager resolves the relative paths below against this assembly, so they
            // must be resources of the assembly that defines EditorApplication, not of the host
            // application.
            var environmentAssembly = typeof(EditorApplication).Assembly;
            
            // The container is created and published before any service is constructed, so a
            // service constructor that reads EnvironmentServices.Services sees this container.
            // Calling this method again replaces the container, and services registered in the
            // earlier one are no longer reachable through it.
            var serviceContainer = new ServiceContainer();
            EnvironmentServices.Services = serviceContainer;

            var optionsService = new OptionsService();
            var themeService = new ThemeService();
            var imageManager = new ImageManager(environmentAssembly);
            var settingsManager = new SettingsManager();
            IUiService uiService = new UiService();

            // ServiceContainer.AddService throws ArgumentException if a type is already
            // registered; each interface appears once here.
            serviceContainer.AddService(typeof(IUiService), uiService);
            serviceContainer.AddService(typeof(ISettingsManager), settingsManager);
            serviceContainer.AddService(typeof(IImageProvider), imageManager);
            serviceContainer.AddService(typeof(IOptionsService), optionsService);
            serviceContainer.AddService(typeof(IThemeService), themeService);
            serviceContainer.AddService(typeof(ITaskSchedulerService), new TaskSchedulerService());

            // Images are added after the manager is registered, so the provider is already
            // reachable through the container.
            imageManager.AddImageResource(StandardImageKeys.NewDocument, "images/NewDocumentHS.png");
            imageManager.AddImageResource(StandardImageKeys.OpenDocument, "images/openHS.png");
            imageManager.AddImageResource(StandardImageKeys.SaveDocument, "images/saveHS.png");
            imageManager.AddImageResource(StandardImageKeys.SaveAllDocuments, "images/SaveAllHS.png");

            imageManager.AddImageResource(StandardImageKeys.Cut, "images/cutHS.png");
            imageManager.AddImageResource(StandardImageKeys.Copy, "images/copyHS.png");
            imageManager.AddImageResource(StandardImageKeys.Paste, "images/pasteHS.png");

            imageManager.AddImageResource(StandardImageKeys.Back, "images/back.png");
            imageManager.AddImageResource(StandardImageKeys.Forward, "images/forward.png");
            imageManager.AddImageResource(StandardImageKeys.NewWindow, "images/NewWindow.png");

            imageManager.AddImageResource(StandardImageKeys.Help, "images/help.png");
        }

        #endregion
    }
}
