/*
 * Each test installs a new ServiceContainer into the static EnvironmentServices.Services before
 * using any service. The collection attribute keeps these tests from running alongside others that
 * touch the same static. The tests cover committing the theme options page, the ordering and
 * persistence of recent documents, and how NavigationContext checks its command before running it.
 */
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Melravik;
using Melravik.Environment;
using Melravik.Environment.Documents;
using Melravik.Environment.Hosting;
using Melravik.Environment.Hosting.Services;
using Melravik.Environment.Services;
using Xunit;

namespace AssemblyAnalyzer.Tests.Environment
{
    /// <summary>
    /// Tests of the services reached through the static EnvironmentServices; they run one at a time.
    /// </summary>
    [Collection("EnvironmentServices")]
    public class ServicesTests
    {
        /// <summary>
        /// Replaces the global container each time it is called, which discards the services
        /// registered by earlier calls.
        /// </summary>
        private static ServiceContainer RegisterServices()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(ISettingsManager), new SettingsManager());
            services.AddService(typeof(IThemeService), new ThemeService());
            EnvironmentServices.Services = services;
            return services;
        }

        private class Options : IThemeOptions
        {
            public void Apply() { }
        }

        [Fact]
        public void CommittingTheThemePageChangesTheCurrentTheme()
        {
            RegisterServices();
            var themes = EnvironmentServices.GetService<IThemeService>();
            // Light is built without an options factory, and Dark with one that creates Options.
            var light = new Theme(UiString.FromString("Light"), null);
            var dark = new Theme(UiString.FromString("Dark"), null, () => new Options());
            themes.Themes.Add(light);
            themes.Themes.Add(dark);
            themes.CurrentTheme = light;
            int changes = 0;
            themes.ThemeChanged += (sender, e) => changes++;

            // The page starts with the current theme selected. Selecting Dark creates its options
            // but leaves CurrentTheme unchanged until Commit, which switches the theme and raises
            // ThemeChanged exactly once.
            var page = (IOptionsPage)new ThemeOptionsProvider().CreateOptionsPage();
            var themePage = (ThemeOptionsPage)page;
            Assert.Same(light, themePage.SelectedTheme);
            themePage.SelectedTheme = dark;
            Assert.IsType<Options>(themePage.ThemeOptions);
            Assert.Same(light, themes.CurrentTheme);

            page.Commit();

            Assert.Same(dark, themes.CurrentTheme);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void RecentDocumentsKeepTheNewestFirstAndDropMissingFiles()
        {
            RegisterServices();
            var first = Path.GetTempFileName();
            var second = Path.GetTempFileName();
            try
            {
                var recent = new RecentDocumentService();
                recent.OnOpenDocument(first);
                recent.OnOpenDocument(second);
                // Reopening the first file moves it ahead of the second instead of adding a
                // duplicate. Only the first two entries are checked.
                recent.OnOpenDocument(first);
                Assert.Equal(new[] { first, second }, recent.RecentDocuments.Take(2).Select(e => e.DocumentPath));

                File.Delete(second);
                // A fresh container and a fresh service still list the first file first, so the
                // list outlives the service instance. The deleted second file is dropped when the
                // list is read back.
                RegisterServices();
                var reloaded = new RecentDocumentService().RecentDocuments.Select(e => e.DocumentPath).ToList();
                Assert.Equal(first, reloaded[0]);
                Assert.DoesNotContain(second, reloaded);
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
            }
        }

        [Fact]
        public void NavigationContextRunsItsCommandOnlyWhenItCan()
        {
            object target = null;
            var context = new NavigationContext(new ParameterizedCommand(p => target = p, p => p is string));

            // NavigateTo consults CanExecute, and 42 fails the string predicate, so nothing runs.
            context.NavigateTo(42);
            Assert.Null(target);
            context.NavigateTo("System.String");
            Assert.Equal("System.String", target);
        }
    }
}
