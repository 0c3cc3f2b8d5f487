/*
 * Two one-way WPF value converters. The first turns a list box item container into its 1-based
 * position for display. The second passes values through unchanged and prints their runtime type
 * to the console. ConvertBack throws in both.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace radika
{
	class LineNumberConverter : IValueConverter
	{
		#region IValueConverter メンバ

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			ListBoxItem item = value as ListBoxItem;
			if (item == null)
			{
				// Any value that is not a container, null included, shows as blank rather than as
				// a number.
				return string.Empty;
			}
			ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(item);
			// The generator's index is 0-based, so the first item shows 1. A container the
			// generator doesn't know gives -1 + 1 = 0.
			return ic.ItemContainerGenerator.IndexFromContainer(item) + 1;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}

		#endregion
	}

	internal class ListBoxConverter : IValueConverter
	{
		#region IValueConverter メンバ

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				System.Console.WriteLine(value.GetType());
			}
			return value;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}

		#endregion
	}
}
