/*
 * Builds a one-line label from a caption, a separator and a value. DisplayString is rebuilt
 * whenever any part or flag changes, and change notification is raised only when the text actually
 * differs.
 */
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
	public class TimelineWheelParameterViewModel : ViewModelBase
	{
		string caption = string.Empty;
		string value = string.Empty;
		string separator = string.Empty;
		string displayString = string.Empty;
		private bool displayValue = true;
		private bool isEmpty = false;

		/// <summary>
		/// A parameterless instance is marked empty, so its DisplayString stays empty until IsEmpty
		/// is cleared.
		/// </summary>
		public TimelineWheelParameterViewModel()
		{
			IsEmpty = true;
		}

		public TimelineWheelParameterViewModel(string caption)
		{
			// The caption goes straight to the field, so DisplayString stays empty until a
			// property setter triggers a rebuild.
			this.caption = caption;
		}

		public string Caption
		{
			get { return caption; }
			set
			{
				if (caption != value)
				{
					caption = value;
					UpdateDisplayString();
				}
			}
		}

		public string Value
		{
			get { return value; }
			set
			{
				if (this.value != value)
				{
					this.value = value;
					UpdateDisplayString();
				}
			}
		}

		public string Separator
		{
			get { return separator; }
			set
			{
				if (separator != value)
				{
					separator = value;
					UpdateDisplayString();
				}
			}
		}

		public string DisplayString
		{
			get { return displayString; }
			set
			{
				if (displayString != value)
				{
					displayString = value;
					OnPropertyChanged("DisplayString");
				}
			}
		}

		public bool DisplayValue
		{
			get { return displayValue; }
			set
			{
				if (displayValue != value)
				{
					displayValue = value;
					UpdateDisplayString();
				}
			}
		}

		public bool IsEmpty
		{
			get
			{
				return isEmpty;
			}
			set
			{
				if (isEmpty != value)
				{
					isEmpty = value;
					UpdateDisplayString();
				}
			}
		}

		/// <summary>
		/// Empty wins over DisplayValue. For example, Caption Pan, Separator ": " and Value 10 give
		/// "Pan: 10", or just "Pan" when DisplayValue is false.
		/// </summary>
		private void UpdateDisplayString()
		{
			if (IsEmpty)
			{
				DisplayString = string.Empty;
				return;
			}

			if (!DisplayValue)
			{
				DisplayString = Caption;
				return;
			}

			DisplayString = string.Format("{0}{1}{2}", Caption, Separator, Value);
		}
	}
}
