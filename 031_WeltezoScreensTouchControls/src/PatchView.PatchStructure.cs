/*
 * Keeps the patch view's exchange mapping screen in step with the exchange controller. It loads
 * the destination fixture type, its source fixtures and the context exchange, then builds the
 * source and destination control lists, the functions of the selected controls and the connection
 * lines between mapped functions. Data runs from ReSyncMappingGrid through ReSyncSourceFixtures
 * and ReSyncFixtureNames into ReSyncControls, and from the control selection through
 * ReSyncFunctions into ReSyncConnectionLines. Most methods that touch bound collections check
 * Dispatcher access first; on another thread they re-post themselves with BeginInvoke and return
 * at once, so the work happens later on the UI thread. The Selected flags on the view models are
 * the shared state: the selected controls decide which functions get loaded, and resyncing clears
 * those flags, so selection has to be reapplied afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Triggers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.ExchangeDisplay;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers;
using Point = System.Windows.Point;

namespace Weltezo.Screens.Touch.Controls
{
	public partial class PatchView : SkinableScreenControl, IPatchViewFilter
	{
		/// <summary>
		/// Marks the exchange as changed, clears every function selection and rebuilds the function
		/// lists from the current control selection. It then reselects the given function together
		/// with the destinations it now maps to.
		/// </summary>
		private void BreakFunctionMapping(ExchangeFunctionViewModel function, bool source)
		{
			List<ExchangeFunctionViewModel> selectedSourceFunctions = new List<ExchangeFunctionViewModel>();

			selectedSourceFunctions = SourceFunctions.Where(func => func.Selected).ToList();

			UnsavedChanges = true;

			if(source)
			{
				List<ExchangeFunctionViewModel> selectedDestinationFunctions =
					DestinationFunctions.Where(f => f.Selected).Cast<ExchangeFunctionViewModel>().ToList();
			}
			else
			{
				List<ExchangeFunctionViewModel> selectedDestinationFunctions =
					SourceFunctions.Where(func => func.Selected).ToList();
			}

			// Clearing first means the rebuilt lists come back with only the function passed in
			// selected, which SelectMappedFunction sets.
			ResetFunctionSelection();
			ReSyncFunctions();
			SelectMappedFunction(function);
		}

		/// <summary>
		/// Rebuilds the control lists, which clears their selection, then restores the last
		/// selected control by Id so the function lists follow it. When lastSelectedControl.Value
		/// is true the Id is looked up among source controls, otherwise among destination controls.
		/// </summary>
		private void RefreshMappings(bool reset)
		{
			if (Dispatcher.CheckAccess() == false)
			{
				// Re-posts itself to the UI thread with the same argument and returns, so the
				// refresh runs after the caller has moved on.
				Dispatcher.BeginInvoke(new BooleanHandler(RefreshMappings), reset);
				return;
			}

			ReSyncControls();
			if (lastSelectedControl.Value)
			{
				ExchangeControlViewModel control = SourceControls.FirstOrDefault(c => c.Id == lastSelectedControl.Key);

				if (control != null)
				{
					SelectControlsFromSource(control);
				}
			}
			else
			{
				ExchangeControlViewModel control = DestinationControls.FirstOrDefault(c => c.Id == lastSelectedControl.Key);

				if (control != null)
					SelectControlsFromDestination(control);
			}
			// ReSyncFunctions loads functions only for controls whose Selected flag is set, so it
			// runs after the selection is restored. This also covers an Id that is no longer
			// present, when nothing was reselected.
			ReSyncFunctions();
		}

		/// <summary>
		/// Rebuilds the whole mapping screen for the selected destination fixture type, starting
		/// from a freshly cleared and rebuilt controller cache.
		/// </summary>
		private void ReSyncMappingGrid()
		{
			ExchangeController.ClearCache();
			ExchangeController.UpdateCache();

			// A type Id of 0 means nothing is chosen. A chosen type whose model no longer exists
			// is handled the same way: the names are reset and the first destination type that has
			// exchanges is picked.
			if (SelectedFixtureTypeId == 0)
			{
				InitialiseFixtureNames();
				SelectFirstDestinationFixture();
			}
			else if (Fixtures.GetFixtureModel(SelectedFixtureTypeId) == null)
			{
				InitialiseFixtureNames();
				SelectFirstDestinationFixture();
			}

			if (SelectedFixtureTypeId != 0)
			{
				AcwFixtureModelInformation destinationFixtureInfo = Fixtures.GetFixtureModel(SelectedFixtureTypeId);

				if (destinationFixtureInfo != null)
				{
					List<int> fixtureIds = Fixtures.TitanFixtures.GetFixturesOfModel(SelectedFixtureTypeId);

					// With no fixtures of this model the context exchange is cleared, so
					// ReSyncControls below empties both control lists.
					if ((fixtureIds == null) || (fixtureIds.Count <= 0))
					{
						InitialiseFixtureNames();
		
						ExchangeController.SetContextExchange(null);
					}
					else
					{
						// The first fixture of the model stands for the destination fixture.
						currentDestFixId = fixtureIds.First();

						List<AcwFixtureExchangeInformation> exchangedFixtures =
							ExchangeController.GetExchangesFromDestinationFixture(destinationFixtureInfo.Model);
						
						// ReSyncSourceFixtures sets the context exchange that ReSyncFixtureNames
						// and ReSyncControls then read, so it has to run first.
						ReSyncSourceFixtures(exchangedFixtures);
						ReSyncFixtureNames();
					}
				}
			}

			// Runs on every path, including when no type is selected, so the control lists match
			// whatever context exchange is now set.
			ReSyncControls();
		}

		/// <summary>
		/// Fills SourceFixtures from the exchanges and selects the first one. It then makes the
		/// first exchange's names the context exchange, or passes null when the list is empty.
		/// </summary>
		private void ReSyncSourceFixtures(List<AcwFixtureExchangeInformation> exchangedFixtures)
		{
			int loop = 0;
			
			// Update the list of source fixtures
			SourceFixtures.SyncModels(exchangedFixtures, 
				(info, type) =>
				{
					type.Name = info.NameInformation.SourceName;
					// Colours cycle through TypeColours. With three colours the fixtures get
					// colours 0, 1, 2, 0 and so on, because loop wraps back to 0 once it reaches
					// the count.
					type.Colour = TypeColours[loop].ToWpfColour();
					type.Selected = false;
	
					if (++loop >= TypeColours.Count())
					{
						loop = 0;
					}
				});

			// Guarded because SelectSourceFixture falls back to SourceFixtures.First(), which
			// needs a non-empty list.
			if (SourceFixtures.Count > 0)
			{
				SelectSourceFixture(SourceFixtures.First().Name);
			}

			ExchangeController.SetContextExchange(exchangedFixtures.FirstOrDefault()?.NameInformation);
		}

		/// <summary>
		/// Builds the two header texts from the context exchange's manufacturer, name and mode.
		/// With no context exchange, both texts fall back to InitialiseFixtureNames.
		/// </summary>
		private void ReSyncFixtureNames()
		{
			AcwExchangeNameInformation fixtureNames = ExchangeController.GetContextNameInformation();

			if (fixtureNames == null)
			{
				InitialiseFixtureNames();

				return;
			}

			SourceFixtureName = "Source Fixture: " + fixtureNames.SourceManufacturer + " " + fixtureNames.SourceName + " " +
			                    fixtureNames.SourceMode;
			DestinationFixtureName = "Destination Fixture: " + fixtureNames.DestinationManufacturer + " " + fixtureNames.DestinationName + " " +
			                         fixtureNames.DestinationMode;
		}

		/// <summary>
		/// Rebuilds both control lists from the context exchange, sorted by the current sort mode.
		/// </summary>
		private void ReSyncControls()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new VoidHandler(ReSyncControls));
				return;
			}

			AcwFixtureExchangeInformation exchangeInfo = ExchangeController.GetContextExchange();

			// Without a context exchange there is nothing to map, so both lists are disposed and
			// emptied and nothing counts as unsaved.
			if (exchangeInfo == null)
			{
				SourceControls.DisposeAndClear();
				DestinationControls.DisposeAndClear();

				UnsavedChanges = false;

				return;
			}

			UnsavedChanges = exchangeInfo.UnsavedChanges;

            IComparer<AcwExchangeControlInformation> sortCompare;
            // Attribute mode sorts by controlNameComparer and every other mode by controlCompare.
            // The same comparer orders both sides.
            if (ExchangeSortMode == FixtureExchangeSortMode.Attribute)
            {
		        sortCompare = controlNameComparer;
            }
            else
            {
                sortCompare = controlCompare;
            }

            SourceControls.SyncModels(exchangeInfo.SourceFixtureControls.Values.OrderBy(i => i, sortCompare),
				(att, model) =>
				{
					model.DmxOffset = att.DmxOffset;
					model.ControlName = att.Name;
					model.Id = att.Id;
					// Selected is reset on every rebuild, so callers such as RefreshMappings
					// reapply the selection afterwards. A control is flagged Unmapped when no
					// mapped control in the exchange refers to its Id.
					model.Selected = false;
					model.Unmapped = !exchangeInfo.MappedControls.Any(c => c.HasSourceControl(att.Id));
				});

			DestinationControls.SyncModels(exchangeInfo.DestinationFixtureControls.Values.OrderBy(i => i, sortCompare),
				(att, model) =>
				{
					model.DmxOffset = att.DmxOffset;
					model.ControlName = att.Name;
					model.Id = att.Id;
					model.Selected = false;
					model.Unmapped = !exchangeInfo.MappedControls.Any(c => c.HasDestinationControl(att.Id));
				});
		}

		/// <summary>
		/// Builds the function lists for the selected controls and links each destination range to
		/// the source function that feeds it. It then redraws the connection lines.
		/// </summary>
		private void ReSyncFunctions()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new VoidHandler(ReSyncFunctions));
				return;
			}

			// Selection is read before anything is rebuilt, and these two lists decide which
			// functions are loaded below.
			List<ExchangeControlViewModel> sourceControls = SourceControls.Where(c => c.Selected).ToList();
			List<ExchangeControlViewModel> destinationControls = DestinationControls.Where(c => c.Selected).ToList();

			AcwFixtureExchangeInformation exchangeInfo = ExchangeController.GetContextExchange();

			if (exchangeInfo == null)
			{
				SourceFunctions.DisposeAndClear();
				DestinationFunctions.DisposeAndClear();

				UnsavedChanges = false;
				return;
			}

            List<FixtureControlFunctionInformation> sourceFunctionInfos = new List<FixtureControlFunctionInformation>();
            List<FixtureControlFunctionInformation> destinationFunctionInfos = new List<FixtureControlFunctionInformation>();

			UnsavedChanges = exchangeInfo.UnsavedChanges;

			AcwExchangeMappedControlBase selectedMapping = null;

			// When only destination controls are selected, only their functions are loaded and no
			// mapping is looked up. Otherwise each selected source control's functions are loaded,
			// and the first mapping containing any of those controls becomes selectedMapping.
			if ((destinationControls.Count > 0) && (sourceControls.Count == 0))
			{
				foreach (ExchangeControlViewModel control in destinationControls)
				{
					destinationFunctionInfos.AddRange(ExchangeController.GetAllControlFunctions(control.Id, false, 0));
				}
			}
			else
			{
				foreach (ExchangeControlViewModel control in sourceControls)
				{
					sourceFunctionInfos.AddRange(ExchangeController.GetAllControlFunctions(control.Id, true, 0));

					if (selectedMapping == null)
					{
						selectedMapping = exchangeInfo.MappedControls.FirstOrDefault(m => m.HasSourceControl(control.Id));
					}
				}

				foreach (ExchangeControlViewModel control in destinationControls)
				{
					destinationFunctionInfos.AddRange(ExchangeController.GetAllControlFunctions(control.Id, false, 0));
				}
			}

			// Update the available source functions
			int index = 0;

			// A multi-source mapping of Fixed matching type shows its fixed points on the source
			// side instead of per-control functions, so the gathered source infos are discarded.
			if ((selectedMapping != null) && (selectedMapping is AcwExchangeMultiSourceControl)
				&& (selectedMapping.MatchingType == AcwMatchingType.Fixed))
			{
                sourceFunctionInfos.Clear();

				SourceFunctions.SyncModels(((AcwExchangeMultiSourceControl)selectedMapping).SourceFixedPoints,
					(func, model) =>
					{
						model.IsSource = true;
						model.FunctionInfo = null;
                        model.ShowSourceFixedPoint(func, exchangeInfo.SourceFixtureControls);
						model.MappedTo.Clear();
						// index is captured by the lambda and rises once per model, and the modulo
						// wraps it. With four colours, the fifth function reuses the first colour.
						model.IdColour = TypeColours[index++ % TypeColours.Length].ToWpfColour();
					});
			}
			else
			{
				SourceFunctions.SyncModels(sourceFunctionInfos,
					(func, model) =>
					{
						model.IsSource = true;
						model.FunctionInfo = func;
						model.MappedTo.Clear();
						model.IdColour = TypeColours[index++ % TypeColours.Length].ToWpfColour();
						// Every source function starts unmapped; the range loop below clears the
						// flag on each one that a destination range points to.
						model.Unmapped = true;
					});
			}

			DestinationFunctions.SyncModels(destinationFunctionInfos,
				(func, model) =>
				{
					model.IsSource = false;
					model.FunctionInfo = func;

					// Incoming mappings are added only when a mapping was found from the source
					// selection, so a destination-only selection adds none.
					if (selectedMapping != null)
					{
						model.AddIncomingMappings(selectedMapping.HasDestinationFunction(func.ControlId, func.Id));
					}
				});

			//Update the range info on the destinations
			foreach (ExchangeDestinationFunctionViewModel destinationFunctionModel in DestinationFunctions)
			{
				foreach (ExchangeFunctionRangeViewModel functionMap in destinationFunctionModel.Ranges)
				{
					// Each range is attached to the first source function that MatchFunction
					// accepts. A range with no match stays unlinked and gets no line.
					ExchangeFunctionViewModel function = SourceFunctions.FirstOrDefault(f => MatchFunction(functionMap, f));

					if (function != null)
					{
						function.MappedTo.Add(functionMap);
						function.Unmapped = false;
					}
				}
			}

			// Runs last because it builds the lines from the MappedTo lists filled just above.
			ReSyncConnectionLines();
		}

		/// <summary>
		/// For a multi-source mapping, the function's fixed-point SourceValues are compared with
		/// the mapping's using ==. For any other mapping, both the control Id and the function Id
		/// must equal the mapping's source control and source function.
		/// </summary>
		private static bool MatchFunction(ExchangeFunctionRangeViewModel functionDestinationRangeModel, ExchangeFunctionViewModel f)
		{
			AcwFunctionMappingBase functionMapping = functionDestinationRangeModel.Info;

			if (functionMapping is AcwMultiSourceFunctionMapping)
			{
				return f.SourceFixedPointInfo.SourceValues == ((AcwMultiSourceFunctionMapping)functionMapping).SourceValues;
			}

			return (f.ControlId == functionMapping.SourceControl && f.Id == functionMapping.SourceFunction);
		}

		/// <summary>
		/// Creates one line for each pair of a non-header source function and a range it maps to.
		/// The lines' vertical offsets are spread evenly and centred on 0.5.
		/// </summary>
		private void ReSyncConnectionLines()
		{
            List<KeyValuePair<ExchangeFunctionViewModel, ExchangeFunctionRangeViewModel>> connectedFunctions = new List<KeyValuePair<ExchangeFunctionViewModel, ExchangeFunctionRangeViewModel>>();
			
			foreach (ExchangeFunctionViewModel source in
				SourceFunctions.Where(f => f.IsHeader == false))
			{
				foreach (ExchangeFunctionRangeViewModel target in source.MappedTo)
				{
					connectedFunctions.Add(new KeyValuePair<ExchangeFunctionViewModel, ExchangeFunctionRangeViewModel>(source, target));
				}
			}

			// Create some space above and below
			double totalCount = connectedFunctions.Count * 1.1;

			int position = 0;

			// Ideally, when we have 1 connection line we would want this to be central
			// it doesn't make much sense to have a line sticking up or down that is at a diagonal angle
			double centreingOffset = (1.0 - ((connectedFunctions.Count - 1) / totalCount)) / 2;

			ConnectionLines.SyncModels(connectedFunctions,
				(att, model) =>
				{
					// With 3 lines, totalCount is 3.3 and centreingOffset is (1 - 2/3.3)/2, about
					// 0.197, which gives offsets of about 0.197, 0.5 and 0.803. With 1 line the
					// offset is exactly 0.5.
					double connectionOffset = (position / totalCount) + centreingOffset;

					model.Source = att.Key;
					// The offset is stored on the source function itself, so a source with several
					// ranges ends up holding the offset of its last line.
					model.Source.ConnectionOffset = connectionOffset;
					model.Destination = att.Value;

					position++;
				});
		}

		private void SetEditMode(bool editMode)
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new BooleanHandler(SetEditMode), editMode);
				return;
			}

			InEditMode = editMode;
		}

		/// <summary>
		/// Clears selection in two stages. A call with any function selected clears only the
		/// function selection; a call with none selected clears the control selection and removes
		/// all functions and lines.
		/// </summary>
		private void OnSelectionCleared()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new VoidHandler(OnSelectionCleared));
				return;
			}

			if (SourceFunctions.Any(f => f.Selected) || DestinationFunctions.Any(f => f.Selected))
			{
				ResetFunctionSelection();
			}
			else
			{
				ResetSelection();
				RemoveFunctionsAndConnections();
			}

			// In range edit mode the wheels are sent an empty function mapping, so they no longer
			// show the cleared selection.
			if (InRangeEditMode)
			{
				ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
					new ActionParameter("Function", new AcwFunctionMappingBase()));
			}
		}

		/// <summary>
		/// Clears the cell selection in both grids and the Selected flag on every control view
		/// model, which ReSyncFunctions reads.
		/// </summary>
		public void ResetSelection()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new VoidHandler(ResetSelection));
				return;
			}

			SourceControlsGrid.UnselectAllCells();
			DestinationControlsGrid.UnselectAllCells();

			foreach (ExchangeControlViewModel control in SourceControls)
			{
				control.Selected = false;
			}

			foreach (ExchangeControlViewModel control in DestinationControls)
			{
				control.Selected = false;
			}
		}

		/// <summary>
		/// Clears function selection in both list boxes and the Selected flag on every source and
		/// destination function.
		/// </summary>
		public void ResetFunctionSelection()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new VoidHandler(ResetFunctionSelection));
				return;
			}

			sourceFunctionsListBox.UnselectAll();
			DestinationFunctionsListBox.UnselectAll();

			foreach (ExchangeFunctionViewModel function in SourceFunctions)
			{
				function.Selected = false;
			}

			foreach (ExchangeDestinationFunctionViewModel function in DestinationFunctions)
			{
				function.Selected = false;
			}
		}

		/// <summary>
		/// Empties the function and connection collections without rebuilding them; they stay empty
		/// until ReSyncFunctions runs again.
		/// </summary>
		private void RemoveFunctionsAndConnections()
		{
			if (Dispatcher.CheckAccess() == false)
			{
				Dispatcher.BeginInvoke(new VoidHandler(RemoveFunctionsAndConnections));
				return;
			}

			SourceFunctions.Clear();
			DestinationFunctions.Clear();
			ConnectionLines.Clear();
		}

		/// <summary>
		/// Clears all control and function selection before a new control selection is applied.
		/// </summary>
		private void SelectSingleControl(ExchangeControlViewModel control)
		{
			ResetSelection();
			ResetFunctionSelection();
		}

		/// <summary>
		/// Selecting a source control selects, on both sides, every control in the first mapping
		/// that contains it; an unmapped control is selected alone. ReSyncFunctions then loads the
		/// functions for the new selection.
		/// </summary>
		private void SelectControlsFromSource(ExchangeControlViewModel srcControl)
		{
			SelectSingleControl(srcControl);

			List<AcwExchangeMappedControlBase> mappedControls = ExchangeController.GetMappedControl(srcControl.Id, true);

			if (mappedControls.Count > 0)
			{
				// Only the first mapping is used, even if the controller returns several.
				foreach (AcwExchangeMappedControlBase mapping in mappedControls.Take(1))
				{
					foreach(ExchangeControlViewModel control in SourceControls)
					{
						control.Selected = mapping.HasSourceControl(control.Id);
					}

					foreach (ExchangeControlViewModel control in DestinationControls)
					{
						control.Selected = mapping.HasDestinationControl(control.Id);
					}
				}
			}
			else
			{
				srcControl.Selected = true;
			}

			ReSyncFunctions();
		}

		/// <summary>
		/// Mirrors SelectControlsFromSource but starts from a destination control, passing false to
		/// the lookup.
		/// </summary>
		private void SelectControlsFromDestination(ExchangeControlViewModel destControl)
		{
			SelectSingleControl(destControl);

			List<AcwExchangeMappedControlBase> mappedControls = ExchangeController.GetMappedControl(destControl.Id, false);

			if (mappedControls.Count > 0)
			{
				foreach (AcwExchangeMappedControlBase mapping in mappedControls.Take(1))
				{
					foreach (ExchangeControlViewModel control in SourceControls)
					{
						control.Selected = mapping.HasSourceControl(control.Id);
					}

					foreach (ExchangeControlViewModel control in DestinationControls)
					{
						control.Selected = mapping.HasDestinationControl(control.Id);
					}
				}
			}
			else
			{
				destControl.Selected = true;
			}

			ReSyncFunctions();
		}

		private void SelectSingleFunction(ExchangeFunctionViewModel function)
		{
			ResetFunctionSelection();

			function.Selected = true;
		}

		/// <summary>
		/// Selects the given function alone, plus the parent destination function of every range it
		/// maps to, then rebuilds the connection lines.
		/// </summary>
		public void SelectMappedFunction(ExchangeFunctionViewModel Function)
		{
			SelectSingleFunction(Function);

			foreach (ExchangeFunctionRangeViewModel mappedTo in Function.MappedTo)
			{
				mappedTo.Parent.Selected = true;
			}

			ReSyncConnectionLines();
		}

		/// <summary>
		/// Selects the source fixture whose Name equals srcName and deselects the rest. If none
		/// matches, the first fixture is selected, so the list must not be empty.
		/// </summary>
		private void SelectSourceFixture(string srcName)
		{
			// Select the fixture
			if (SourceFixtureListBox != null)
			{
				SourceFixtureListBox.UnselectAll();
			}

			foreach (ExchangeSourceViewModel sourceType in SourceFixtures)
			{
				if (sourceType.Name == srcName)
				{
					sourceType.Selected = true;
				}
				else
				{
					sourceType.Selected = false;
				}
			}

			if (SourceFixtures.Where(s => s.Selected).FirstOrDefault() == null)
			{
				SourceFixtures.First().Selected = true;
			}
		}

		/// <summary>
		/// A SelectedIndex of -1 (nothing) or 0 both count as unselected. The first fixture type
		/// with at least one exchange becomes the selection; if none has one, SelectedFixtureTypeId
		/// keeps its old value.
		/// </summary>
		private void SelectFirstDestinationFixture()
		{
			// If we don't have a destination fixture selected, select the first one in the list
			if ((DestinationFixtureListBox != null) && (DestinationFixtureListBox.SelectedIndex <= 0))
			{
				foreach (FixtureTypeViewModel t in FixtureTypes)
				{
					if (ExchangeController.GetExchangesFromDestinationFixture(t.Name).Count > 0)
					{
						SelectedFixtureTypeId = t.Id;
						break;
					}
				}

				// Pushes the chosen Id back into the list box selection.
				ReSyncFixtureTypeSelection();
			}
		}

		/// <summary>
		/// Moves the list box to the item matching SelectedFixtureTypeId. If that type is not in
		/// FixtureTypes, the Id falls back to the first list box item's Id instead, and the list
		/// box index is left unchanged.
		/// </summary>
		private void ReSyncFixtureTypeSelection()
		{
			if (DestinationFixtureListBox != null)
			{
				FixtureTypeViewModel selectedType = FixtureTypes.Where(t => t.Id == SelectedFixtureTypeId).FirstOrDefault();

				if (selectedType != null)
				{
					int index = DestinationFixtureListBox.Items.IndexOf(selectedType);

					DestinationFixtureListBox.SelectedIndex = index;
				}
				else if (DestinationFixtureListBox.Items.Count > 0)
				{
					SelectedFixtureTypeId = ((FixtureTypeViewModel)DestinationFixtureListBox.Items[0]).Id;
				}
			}
		}
	}
}
