/*
 * Maps a Grade value to one of the application's solid brushes for use in bindings. A null value,
 * or one not defined in Grade, gives a transparent brush. Each defined grade selects a resource
 * key that is looked up in the application resources. ConvertBack throws NotImplementedException,
 * so the converter is only usable for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.Common.Converters
{
    [ValueConversion(typeof(int), typeof(SolidColorBrush))]
    public class IntToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enum.IsDefined accepts either a Grade or a boxed value of its underlying type, so a
            // raw number passes only when some Grade member has that value.
            if (value == null || !Enum.IsDefined(typeof(Grade), value))
            {
                return Brushes.Transparent;
            }
            string brushKey;
            var selectedGrade = (Grade)value;
            switch (selectedGrade)
            {
                case Grade.A:
                    brushKey = "solid-status-primary-500";
                    break;
                case Grade.B:
                    brushKey = "solid-status-primary-300";
                    break;
                case Grade.C:
                    brushKey = "solid-c-grade";
                    break;
                case Grade.D:
                    brushKey = "solid-d-grade";
                    break;
                case Grade.F:
                    brushKey = "solid-status-primary-100";
                    break;
                // Grade F and any other defined grade not listed above share the same key.
                default:
                    brushKey = "solid-status-primary-100";
                    break;
            }
            try
            {
                // TryFindResource gives null for a missing key, and the as cast gives null for a
                // resource that is not a SolidColorBrush, so the result here can be null rather
                // than transparent.
                return Application.Current.TryFindResource(brushKey) as SolidColorBrush;
            }
            catch (Exception)
            {
                return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
