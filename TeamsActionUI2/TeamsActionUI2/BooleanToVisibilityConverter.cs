/*
 * One-way WPF binding converters: bool to Visibility, its inverse, and a selected index to bool.
 * Each ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TeamsActionUI2

{
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null or non-bool value makes the cast throw, and the catch falls through to
                // the Collapsed result below.
                return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }
            catch
            {
                // Nothing to do.
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public sealed class InvertBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Same fallback as the converter above, but a failed cast yields Visible instead.
                return (bool)value ? Visibility.Collapsed : Visibility.Visible;
            }
            catch
            {
                // Nothing to do.
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public sealed class IndexToBoolConverter : IValueConverter
    {
        // For a combo box to set first index when it is binding, return different value from SelectedIndex value.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // SelectedIndex -1 (nothing selected) gives false, and 0 or higher gives true. There
            // is no try here, so a non-int value lets the cast exception propagate.
            return (int)value != -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
