/*
 * Turns a key profile into a per-handle list of keys for display. KeyProfileViewModel watches a
 * KeyProfileStateInfo. When Info is assigned or raises Updated, it groups the profile's actions by
 * handle type, dropping SelectTouch, Any and Timeline entries, and syncs one
 * HandleKeyProfileViewModel per group. Each of those filters its keys again by KeyTypeFilter and
 * sorts them into hardware order. It then fills a HandleKeyViewModel with the action description
 * and the colour and label from KeyTypeDisplayMap. Updates raised on another thread are handed to
 * the dispatcher that created the view model, so the collections change only on that thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.KeyProfiles;
using Weltezo.General.Utilities;

namespace Weltezo.Screens.Touch.Controls.ShowLibraryDisplay {
	public class KeyTypeDisplayInfo {
		/// <summary>
		/// The label "NOT SET" and the colour "White" remain when the parameterless constructor is
		/// used.
		/// </summary>
		public string Label { get; set; } = "NOT SET";
		public string Colour { get; set; } = "White";

		public KeyTypeDisplayInfo() { }
		public KeyTypeDisplayInfo(string colour, string label) {
			Colour = colour;
			Label = label;
		}
	}

	public class HandleKeyProfileViewModel : ViewModelBase {

		public HandleKeyProfileViewModel() {
		}

		string handleTypeName;

		public void Fill(string handleType, IEnumerable<KeyValuePair<KeyProfileKey, KeyMode>> keyActions, HashSet<KeyType> keyTypeFilter, Dictionary<KeyType, KeyTypeDisplayInfo> keyTypeDisplayMap) {

			// The map lookup throws KeyNotFoundException for any key type that passes the filter
			// but has no entry. Example of the ordering: Touch, Flash, Black come out as Black,
			// Flash, Touch.
			Keys.SyncModels(keyActions.Where(p => !keyTypeFilter.Contains(p.Key.Type)).OrderBy(p => p.Key.Type, hardwareOrder), (KeyValuePair<KeyProfileKey, KeyMode> info, HandleKeyViewModel model) => {
				var displayInfo = keyTypeDisplayMap[info.Key.Type];
				

				model.Fill(info, displayInfo);
			});

			// Three known handle types get fixed display names, and any other name goes through
			// PascalCaseToNatural.
			switch(handleType) {

				case "ABMaster":
					HandleTypeName = "Scene Master";
					break;
				case "Master":
					HandleTypeName = "Intensity Master";
					break;
				case "Scaleable":
					HandleTypeName = "Rate/BPM Master";
					break;
				default:
					HandleTypeName = handleType.PascalCaseToNatural();
					break;
			}

		}

		/// <summary>
		/// Types listed in keyOrder come first, in list order. Unlisted types follow, sorted by
		/// enum value. For example, Touch sorts after Flash.
		/// </summary>
		private static int KeyOrderer(KeyType x, KeyType y) {
			var idx1 = keyOrder.IndexOf(x);
			var idx2 = keyOrder.IndexOf(y);

			if(idx1 != -1 && idx2 != -1) {
				return idx1.CompareTo(idx2);
			} else if(idx1 == -1 && idx2 == -1) {
				return x.CompareTo(y);
			} else if(idx2 == -1) {
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// The comparer wraps KeyOrderer, which reads keyOrder on each comparison. Both static
		/// fields are set before any Fill can sort, so declaring keyOrder after this field does not
		/// matter.
		/// </summary>
		private static readonly IComparer<KeyType> hardwareOrder = Comparer<KeyType>.Create(KeyOrderer);
		private static readonly List<KeyType> keyOrder = new List<KeyType> { KeyType.Black, KeyType.Swop, KeyType.Flash, KeyType.SelectTouch };

		public string HandleTypeName {
			get {
				return handleTypeName;
			}
			set {
				if(handleTypeName != value) {
					handleTypeName = value;
					OnPropertyChanged(nameof(HandleTypeName));
				}
			}
		}

		ObservableCollection<HandleKeyViewModel> keys = new ObservableCollection<HandleKeyViewModel>();

		public ObservableCollection<HandleKeyViewModel> Keys {
			get {
				return keys;
			}
			set {
				if(keys != value) {
					keys = value;
					OnPropertyChanged(nameof(Keys));
				}
			}
		}
	}

	public class HandleKeyViewModel : ViewModelBase {

		/// <summary>
		/// Holds Any until Fill sets the real type.
		/// </summary>
		KeyType keyType = KeyType.Any;

		string action;

		string colour;

		string label;

		internal void Fill(KeyValuePair<KeyProfileKey, KeyMode> info, KeyTypeDisplayInfo displayInfo) {
			Type = info.Key.Type;
			Action = info.Value.GetDescription();
			Colour = displayInfo.Colour;
			Label = displayInfo.Label;
		}

		public KeyType Type {
			get {
				return keyType;
			}
			set {
				if(keyType != value) {
					keyType = value;
					OnPropertyChanged(nameof(Type));
				}
			}
		}

		public string Action {
			get {
				return action;
			}
			set {
				if(action != value) {
					action = value;
					OnPropertyChanged(nameof(Action));
				}
			}
		}

		public string Colour {
			get {
				return colour;
			}
			set {
				if(colour != value) {
					colour = value;
					OnPropertyChanged(nameof(Colour));
				}
			}
		}

		public string Label {
			get {
				return label;
			}
			set {
				if(label != value) {
					label = value;
					OnPropertyChanged(nameof(Label));
				}
			}
		}
	}

	public class KeyProfileViewModel : ViewModelBase {
		readonly System.Windows.Threading.Dispatcher Dispatcher;

		/// <summary>
		/// Key types in this set are hidden on every handle, in addition to those Fill already
		/// leaves out.
		/// </summary>
		public HashSet<KeyType> KeyTypeFilter = new HashSet<KeyType>();
		/// <summary>
		/// SelectTouch and Any keys are removed in Fill, so they need no entry here. Any other type
		/// that reaches a handle must be present.
		/// </summary>
		public Dictionary<KeyType, KeyTypeDisplayInfo> KeyTypeDisplayMap = new Dictionary<KeyType, KeyTypeDisplayInfo> {
			{KeyType.Black, new KeyTypeDisplayInfo("Black", "Black") },
			{KeyType.Swop, new KeyTypeDisplayInfo("Blue", "Blue") },
			{KeyType.Flash, new KeyTypeDisplayInfo("Grey", "Grey") },
			{KeyType.Touch, new KeyTypeDisplayInfo("White", "Touch") }
		};
		public KeyProfileViewModel() {
			// Captured on the constructing thread so that info_Updated can run Fill on that
			// thread.
			Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
		}

		KeyProfileStateInfo info;
		public KeyProfileStateInfo Info {
			get {
				return info;
			}
			set {
				// Assigning the same object again does nothing. Otherwise the Updated handler
				// moves from the old info to the new one, so only the current info can trigger a
				// refill, and the lists are rebuilt at once.
				if(info != value) {
					if(info != null) {
						info.Updated -= info_Updated;
					}

					info = value;

					if(info != null) {
						info.Updated += info_Updated;
					}

					Fill();
				}
			}
		}

		ObservableCollection<HandleKeyProfileViewModel> handleTypes = new ObservableCollection<HandleKeyProfileViewModel>();

		private void Fill() {
			// Without a profile, the existing handle view models are disposed and removed rather
			// than left showing stale keys.
			if(Info == null || Info.Info == null) {
				HandleProfiles.DisposeAndClear();
				return;
			}

			// Yields one group, and so one HandleKeyProfileViewModel, per HandleType. SelectTouch and
			// Any keys and the whole Timeline handle type are left out.
			var groups = from k in Info.Info.Actions
						 where
							k.Key.Type != KeyType.SelectTouch &&
							k.Key.Type != KeyType.Any &&
							k.Key.HandleType != "Timeline"
						 group k by k.Key.HandleType;

			HandleProfiles.SyncModels(groups, (info, model) => {
				
				model.Fill(info.Key, info, KeyTypeFilter, KeyTypeDisplayMap);
				
			});
		}

		private void info_Updated(object sender, EventArgs e) {
			// Fill runs directly when already on the owning thread. Otherwise it is queued with
			// BeginInvoke, so the raising thread does not wait for it.
			if(Dispatcher.CheckAccess()) {
				Fill();
			} else {
				Dispatcher.BeginInvoke(new Action(Fill));
			}
		}

		public ObservableCollection<HandleKeyProfileViewModel> HandleProfiles {
			get {
				return handleTypes;
			}
			set {
				if(handleTypes != value) {
					handleTypes = value;
					OnPropertyChanged(nameof(HandleProfiles));
				}
			}
		}

		protected override void OnDispose() {
			try
			{
				// Setting Info to null detaches the Updated handler and clears HandleProfiles. The
				// finally block makes sure base disposal still runs if that throws.
				Info = null;
				
			}
			finally
			{
				base.OnDispose();
			}
		}
	}
}
