/*
 * Maps a link type to a label for binding, either a full phrase or a single letter. Only a boxed
 * bool true parameter selects the single letter; any other parameter, including null, gives the
 * full phrase.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls {
	public class LinkTypeConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			bool block = ((parameter is bool) ? (bool)parameter : false);
			Acw.Titan.AcwLinkType linkType = (Acw.Titan.AcwLinkType)value;
			switch (linkType) {
				case Acw.Titan.AcwLinkType.WaitForGo:
					return block ? "G" : "Wait For Go";
				case Acw.Titan.AcwLinkType.AfterPrevious:
					return block ? "A" : "After Previous";
				case Acw.Titan.AcwLinkType.WithPrevious:
					return block ? "W" : "With Previous";
			}
			
			// Unlisted link types fall back to their enum name in long form and to "?" in short
			// form.
			return block ? "?" : linkType.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
