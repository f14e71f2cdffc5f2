/*
 * Holds the available themes and the current one, and reports theme changes.
 */
using System;
using System.Collections.Generic;

namespace Melravik.Environment.Services
{
    public interface IThemeService
    {
        ICollection<Theme> Themes { get; }
        Theme CurrentTheme { get; set; }
        event EventHandler ThemeChanged;
    }
}
