/*
 * A DataGrid template column whose cells show the property view model for the row's item and this
 * column's PropertyId. The static constructor builds one converter and one ancestor binding that
 * every column shares. Each instance joins that binding with a binding to its own PropertyId in a
 * MultiBinding. Every cell it generates is a ContentPresenter whose Content comes through that
 * MultiBinding and is drawn with CellTemplate.
 */
using System;

using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    public class EffectGridElementPropertyColumn : DataGridTemplateColumn
    {
        #region Static Members

        public static readonly DependencyProperty PropertyIdProperty;

        private static readonly PropertyLookupConverter LookupConverter;

        private static readonly Binding EffectElementBinding;

        static EffectGridElementPropertyColumn()
        {
            LookupConverter = new PropertyLookupConverter();
            EffectElementBinding = new Binding("Item");
            PropertyIdProperty = DependencyProperty.Register("PropertyId", typeof(string), typeof(EffectGridElementPropertyColumn), new UIPropertyMetadata(String.Empty));

            // FindAncestor at level 1 resolves from the cell's presenter up to the nearest
            // DataGridRow, so the first value the converter gets is that row's data item.
            EffectElementBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1);
            EffectElementBinding.Mode = BindingMode.OneWay;
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// The source is the column itself and not the cell's data context, because a column is not
        /// in the visual tree; changing PropertyId updates every cell of the column.
        /// </summary>
        private readonly Binding PropertyBinding = new Binding("PropertyId");
        private readonly MultiBinding CellContextBinding = new MultiBinding();

        #endregion

        #region Constructor

        public EffectGridElementPropertyColumn()
        {
            // The order of adding matters: PropertyLookupConverter reads the first value as the
            // row element and the second as the property id.
            CellContextBinding.Bindings.Add(EffectElementBinding);

            PropertyBinding.Source = this;
            PropertyBinding.Mode = BindingMode.OneWay;
            CellContextBinding.Bindings.Add(PropertyBinding);

            CellContextBinding.Converter = LookupConverter;
        }

        #endregion Constructor

        public string PropertyId
        {
            get { return (string)GetValue(PropertyIdProperty); }
            set { SetValue(PropertyIdProperty, value); }
        }

        #region Template Content Loading

        /// <summary>
        /// Display and editing elements are built the same way. When no CellTemplate is set the
        /// result is null, and the cell stays empty.
        /// </summary>
        private FrameworkElement LoadTemplateContent(bool isEditing, object dataItem, DataGridCell cell)
        {
            DataTemplate ct = CellTemplate;

            if (ct != null)
            {
                ContentPresenter contentPresenter = new ContentPresenter();
                // The same MultiBinding object is applied to each new presenter; SetBinding
                // creates a separate binding expression per target, so each cell resolves its own
                // row.
                BindingOperations.SetBinding(contentPresenter, ContentPresenter.ContentProperty, CellContextBinding);
                contentPresenter.ContentTemplate = ct;
                return contentPresenter;
            }

            return null;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return LoadTemplateContent(false, dataItem, cell);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return LoadTemplateContent(true, dataItem, cell);
        }

        #endregion Template Content Loading

        public void Dispose()
        {
        }
    }
}
