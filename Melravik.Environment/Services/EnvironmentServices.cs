using System;
using System.ComponentModel.Design;

namespace Melravik.Environment.Services
{
    /// <summary>
    /// Global access to the environment's services. EditorApplication (or Embedded.RegisterEmbedded)
    /// fills Services at startup.
    /// </summary>
    public static class EnvironmentServices
    {
        public static IServiceContainer Services { get; set; }

        /// <summary>
        /// Returns the service, or null when it is not registered.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            return Services == null ? null : Services.GetService(typeof(T)) as T;
        }

        /// <summary>
        /// Returns the service, or throws InvalidOperationException when it is not registered.
        /// </summary>
        public static T DemandService<T>() where T : class
        {
            var service = GetService<T>();
            if (service == null)
                throw new InvalidOperationException(string.Format("The service {0} is not registered.", typeof(T).Name));
            return service;
        }

        public static ISettingsManager SettingsManager { get { return GetService<ISettingsManager>(); } }

        public static IUiService UiService { get { return GetService<IUiService>(); } }

        public static IDocumentManager DocumentManager { get { return GetService<IDocumentManager>(); } }

        public static ITaskSchedulerService TaskScheduler { get { return GetService<ITaskSchedulerService>(); } }
    }
}
