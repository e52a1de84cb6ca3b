/*
 * Three one-way binding converters, each turning a DownloadState into a bool that is true for
 * exactly one state: NOT_DOWNLOADED, DOWNLOADING or DOWNLOADED. The source must be a
 * DownloadState, the target type is ignored, and converting back throws. Service.DownloadItem
 * moves an item's FileState through these same states, so a binding on it follows a download as it
 * runs.
 */
using System;
using System.Globalization;
using System.Text;
using readit.Model;
using Xamarin.Forms;


namespace readit.Converters
{
	public class IsNotDownloaded : IValueConverter
	{
		#region IValueConverter implementation

		object IValueConverter.Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// For example, DOWNLOADING gives false here and true in IsDownloading.
			return (DownloadState)value == DownloadState.NOT_DOWNLOADED;
		}

		object IValueConverter.ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException ();
		}

        #endregion
	}

    public class IsDownloading : IValueConverter
    {
        #region IValueConverter implementation

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (DownloadState)value == DownloadState.DOWNLOADING;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class IsDownloaded : IValueConverter
    {
        #region IValueConverter implementation

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (DownloadState)value == DownloadState.DOWNLOADED;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
