/*
 * Tests two view models of the PE document. One is the dialog preview, which converts a dialog
 * template to pixel sizes. The other is DelayLoadViewModel, which loads its content on a
 * background task the first time Content is read and reports completion through PropertyChanged.
 * The delayed-load test installs a TaskSchedulerService in the static EnvironmentServices before
 * it creates the view models.
 */
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using AssemblyAnalyzer.Tests.Mirror;
using Melravik.Environment.Hosting.Services;
using Melravik.Environment.Services;
using Melravik.Mirror.PeFormat;
using Melravik.Mirror.PeFormat.Resources;
using Melravik.PeInspector;
using Xunit;

namespace AssemblyAnalyzer.Tests.PeDocument
{
    /// <summary>
    /// The WPF-free parts of the PE document. They set the static EnvironmentServices, so they run
    /// one at a time with the other tests that do.
    /// </summary>
    [Collection("EnvironmentServices")]
    public class PeDocumentTests
    {
        [Fact]
        public void DialogPreviewLaysOutTheControlsInPixels()
        {
            var resources = PeModule.Open(PeModuleTests.NativeSamplePath).ResourceRootDirectory;
            var dialogs = (ResourceDirectory)resources.Items.Single(i => i.PredefinedType == ResourceType.Dialog);
            var dialog = (ResourceDataDescriptor)((ResourceDirectory)dialogs.Items.Single()).Items.Single();

            var preview = new DialogTemplateViewModel((DialogTemplate)dialog.LoadObject());

            Assert.Equal("Sample", preview.Caption);
            // 200 by 100 dialog units become 300 by 162.5 pixels, a horizontal factor of 1.5 and a
            // vertical one of 1.625.
            Assert.Equal(new[] { 300, 162.5 }, new[] { preview.Width, preview.Height });
            var ok = preview.Items[0];
            // Under those factors, 210, 130, 75 and 22.75 pixels correspond to 140, 80, 50 and 14
            // dialog units.
            Assert.Equal(new[] { 210, 130, 75, 22.75 }, new[] { ok.X, ok.Y, ok.Width, ok.Height });
            Assert.Equal(new[] { "Button OK", "Static Hello" }, preview.Items.Select(i => i.Kind + " " + i.Text));
        }

        [Fact]
        public void DelayedContentLoadsInTheBackgroundOnFirstRead()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(ITaskSchedulerService), new TaskSchedulerService());
            EnvironmentServices.Services = services;
            var loaded = new ManualResetEventSlim();
            int loads = 0;
            var delayed = new DelayLoadViewModel(progress => { loads++; progress.Maximum = 10; return "strings"; });
            delayed.PropertyChanged += (sender, e) => { if (e.PropertyName == "Content") loaded.Set(); };
            // Creating the view model alone must not run the loader.
            Assert.Equal(0, loads);

            _ = delayed.Content;
            // The Content change notification arrives from the background load, and the wait is
            // bounded at five seconds.
            Assert.True(loaded.Wait(5000));

            Assert.Equal("strings", delayed.Content);
            Assert.False(delayed.IsLoading);
            Assert.Equal(10, delayed.Progress.Maximum);
            // Reading Content again after the load does not start another load.
            Assert.Equal(1, loads);

            var failed = new DelayLoadViewModel(progress => throw new IOException("unreadable"));
            // Reset is needed because the event still holds the signal from the first load.
            loaded.Reset();
            failed.PropertyChanged += (sender, e) => { if (e.PropertyName == "Content") loaded.Set(); };
            _ = failed.Content;
            Assert.True(loaded.Wait(5000));
            Assert.Equal("unreadable", failed.Error.Message);
        }
    }
}
