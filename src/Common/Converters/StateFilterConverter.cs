using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SecurityAssessmentTool.Common.Converters
{
    /// <summary>
    /// Shows an indicator whose state (the first value) is the selected state filter (the second); no filter shows every indicator.
    /// </summary>
    public class StateFilterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values[1] == null || Equals(values[0], values[1]) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
