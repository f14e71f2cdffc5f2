using System;

namespace Melravik.Environment
{
    /// <summary>
    /// A theme: a name, the resource dictionary that it merges (null for none) and its options.
    /// </summary>
    public class Theme
    {
        private readonly Func<IThemeOptions> _createOptions;

        public Theme(UiString name, Uri source, Func<IThemeOptions> createOptions = null)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
            Source = source;
            _createOptions = createOptions;
        }

        public UiString Name { get; private set; }

        public Uri Source { get; private set; }

        /// <summary>
        /// Returns a new options object, or null when the theme has no options.
        /// </summary>
        public IThemeOptions CreateOptionsObject()
        {
            return _createOptions == null ? null : _createOptions();
        }

        public override string ToString()
        {
            return Name.Value;
        }
    }
}
