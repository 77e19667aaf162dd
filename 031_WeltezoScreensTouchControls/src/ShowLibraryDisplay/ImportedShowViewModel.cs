/*
 * Holds the view models for show import. ImportUserViewModel and ImportedShowViewModel each mirror
 * one information object, and FilterViewModel holds a DMX line and an emptiness flag as dependency
 * properties. Assigning Info to either view model copies the shown values into change-notifying
 * properties, or resets them to blanks when Info is null. Each of those properties raises a
 * notification only when its value actually differs, so refilling with the same data raises none.
 */
using Weltezo.Acw;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Users;
using Weltezo.Acw.Titan.Users;
using Weltezo.General.WpfControlLibrary;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.ShowLibraryDisplay {
	public class ImportUserViewModel : ViewModelBase {

		public ImportUserViewModel() {
		}


		AcwUserInformation info;

		public AcwUserInformation Info {
			get {
				return info;
			}
			set {
				info = value;
				// Runs on every assignment, even of the same object, so reassigning re-reads the
				// info and clears Highlighted and Selected.
				OnInfoUpdated();
			}
		}


		protected virtual void OnInfoUpdated() {

			// ShowId is not taken from the info. It keeps its current value here and is cleared
			// only in the null branch.
			if(Info != null) {
				Legend = info.Legend;
				UserNumber = info.UserNumber;
				Id = info.Id;

				IconId = info.IconId;

				// Highlighted and Selected are reset on each fill, so a newly shown user always
				// starts unselected.
				Highlighted = false;
				Selected = false;

			} else {
				Legend = string.Empty;
				UserNumber = AcwUserNumber.Empty;
				Id = 0;
				IconId = 0;
				ShowId = null;
				Highlighted = false;
				Selected = false;
			}


		}

		string legend = string.Empty;

		AcwUserNumber userNumber = AcwUserNumber.Empty;
		int id;


		/// <summary>
		/// Gets or sets the legend of the information object.
		/// </summary>
		public string Legend {
			get {
				return legend;
			}
			set {
				if(legend != value) {
					legend = value;
					OnPropertyChanged(nameof(Legend));
				}
			}
		}


		public int Id {
			get {
				return id;
			}
			set {
				if(id != value) {
					id = value;
					OnPropertyChanged(nameof(Id));
				}
			}
		}


		/// <summary>
		/// Gets or sets the number property. this is the user number.
		/// </summary>
		public AcwUserNumber UserNumber {
			get {
				return userNumber;
			}
			set {
				if(userNumber != value) {
					userNumber = value;
					OnPropertyChanged(nameof(UserNumber));
				}
			}
		}

		int iconId;

		public int IconId {
			get {
				return iconId;
			}
			set {
				if(iconId != value) {
					iconId = value;
					OnPropertyChanged(nameof(IconId));
				}
			}
		}

		AcwShowId showId;

		public AcwShowId ShowId {
			get {
				return showId;
			}
			set {
				if(showId != value) {
					showId = value;
					OnPropertyChanged(nameof(ShowId));
				}
			}
		}

		bool selected = false;

		/// <summary>
		/// Gets or sets whether this user is selected for import.
		/// </summary>
		public bool Selected {
			get {
				return selected;
			}
			set {
				if(selected != value) {
					selected = value;
					OnPropertyChanged(nameof(Selected));
				}
			}
		}

		bool highlighted = false;

		public bool Highlighted {
			get {
				return highlighted;
			}
			set {
				if(highlighted != value) {
					highlighted = value;
					OnPropertyChanged(nameof(Highlighted));
				}
			}
		}
	}

	/// <summary>
	/// Derives from DependencyObject rather than ViewModelBase, so its properties notify bindings
	/// through the dependency property system.
	/// </summary>
	public class FilterViewModel : System.Windows.DependencyObject {

		public FilterViewModel(int dmxLine) {
			DmxLine = dmxLine;
		}

		/// <summary>
		/// IsEmpty starts as true until a caller sets it.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IsEmptyProperty =
			System.Windows.DependencyProperty.Register("IsEmpty", typeof(bool),
			typeof(FilterViewModel), new System.Windows.UIPropertyMetadata(true));

		public bool IsEmpty {
			get { return (bool)GetValue(IsEmptyProperty); }
			set { SetValue(IsEmptyProperty, value); }
		}

		public static readonly System.Windows.DependencyProperty DmxLineProperty =
			System.Windows.DependencyProperty.Register("DmxLine", typeof(int),
			typeof(FilterViewModel), new System.Windows.UIPropertyMetadata(0));

		public int DmxLine {
			get { return (int)GetValue(DmxLineProperty); }
			set { SetValue(DmxLineProperty, value); }
		}
	}

	public class ImportedShowViewModel : ViewModelBase {

		public ImportedShowViewModel() {
		}

		AcwShowImportInformation info;

		public AcwShowImportInformation Info {
			get {
				return info;
			}
			set {
				info = value;
				OnInfoUpdated();
			}
		}

		protected virtual void OnInfoUpdated() {

			// A null Info gives an empty show name rather than null.
			if(Info != null) {
				ShowName = info.ShowName;
			} else {
				ShowName = "";
			}
		}

		string showname;
		public string ShowName {
			get {
				return showname;
			}
			set {
				if(showname != value) {
					showname = value;
					OnPropertyChanged(nameof(ShowName));
				}
			}
		}

		bool isSelected = false;

		public bool IsSelected {
			get {
				return isSelected;
			}
			set {
				if(isSelected != value) {
					isSelected = value;
					OnPropertyChanged(nameof(IsSelected));
				}
			}
		}

		bool deleteFlag = false;

		public bool DeleteFlag {
			get {
				return deleteFlag;
			}
			set {
				if(deleteFlag != value) {
					deleteFlag = value;
					OnPropertyChanged(nameof(DeleteFlag));
				}
			}
		}
	}

}
