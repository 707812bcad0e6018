using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Turns a parameter's correct-value flag into the brush of its frame. The converter
    /// parameter says which brush: "Background" or "Foreground" (the border).
    /// </summary>
    public class CorrectValueColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A wrong value shows the failure colour on both. Anything but false counts as correct.
            if (value is bool correct && !correct)
                return Application.Current.FindResource("ColorFailure");

            return (string)parameter == "Background" ? Brushes.Transparent : Application.Current.FindResource("BrushBlack");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
