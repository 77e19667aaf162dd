/*
 * Builds DataGrid cells whose content is one control taken from the row's item, chosen by a number
 * set on each column. ChannelGridControlColumn makes a ContentPresenter for every cell. It binds
 * the presenter's Content through a MultiBinding of the owning DataGridRow's Item and the column's
 * own ControlId. ControlLookupConverter turns that pair into fixture.GetControl(id), and the
 * column's CellTemplate then renders the result. A separate handler can widen or narrow the column
 * when a watched integer collection gains or loses entries, but only while WidthReduced is set.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Weltezo.Screens.Touch.Controls.ChannelGrid {
	/// <summary>
	/// Expects values[0] to be the row item and values[1] the column's ControlId. A row item that
	/// isn't a FixtureViewModelBase yields null, so the cell shows no content.
	/// </summary>
	public class ControlLookupConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			var fixture = (values[0] as FixtureViewModelBase);
			if(fixture != null) {
				return fixture.GetControl((int)values[1]);
			}
			return null;
		}

		/// <summary>
		/// The cell binding is one-way, so no value is ever sent back.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	public class ChannelGridControlColumn : DataGridTemplateColumn {
		static ControlLookupConverter LookupConverter = new ControlLookupConverter();
		/// <summary>
		/// One instance is shared by every column. It finds the nearest DataGridRow above the
		/// presenter, so each cell reads its own row's item.
		/// </summary>
		static Binding FixtureBinding = new Binding("Item");
		Binding ControlBinding = new Binding("ControlId");
		MultiBinding CellContextBinding = new MultiBinding();
		static DataGridLength reducedColumnWidth = new DataGridLength(20);
		static DataGridLength normalColumnWidth = new DataGridLength(60);

		static ChannelGridControlColumn() {
			// Set in the static constructor so the shared binding is complete before any instance
			// constructor adds it to a MultiBinding.
			FixtureBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1);
			FixtureBinding.Mode = BindingMode.OneWay;			
		}

		

		public ChannelGridControlColumn() {
			CellContextBinding.Bindings.Add(FixtureBinding);
			// The source is the column itself because DataGrid columns are not in the visual tree
			// and have no DataContext to bind from.
			ControlBinding.Source = this;
			ControlBinding.Mode = BindingMode.OneWay;
			CellContextBinding.Bindings.Add(ControlBinding);
			CellContextBinding.Converter = LookupConverter;
		}

		private void ProgrammerControls_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {

			// Nothing changes while WidthReduced is false. When it is set, a collection with any
			// entries restores the width of 60 and an empty one shrinks the column to 20.
			if (WidthReduced) {

				var programmer = sender as ObservableCollection<int>;

				if (programmer != null) {

					if (programmer.Count > 0) {
						if(Width.Value != normalColumnWidth.Value) {
							Width = normalColumnWidth;
						}

					}

					if(programmer.Count == 0) {
						Width = reducedColumnWidth;
					}

				}
			}
		}

	

		public MultiBinding ColumnWidthBinding {
			get {
				return columnWidthBinding;
			}
			set {
				columnWidthBinding = value;
			}
		}

		public bool WidthReduced {
			get {
				return widthReduced;
			}
			set {
				widthReduced = value;
			}
		}

		/// <summary>
		/// ControlId stays -1 until a value is set on the column.
		/// </summary>
		public static readonly DependencyProperty ControlIdProperty =
		DependencyProperty.Register("ControlId", typeof(int),
		  typeof(ChannelGridControlColumn), new UIPropertyMetadata(-1));

		public int ControlId {
			get { return (int)GetValue(ControlIdProperty); }
			set { SetValue(ControlIdProperty, value); }
		}

		/// <summary>
		/// Returns null when no CellTemplate is set, which leaves the cell empty. Each call makes a
		/// new presenter bound to the same CellContextBinding. isEditing, dataItem and cell are not
		/// read, so the editing element is built exactly like the display element.
		/// </summary>
		FrameworkElement LoadTemplateContent(bool isEditing, object dataItem, DataGridCell cell) {

			var cellTemplate = this.CellTemplate;

			if (cellTemplate != null) {

				var presenter = new ContentPresenter();

				BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, CellContextBinding);

				presenter.ContentTemplate = cellTemplate;

				return presenter;
			}

			return null;
		}

		public void Dispose() {

			
		}

		
		MultiBinding columnWidthBinding;
		bool widthReduced = false;

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) {
			return LoadTemplateContent(false, dataItem, cell);
		}
		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) {
			return LoadTemplateContent(true, dataItem, cell);
		}
	}
}
