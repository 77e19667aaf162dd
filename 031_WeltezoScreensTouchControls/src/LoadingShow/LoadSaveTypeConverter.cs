/*
 * Picks one of four settable objects for a LoadSaveType value, so a binding can show different
 * content per state; the conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.LoadingShow
{
    public class LoadSaveTypeConverter : IValueConverter
    {
        public LoadSaveTypeConverter()
        {
            // Each result starts as null, so a state whose value is never set converts to null.
            NoneShowValue = null;
            NewShowValue  = null;
            LoadingShowValue  = null;
            LoadingOldShowValue  = null;
        }

        public object NoneShowValue { get; set; }
        public object NewShowValue { get; set; }
        public object LoadingShowValue { get; set; }
        public object LoadingOldShowValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LoadSaveType)
            {
                switch ((LoadSaveType)value)
                {
                    case LoadSaveType.None:
                        return NoneShowValue;

                    case LoadSaveType.NewShow:
                        return NewShowValue;

                    case LoadSaveType.LoadingOldShow:
                        return LoadingOldShowValue;
                    // Any other LoadSaveType member falls to LoadingShowValue, and so does null or
                    // a value of another type, as the line after the switch shows.
                    default:
                        return LoadingShowValue;
                }
            }
            return LoadingShowValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back is not supported, so bindings that use this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
