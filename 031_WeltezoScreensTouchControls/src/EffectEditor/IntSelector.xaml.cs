/*
 * Shows a set of integer choices as buttons and keeps one of them selected, built from an (id,
 * label) list plus an optional default entry. A change to SelectedItem, DefaultValue,
 * DefaultLabel, UnavailableItemLabel or AvailableItems runs SyncItemModels. That method rebuilds
 * the list and updates ItemModels, the IntSelectorItemViewModel collection the buttons show. A
 * click writes the button's ItemId to SelectedItem, which triggers the same rebuild and moves
 * IsSelected to the clicked entry. A selected value missing from the list is added with
 * UnavailableItemLabel and marked as not available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.EffectEditor {
	public partial class IntSelector : UserControl {

		public IntSelector() {
			// Each instance gets its own collection. Otherwise every IntSelector would share the
			// single collection held as the default in ItemModelsProperty's metadata.
			ItemModels = new ObservableCollection<IntSelectorItemViewModel>();
			InitializeComponent();
		}

		public ObservableCollection<IntSelectorItemViewModel> ItemModels {
			get {
				return (ObservableCollection<IntSelectorItemViewModel>)GetValue(ItemModelsProperty);
			}
			set {
				SetValue(ItemModelsProperty, value);
			}
		}

		/// <summary>
		/// Zero means there is no unavailable entry. Once set, it is replaced only by a later
		/// selected value that is also missing from the list, so it can outlast the selection that
		/// caused it.
		/// </summary>
		int unavailableItem = 0;

		public int SelectedItem {
			get {
				return (int)GetValue(SelectedItemProperty);
			}
			set {
				SetValue(SelectedItemProperty, value);
			}
		}

		public int DefaultValue {
			get {
				return (int)GetValue(DefaultValueProperty);
			}
			set {
				SetValue(DefaultValueProperty, value);
			}
		}

		public string DefaultLabel {
			get {
				return (string)GetValue(DefaultLabelProperty);
			}
			set {
				SetValue(DefaultLabelProperty, value);
			}
		}

		public string UnavailableItemLabel {
			get {
				return (string)GetValue(UnavailableItemLabelProperty);
			}
			set {
				SetValue(UnavailableItemLabelProperty, value);
			}
		}

		public List<Tuple<int, string>> AvailableItems {
			get {
				return (List<Tuple<int, string>>)GetValue(AvailableItemsProperty);
			}
			set {
				SetValue(AvailableItemsProperty, value);
			}
		}

		public static readonly DependencyProperty ItemModelsProperty =
			DependencyProperty.Register("ItemModels", typeof(ObservableCollection<IntSelectorItemViewModel>),
			typeof(IntSelector), new UIPropertyMetadata(new ObservableCollection<IntSelectorItemViewModel>()));

		public static readonly DependencyProperty SelectedItemProperty =
		   DependencyProperty.Register("SelectedItem", typeof(int),
			typeof(IntSelector), new UIPropertyMetadata(0, OnItemsChanged));

		public static readonly DependencyProperty DefaultValueProperty =
			DependencyProperty.Register("DefaultValue", typeof(int),
			typeof(IntSelector), new UIPropertyMetadata(0, OnItemsChanged));

		public static readonly DependencyProperty DefaultLabelProperty =
			DependencyProperty.Register("DefaultLabel", typeof(string),
			typeof(IntSelector), new UIPropertyMetadata(string.Empty, OnItemsChanged));

		public static readonly DependencyProperty UnavailableItemLabelProperty =
			DependencyProperty.Register("UnavailableItemLabel", typeof(string),
			typeof(IntSelector), new UIPropertyMetadata(string.Empty, OnItemsChanged));

		public static readonly DependencyProperty AvailableItemsProperty =
			DependencyProperty.Register("AvailableItems", typeof(List<Tuple<int, string>>),
			typeof(IntSelector), new UIPropertyMetadata(null, OnItemsChanged));

		private static void OnItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			var owner = (IntSelector)sender;

			// Every property change resyncs, except a SelectedItem change that arrives while
			// blockSyncFromSelected is true.
			if(!(e.Property.Name == nameof(SelectedItem) && owner.blockSyncFromSelected)) {
				owner.SyncItemModels();
			}
		}

		bool blockSyncFromSelected = false;

		private void SyncItemModels() {

			// Nothing is built until AvailableItems is set, so ItemModels is left unchanged before
			// that.
			if(AvailableItems != null) {
				var items = AvailableItems.ToList();

				if(!string.IsNullOrEmpty(DefaultLabel)) {
					items.Add(new Tuple<int, string>(DefaultValue, DefaultLabel));
				}


				// Example: AvailableItems is (1,"A"),(2,"B"), DefaultLabel is "Off" with
				// DefaultValue 0, and SelectedItem is 5. The list becomes A, B, Off. 5 matches
				// none of these, so unavailableItem becomes 5 and (5, UnavailableItemLabel) is
				// appended. A missing selected value of 0 adds nothing, because zero stands for
				// none.
				if(!items.Any(m => m.Item1 == SelectedItem)) {
					unavailableItem = SelectedItem;
				}

				if(unavailableItem != 0) {
					items.Add(new Tuple<int, string>(unavailableItem, UnavailableItemLabel));
				}


				ItemModels.SyncModels(items, (item, model) => {
					model.ItemId = item.Item1;
					model.ItemName = item.Item2;
					model.IsSelected = item.Item1 == SelectedItem;
					// Only the stored unavailable entry is marked unavailable. When
					// unavailableItem is zero, every entry counts as available.
					model.IsAvailable = item.Item1 != unavailableItem || unavailableItem == 0;

				});
			}
		}

		private void ItemButton_Click(object sender, RoutedEventArgs e) {
			var btn = (Button)sender;
			// A button with no DataContext leaves the selection unchanged.
			if(btn.DataContext != null) {
				SelectedItem = ((IntSelectorItemViewModel)btn.DataContext).ItemId;
			}
		}
	}

	public class IntSelectorItemViewModel : ViewModelBase {
		string itemName = string.Empty;

		public int ItemId {
			get {
				return itemId;
			}
			set {
				if(itemId != value) {
					itemId = value;
					OnPropertyChanged(nameof(ItemId));
				}
			}
		}


		public string ItemName {
			get {
				return itemName;
			}
			set {
				if(itemName != value) {
					itemName = value;
					OnPropertyChanged(nameof(ItemName));
				}
			}
		}

		int itemId;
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

		bool isAvailable = true;

		public bool IsAvailable {
			get {
				return isAvailable;
			}
			set {
				if(isAvailable != value) {
					isAvailable = value;
					OnPropertyChanged(nameof(IsAvailable));
				}
			}
		}
	}
}
