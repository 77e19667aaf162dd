/*
 * Turns a Uri or string path into display text. With any parameter it gives the last segment after
 * a separator; without one it gives the parent folder. A null, empty or failing value yields an
 * empty string.
 */
using System;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Data;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Keyboard
{
    public class PathStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string result = null;
                if (value is Uri)
                {
                    result = ((Uri)value).LocalPath;
                }
                else
                {
                    result = value as string;
                }
                if (!String.IsNullOrEmpty(result))
                {
                    if (parameter != null)
                    {
                        // For example, C:\Pics\Trips becomes \Trips.
                        return Path.DirectorySeparatorChar + Path.GetFileName(result);
                    }
                    else
                    {
                        // C:\Pics\Trips gives C:\Pics. For C:\ there is no parent, so the root is
                        // used and the trim makes it C:.
                        var dir = Path.GetDirectoryName(result);
                        if (String.IsNullOrEmpty(dir)) dir = Path.GetPathRoot(result);
                        return dir.TrimEnd(Path.DirectorySeparatorChar);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
