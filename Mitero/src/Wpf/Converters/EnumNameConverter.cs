using System;
using System.Globalization;
using System.Windows.Data;

namespace Mitero.Wpf.Converters
{
    /// <summary>
    /// Binds a property holding an enum member's name to a selector whose values are the enum
    /// members: name to member one way, member to name the other. The enum type is the
    /// ConverterParameter.
    /// </summary>
    public class EnumNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Type enumType && value is string name && Enum.IsDefined(enumType, name))
            {
                return Enum.Parse(enumType, name);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }
    }
}
