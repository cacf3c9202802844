using System;
using System.Globalization;
using System.Windows.Data;

namespace IXSALIA.Journal.SUP3_Bediensoftware.Converter
{
    /// <summary>
    /// Shows an int in hundredths as text (8750 as 87,50 MHz, 6825 as 68,25 kHz) and reads it back.
    /// Like the validators it uses the current culture.
    /// </summary>
    public class HundredthsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((int)value / 100.0).ToString("0.00", CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty box counts as 0, as the DeviationValidator lets it pass as 0.
            string text = (string)value;
            return text.Length == 0 ? 0 : (int)Math.Round(Double.Parse(text, CultureInfo.CurrentCulture) * 100);
        }
    }
}
