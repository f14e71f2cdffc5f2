/*
 * A one-way WPF binding converter that turns an icon key into its image by asking the shared
 * metadata icon provider; bindings use the single Instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Converts an icon key (of <see cref="MemberViewInfo.IconKey"/>) to its image.
    /// </summary>
    internal class MetadataIconConverter : IValueConverter
    {
        public static readonly MetadataIconConverter Instance = new MetadataIconConverter();

        /// <summary>
        /// Private, so Instance is the only object of this converter.
        /// </summary>
        private MetadataIconConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bound value that is not a string is passed on as null.
            return AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An image cannot be turned back into a key, so two-way bindings fail here.
            throw new NotSupportedException();
        }
    }
}
