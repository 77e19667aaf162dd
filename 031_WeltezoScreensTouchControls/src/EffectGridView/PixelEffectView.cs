/*
 * A layout control that shows the selected pixel-map effects in a DataGrid, with effect rows
 * followed by their layers, elements and animations, and one column per property.
 * OnPropertiesChanged runs on the UI thread and reads the "ViewPixelEffectHandles" list. A changed
 * list triggers the inherited Fill, and FillElements rebuilds ElementViewModels depth-first and
 * passes the visible property types to FillColumnHeaders. Releasing on a row header fires
 * EffectSelected with the owning effect's id, found by walking back through the rows. Other
 * releases fire the edit-property event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.General.WpfControlLibrary;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Triggers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    [LayoutControl("PixelEffectView")]
    [TemplatePart(Name = TemplatePartName, Type = typeof(DataGrid))]
    public class PixelEffectView : EffectGridView
    {
        /// <summary>
        /// Must match the DataGrid name in the control template; until it is found, incoming handle
        /// lists are ignored.
        /// </summary>
        public const string TemplatePartName = "PART_PixelEffectGrid";

        static PixelEffectView()
        {
            // Registered with a null default, so the constructor gives each instance its own
            // collection.
            ElementViewModelsProperty = DependencyProperty.Register("ElementViewModels", typeof(ObservableCollection<PixelEffectElementViewModel>), typeof(PixelEffectView),
                                                                    new UIPropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PixelEffectView), new FrameworkPropertyMetadata(typeof(PixelEffectView)));
        }

        public PixelEffectView()
        {
            ElementViewModels = new ObservableCollection<PixelEffectElementViewModel>();
        }

        protected override void RegisterInterface()
        {
            Provider.TryRegisterEvent("EffectViewControl.EffectSelected");
        }

        /// <summary>
        /// The active/enabled pixel effect
        /// </summary>
        private List<PixelMapEffectHandle> selectedPixelEffectHandles = new List<PixelMapEffectHandle>();

        /// <summary>
        /// The active/enabled pixel effect
        /// </summary>
        private List<PixelMapEffectHandle> SelectedPixelEffectHandles
        {
            get { return selectedPixelEffectHandles; }
            // Null is ignored, and so is a list with equal handles in the same order. [A,B]
            // replaced by [B,A] refills the rows. An empty list sent while the field is still
            // empty does not.
            set
            {
                if (value != null &&
                    selectedPixelEffectHandles != null &&
                    !selectedPixelEffectHandles.SequenceEqual(value))
                {
                    SetSelectedPixelEffectHandles(value);
                }
            }
        }

        /// <summary>
        /// Sets the PixelEffectElementCollection based on the provided pixel effect
        /// </summary>
        /// <param name="value">The pixel effect to take elements from, if null the collection is not refilled</param>
        private void SetSelectedPixelEffectHandles(List<PixelMapEffectHandle> value)
        {
            // The list reference itself is stored. If a caller changes that same list and sends it
            // again, the comparison is with itself, so no refill happens.
            selectedPixelEffectHandles = value;

            if (selectedPixelEffectHandles != null)
            {
                Fill();
            }
        }

        protected override void OnPropertiesChanged()
        {
            if (Dispatcher.CheckAccess())
            {
                if (Properties == null)
                {
                    return;
                }

                // Handles are applied only once Grid exists; OnApplyTemplate calls this method
                // again after finding the grid.
                base.OnPropertiesChanged();

                if (Properties.ContainsKey("ViewPixelEffectHandles"))
                {
                    if (Grid != null)
                    {
                        // The direct cast throws if the value is not a List<PixelMapEffectHandle>.
                        SelectedPixelEffectHandles = (List<PixelMapEffectHandle>)Properties["ViewPixelEffectHandles"].Value;
                    }
                }
            }
            else
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged), null);
        }

        /// <summary>
        /// A row-header release selects the effect that owns the row, so layer and element
        /// rows send their effect's Id. Other releases start property editing.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (e.OriginalSource is UIElement)
            {
                DataGridRowHeader gridRowHeader = VisualTreeHelperExtended.FindVisualParent<DataGridRowHeader>((UIElement)e.OriginalSource);
                if (gridRowHeader != null)
                {
                    EffectGridElementViewModel ge = gridRowHeader.Content as EffectGridElementViewModel;
                    // A row header whose content is not a grid row view model fires nothing.
                    if (ge != null)
                    {
                        ContextExecutor.FireEvent("EffectViewControl.EffectSelected", new ActionParameter("EffectId", FindOwningEffect(ge).Id));
                    }
                }
                else
                {
                    FireEditPropertyEvent();
                }
            }
        }

        /// <summary>
        /// Walks back from the row to the nearest effect row, since effect rows precede their children.
        /// </summary>
        private EffectInfoBase FindOwningEffect(EffectGridElementViewModel row)
        {
            // A row not found in the list gives index -1. The loop is then skipped and the row's
            // own info is returned.
            int index = ElementViewModels.IndexOf(row as PixelEffectElementViewModel);
            for (int i = index; i >= 0; i--)
            {
                EffectInfoBase info = ElementViewModels[i].ComponentInfo;
                // Compares by reference with each selected handle's effect. With rows [E1, L1, E2,
                // L2], clicking L2 (index 3) walks back to E2 at index 2. An effect row matches
                // itself at once.
                if (selectedPixelEffectHandles.Any(h => ReferenceEquals(h.Info.EffectInfo.Effect, info)))
                {
                    return info;
                }
            }
            return row.ComponentInfo;
        }

        #region ElementViewModels Property

        /// <summary>
        /// The dependency property behind the ElementViewModels property
        /// </summary>
        public static readonly DependencyProperty ElementViewModelsProperty;

        /// <summary>
        /// A collection of view models used to populate the effect grid with effects, layers, elements and animations
        /// </summary>
        public ObservableCollection<PixelEffectElementViewModel> ElementViewModels
        {
            get { return (ObservableCollection<PixelEffectElementViewModel>)GetValue(ElementViewModelsProperty); }
            set { SetValue(ElementViewModelsProperty, value); }
        }

        #endregion ElementViewModels Property

        public override void OnApplyTemplate()
        {
            try
            {
                // Exceptions are logged and not rethrown, leaving Grid null.
                base.OnApplyTemplate();
                Grid = Template.FindName(TemplatePartName, this) as DataGrid;
                OnPropertiesChanged();
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Unlike the key-frame view, the headers are refilled even when no effect is selected;
        /// they are then refilled with no property types.
        /// </summary>
        protected override void FillElements()
        {
            ElementViewModels.Clear();
            Dictionary<string, ElementPropertyViewModel> propertyTypes = new Dictionary<string, ElementPropertyViewModel>();
            for (int i = 0; i < SelectedPixelEffectHandles.Count; i++)
            {
                PixelMapEffectHandle eachEffectHandle = selectedPixelEffectHandles[i];
                // The effect row gets the handle's group ids and no parent; SetIndentation makes
                // it its own parent.
                PixelEffectElementViewModel pixelEffectElementViewModel = AddPixelEffectElementModelAndSetProperties(eachEffectHandle.Info.EffectInfo.Effect, null, ref propertyTypes, eachEffectHandle.Info.EffectInfo.GroupIds);
                foreach (var layer in eachEffectHandle.Info.EffectInfo.Effect.Layers)
                {
                    // A layer with no elements gets no row at all, and neither do its properties.
                    if (layer.Elements.Count != 0)
                    {
                        PixelEffectElementViewModel layerVM = AddPixelEffectElementModelAndSetProperties(layer, pixelEffectElementViewModel, ref propertyTypes, null);
                        foreach (var element in layer.Elements)
                        {
                            PixelEffectElementViewModel elementViewModel = AddPixelEffectElementModelAndSetProperties(element, layerVM, ref propertyTypes, null);
                            foreach (var animation in element.Animations)
                            {
                                AddPixelEffectElementModelAndSetProperties(animation, elementViewModel,
                                                                                ref propertyTypes, null);
                            }
                        }
                    }
                }
            }

            FillColumnHeaders(propertyTypes.Values);
        }

        /// <summary>
        /// Appends the row so that grid order follows call order. Properties with a non-empty
        /// display value are recorded, and a later row overwrites an earlier one with the same id.
        /// </summary>
        private PixelEffectElementViewModel AddPixelEffectElementModelAndSetProperties(EffectInfoBase componentInfo, PixelEffectElementViewModel parent, ref Dictionary<string, ElementPropertyViewModel> propertyTypes, IEnumerable<int> groupIds)
        {
            PixelEffectElementViewModel result = new PixelEffectElementViewModel(componentInfo, parent, NumberOfWheels, ContextExecutor, groupIds);

            ElementViewModels.Add(result);
            foreach (var y in result.Properties)
            {
                if (y.Value.DisplayValue != String.Empty)
                    propertyTypes[y.Key] = y.Value;
            }

            return result;
        }

        public override void Dispose()
        {
            // Each row view model is disposed after the base view.
            base.Dispose();
            foreach (var pixelEffectElementViewModel in ElementViewModels)
            {
                pixelEffectElementViewModel.Dispose();
            }
        }
    }
}
