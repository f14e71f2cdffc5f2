/*
 * Converts a reflection member to its MemberViewInfo for data binding, and back again. Callers use
 * the single Instance because the constructor is private.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melravik.PeInspector.Reflection
{
	/// <summary>
	/// Provides a data converter between a reflection member and <see cref="MemberViewInfo"/>.
	/// </summary>
	internal class MemberViewInfoConverter : IValueConverter
	{
		public static readonly MemberViewInfoConverter Instance = new MemberViewInfoConverter();

		private MemberViewInfoConverter()
		{
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return MemberViewInfo.GetMemberViewInfo(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Expects a MemberViewInfo; any other value makes the cast or the Member read throw.
			return ((MemberViewInfo)value).Member;
		}

		#endregion
	}
}
