/*
 * Inverts a boolean in both binding directions, so true becomes false and false becomes true. Any
 * value that is not a bool, including null, throws InvalidOperationException. The target type,
 * parameter and culture are ignored.
 */
using System;
using JetBrains.Annotations;
using System.Globalization;
using System.Windows.Data;

namespace IXSALIA.Journal.PM25SW.UI.Converter
{
    public class BoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert([NotNull] object value, [NotNull] Type targetType,
            [NotNull] object parameter, [NotNull] CultureInfo culture)
        {
            if (!(value is bool))
            {
                throw new InvalidOperationException();
            }

            return !(bool) value;
        }

        public object ConvertBack([NotNull] object value, [NotNull] Type targetType,
            [NotNull] object parameter, [NotNull] CultureInfo culture)
        {
            if (!(value is bool))
            {
                throw new InvalidOperationException();
            }

            return !(bool) value;
        }

        #endregion
    }
}
