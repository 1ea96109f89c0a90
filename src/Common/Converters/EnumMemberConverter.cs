/*
 * Turns an enum value into its display text or its image for WPF bindings, reading the attributes
 * on the member's field by reflection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm.DataAnnotations;

namespace SecurityAssessmentTool.Common.Converters
{
    /// <summary>
    /// An enum member's [Image] as an image when the parameter is "Image", otherwise its [Display] name. Null gives null.
    /// </summary>
    public class EnumMemberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An undefined enum value prints as digits or a comma list, so GetField finds nothing
            // and null is returned.
            var field = value?.GetType().GetField(value.ToString());
            if (field == null)
            {
                return null;
            }
            if ("Image".Equals(parameter))
            {
                // Asking for an image requires an [Image] attribute on the member.
                return new BitmapImage(new Uri(field.GetCustomAttribute<ImageAttribute>().ImageUri));
            }
            // Without [Display] the member's own name is shown.
            return field.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
