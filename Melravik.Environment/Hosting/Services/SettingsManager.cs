/*
 * Creates each settings class on first request and caches it, so every caller asking for the same
 * type shares one object and sees the others' changes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Melravik.Environment.Services;

namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// Keeps one instance per settings class.
    /// </summary>
    internal class SettingsManager : ISettingsManager
    {
        private readonly Dictionary<Type, ApplicationSettingsBase> _settings = new Dictionary<Type, ApplicationSettingsBase>();

        public T GetSettings<T>() where T : ApplicationSettingsBase, new()
        {
            // Makes the lookup and the add one step, so two threads asking for a new type neither
            // build two instances nor fail on a duplicate key.
            lock (_settings)
            {
                ApplicationSettingsBase settings;
                if (!_settings.TryGetValue(typeof(T), out settings))
                {
                    settings = new T();
                    _settings.Add(typeof(T), settings);
                }
                return (T)settings;
            }
        }
    }
}
