using System;
using System.Globalization;
using System.Windows.Data;

namespace Brarebex.EvdaDor.Setup.Portal.Views
{
	/// <summary>Turns a boolean into its opposite, for controls enabled while a flag is off.</summary>
	public sealed class NotConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
	}
}
