using System;
using System.Globalization;
using System.Windows.Data;
using InstrumentManager.Models;

namespace InstrumentManager.Helpers
{
    public class DoubleToIpConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value holds (AB << 16) + CD, as IpTextBox_LostFocus stores it; each half keeps
            // its first octet in the low byte (IMUtilities.IpToAbcd). An AB or CD parameter holds
            // one half, so it shows its two octets.
            long ip = System.Convert.ToInt64(value, culture);

            if (parameter is Parameter half && (half.IsIp == IpState.AB || half.IsIp == IpState.CD))
                return $"{(byte)ip}.{(byte)(ip >> 8)}";

            return IMUtilities.AbcdToIp((ushort)(ip >> 16), (ushort)ip);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
