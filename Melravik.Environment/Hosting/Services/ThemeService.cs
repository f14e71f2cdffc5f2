/*
 * Stores the available themes and the current theme, and raises ThemeChanged only when the current
 * theme is set to a different value.
 */
using Melravik.Environment.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melravik.Environment.Hosting.Services
{
    internal class ThemeService : IThemeService
    {
        public ThemeService()
        {
            Themes = new Collection<Theme>();
        }

        public ICollection<Theme> Themes { get; private set; }

        public Theme CurrentTheme
        {
            get { return _currentTheme; }
            set
            {
                // Setting the same theme again does nothing, which avoids a redundant ThemeChanged
                // notification.
                if (_currentTheme == value)
                    return;

                _currentTheme = value;
                OnThemeChanged();
            }
        }

        public event EventHandler ThemeChanged;

        protected virtual void OnThemeChanged()
        {
            // If there are no subscribers, nothing is raised.
            if (ThemeChanged != null)
                ThemeChanged(this, EventArgs.Empty);
        }

        private Theme _currentTheme;
    }
}
