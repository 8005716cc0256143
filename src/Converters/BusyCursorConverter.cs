/*
 * Maps a busy flag to a mouse cursor for WPF bindings. A boxed true gives the wait cursor, while
 * false, null or any non-bool value gives the normal arrow. Conversion runs one way only.
 */
namespace Bootstrapper.UI.VROC.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows;

    public class BusyCursorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Cursors.Arrow;
            }

            bool isBusy;
            // A string such as "True" is not parsed. Any value that is not a bool falls back to
            // the arrow.
            if (!(value is bool))
            {
                return Cursors.Arrow;
            }
            else
            {
                isBusy = (bool)value;
            }

            //When false, the cursor is normal, otherwise it shows the wait cursor
            if (!isBusy)
            {
                return Cursors.Arrow;
            }

            return Cursors.Wait;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
