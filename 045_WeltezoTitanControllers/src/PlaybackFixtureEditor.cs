/*
 * Menu-facing editor for the fixtures and attributes of a cue, registered under both the playback
 * and palette fixture editor namespaces. When the selection's context control changes, it
 * recomputes two menu properties: the kind of function the control's live level uses and whether
 * that level is switched off. Menu actions read the selected controls and the context cue from the
 * shared cue fixture selection and turn them into cue control handles or links. They send changes
 * to the playback controller, then flag or clear the selection. Actions that use the cue library
 * do nothing unless it is connected, and they log communication failures instead of raising them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Shapes;

namespace Weltezo.Titan.Controllers
{
	[MenuProvider("Playbacks.Editor.Fixtures")]
	[MenuProvider("Palettes.Editor.Fixtures")]
	public class PlaybackFixtureEditor : CueEditorItem
	{
		[MenuProperty("ContextAttribute.FunctionType", false)]
		private readonly MenuProperty<FixtureFunctionTypes> contextAttributeFunctionType = new MenuProperty<FixtureFunctionTypes>(FixtureFunctionTypes.Fixed);
		/// <summary>
		/// Null when there is no context control; every reader below treats that as no information.
		/// </summary>
		private IControlStateInfo ContextControlInfo => CueFixtureSelection.ContextControl?.Info;

		public FixtureFunctionTypes ContextAttributeFunctionType
		{
			get => contextAttributeFunctionType.Value;
			private set => contextAttributeFunctionType.Value = value;
		}

		[MenuProperty("ContextAttribute.ValueOff", false)]
		private readonly MenuProperty<bool> contextAttributeValueOff = new MenuProperty<bool>(false);

		public bool ContextAttributeValueOff
		{
			get => contextAttributeValueOff.Value;
			private set => contextAttributeValueOff.Value = value;
		}

		/// <summary>
		/// rootNamespace picks which menu namespace this instance registers under. The handler
		/// keeps both menu properties in step with the selection's context control.
		/// </summary>
		public PlaybackFixtureEditor(string rootNamespace, FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection)
			: base(fixtures, playbacks, selection)
		{
			Provider.RegisterProvider(this, rootNamespace);
			CueFixtureSelection.ContextControlChanged += SelectedControls_FirstSelectedChanged;
		}

		public override void RegisterInterfaces()
		{

		}

		protected override void RefreshProperties()
		{
		}

		private void SelectedControls_FirstSelectedChanged(object sender, EventArgs e)
		{
			UpdateFunctionType();
			UpdateValueOff();
		}

		/// <summary>
		/// Classifies the live level's function. A range of exactly 0 to 100 gives Percentage, any
		/// other range (say 0 to 255) gives Value, and no range gives Fixed. None is used when
		/// there is no control info or no live level, or when the live level's function id is
		/// absent from the control's function table.
		/// </summary>
		private void UpdateFunctionType()
		{
			var controlInfo = ContextControlInfo;

			if (controlInfo?.ControlInfo != null && controlInfo.ControlInfo.HasLiveLevel() &&
			    controlInfo.Functions.ContainsKey(controlInfo.ControlInfo.LiveLevel.FunctionId))
			{
				var function = new FixtureFunction();
				function.SetValues(controlInfo.Functions[controlInfo.ControlInfo.LiveLevel.FunctionId]);

				if (function.HasRange)
				{
					if (function.MinValue == 0 && function.MaxValue == 100)
					{
						ContextAttributeFunctionType = FixtureFunctionTypes.Percentage;
					}
					else
					{
						ContextAttributeFunctionType = FixtureFunctionTypes.Value;
					}
				}
				else
				{
					ContextAttributeFunctionType = FixtureFunctionTypes.Fixed;
				}
			}
			else
			{
				ContextAttributeFunctionType = FixtureFunctionTypes.None;
			}
		}

		private void UpdateValueOff()
		{
			var controlInfo = ContextControlInfo;

			// Off is one flag within Source, so the test masks just that bit; other source bits
			// set alongside it still give true. A missing live level counts as not off.
			if (controlInfo?.ControlInfo?.LiveLevel != null)
			{
				var liveLevel = controlInfo.ControlInfo.LiveLevel;

				if ((liveLevel.Source & ControlValueSource.Off) == ControlValueSource.Off)
				{
					ContextAttributeValueOff = true;
				}
				else
				{
					ContextAttributeValueOff = false;
				}
			}
			else
			{
				ContextAttributeValueOff = false;
			}
		}

		[MenuAction("ContextAttribute.SetFunction", "Set Attribute Function")]
		public void ContextAttributeSetFunction(int functionId)
		{
			// Builds one handle per selected control, all in the context cue. The call passes the
			// function id and no value, so only the function is set.
			var controlHandles = new List<CueControlHandle>();

			foreach (var selectedControl in CueFixtureSelection.SelectedControls)
			{
				controlHandles.Add(Playbacks.CueController.CueFixtureController.CueControlController.GetHandle(CueFixtureSelection.ContextCue.CueId, selectedControl.FixtureId, selectedControl.ControlId));
			}

			Playbacks.SetCueControlValue(Session.CreateToken(), controlHandles, functionId, null);

			CueFixtureSelection.StartNewSelection = true;

			// The function has changed, so the type is recomputed at once instead of waiting for a
			// context change.
			UpdateFunctionType();
		}

		[MenuAction("ContextAttribute.SetFunctionValue", "Set Attribute Value")]
		public void ContextAttributeSetFunctionValue(float value)
		{
			var controlHandles = new List<CueControlHandle>();

			foreach (var selectedControl in CueFixtureSelection.SelectedControls)
			{
				controlHandles.Add(Playbacks.CueController.CueFixtureController.CueControlController.GetHandle(CueFixtureSelection.ContextCue.CueId, selectedControl.FixtureId, selectedControl.ControlId));
			}

			// Passes no function and only the value, the reverse of ContextAttributeSetFunction;
			// the function type is not recomputed here.
			Playbacks.SetCueControlValue(Session.CreateToken(), controlHandles, null, value);

			CueFixtureSelection.StartNewSelection = true;
		}

		[MenuAction("ContextAttribute.SetFunctionByMenuItem", "Set Attribute Value")]
		public void ContextAttributeSetFunctionByMenuItem(object menuItemTag)
		{
			var controlInfo = ContextControlInfo;

			// Uses the same tests as ContextAttributeGetFunctionOptions, so the tag has the type
			// that method stored. That is an int function id when the control has several
			// functions, otherwise a float percentage. When neither test holds, nothing happens.
			if ((controlInfo != null) && (controlInfo.Functions.Count > 1))
			{
				ContextAttributeSetFunction((int) menuItemTag);
			}
			else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
			{
				ContextAttributeSetFunctionValue((float) menuItemTag);
			}
		}

		public delegate float FloatValueHandler();

		[MenuAction("ContextAttribute.GetFunctionValue", typeof(FloatValueHandler), null)]
		public float ContextAttributeGetFunctionValue()
		{
			// Falls back to 0 when any link in the chain, from the context control to the display
			// value, is missing.
			return ContextControlInfo?.ControlInfo?.LiveLevel?.RangeValue?.DisplayValue ?? 0.0F;
		}

		[MenuAction("ContextAttribute.GetFunctionOptions", typeof(MenuItemsStringHandler), null)]
		public List<MenuItem> ContextAttributeGetFunctionOptions(string filterText)
		{
			var functions = new List<MenuItem>();

			var controlInfo = ContextControlInfo;

			// Function items are offered only when the control has more than one function. A
			// percentage control with a single function gets preset levels instead, and anything
			// else gets an empty list.
			if (controlInfo != null && controlInfo.Functions.Count > 1)
			{
				// Word boundaries, followed by the filterText character string.
				var regex = new Regex("(\\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(filterText), RegexOptions.IgnoreCase);
				var isEmptyFilter = (filterText == "");

				// With filter "2", "Gobo2" matches because a letter followed by a digit counts as
				// a start. With filter "red", "Dark Red" matches at a word boundary but "Bored"
				// does not. An empty filter skips the regex and keeps every function.
				foreach (var function in controlInfo.Functions.Values)
				{
					if (isEmptyFilter || regex.Match(function.Name).Success)
					{
						string fixtureFunctionName;
						// Shows the legend from FunctionLegendLookup when there is one for this
						// function id, otherwise the function's own name.
						if (controlInfo.ControlInfo?.FunctionLegendLookup != null)
						{
							if (controlInfo.ControlInfo.FunctionLegendLookup.TryGetValue(function.Id, out var fixtureFunctionLegend))
							{
								fixtureFunctionName = fixtureFunctionLegend.Legend;
							}
							else
							{
								fixtureFunctionName = function.Name;
							}
						}
						else
						{
							fixtureFunctionName = function.Name;
						}

						// The id string is the item key, and the int id goes in Tag, which
						// ContextAttributeSetFunctionByMenuItem casts back.
						var item = new MenuItem(function.Id.ToString(), fixtureFunctionName, fixtureFunctionName) { SortIndex = 50, Tag = function.Id };
						functions.Add(item);
					}
				}
			}
			else if (ContextAttributeFunctionType == FixtureFunctionTypes.Percentage)
			{
				// Steps of 25 give five items (0, 25, 50, 75 and 100), each tagged with the level
				// as a float.
				for (var i = 0; i <= 100; i += 25)
				{
					var itemName = $"Percent_{i}";
					var item = new MenuItem(itemName, itemName, $"{i}%") { SortIndex = 50, Tag = (float) i };
					functions.Add(item);
				}
			}
			return functions;
		}

		[MenuAction("DeleteFixturesFromCue", "Delete Fixtures From Cue")]
		public void DeleteFixturesFromCue()
		{
			// Fixture ids come from the selected fixtures. The selection is cleared only after a
			// successful removal, because a communication failure jumps past the Clear call to the
			// log.
			if (Playbacks.CueLibraryConnected)
			{
				try
				{
					var cueId = CueFixtureSelection.ContextCue.CueId;
					var playbackId = CueFixtureSelection.ContextCue.PlaybackId;
					var fixturesIds = new List<int>();
					foreach (var fixture in CueFixtureSelection.SelectedFixtures)
					{
						fixturesIds.Add(fixture.FixtureId);
					}
					Playbacks.TitanCueLibrary.RemoveFixturesFromCue(Session.CreateToken(), new AcwPlaybackIdPair(playbackId, cueId), fixturesIds);
					CueFixtureSelection.Clear(false);
				}
				catch (System.ServiceModel.CommunicationException ex)
				{
					ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
				}
			}
		}

		public delegate void ControlTimesHandler(ControlTimes index);

		[MenuAction("OffSelectedControls", "Switch Off Selected Attributes")]
		public void OffSelectedControls(ControlTimes selectedControlValuetoOff)
		{
			if (Playbacks.CueLibraryConnected)
			{
				try
				{
					var cueId = CueFixtureSelection.ContextCue.CueId;
					var cueControlProperty =  new List<CueControlLink>();
					var fixturesIds = new List<int>();
					var controlIds = new List<int>();

					CueControlLink.AcwCueControlProperty controlValue = CueControlLink.AcwCueControlProperty.All;

					// ControlTimes.None maps to All, and any value not listed keeps the All
					// default.
					switch (selectedControlValuetoOff)
					{
						case ControlTimes.None:
							controlValue = CueControlLink.AcwCueControlProperty.All;
							break;

						case ControlTimes.Delay:
							controlValue = CueControlLink.AcwCueControlProperty.Delay;
							break;

						case ControlTimes.Fade:
							controlValue = CueControlLink.AcwCueControlProperty.Fade;
							break;
					}

					// Fixture and control ids are collected without duplicates, then one link is
					// made per control, each carrying the whole fixture list. Selecting (fixture
					// 1, control 5), (2, 5) and (1, 7) gives fixtures [1, 2] and controls [5, 7],
					// so two links, each with fixtures 1 and 2.
					foreach (var control in CueFixtureSelection.SelectedControls)
					{
						if (!fixturesIds.Contains(control.FixtureId))
						{
							fixturesIds.Add(control.FixtureId);
						}

						if (!controlIds.Contains(control.ControlId))
						{
							controlIds.Add(control.ControlId);
						}
					}
					foreach (var control in controlIds)
					{
						cueControlProperty.Add(new CueControlLink(cueId, control, fixturesIds));
					}
					// On success the selection is cleared; a communication failure is logged and
					// leaves the selection as it was.
					Playbacks.SwitchOffCueFixtureControls(Session.CreateToken(), cueControlProperty, controlValue);
					CueFixtureSelection.Clear(false);
				}
				catch (System.ServiceModel.CommunicationException ex)
				{
					ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Mirrors OffSelectedControls step for step, with the same ControlTimes mapping,
		/// deduplication and link building, but sends a switch-on request.
		/// </summary>
		[MenuAction("OnSelectedControls", "Switch On Selected Attributes")]
		public void OnSelectedControls(ControlTimes selectedControlValuetoOn)
		{
			if (Playbacks.CueLibraryConnected)
			{
				try
				{
					var cueId = CueFixtureSelection.ContextCue.CueId;
					var cueControlProperty = new List<CueControlLink>();
					var fixturesIds = new List<int>();
					var controlIds = new List<int>();

					CueControlLink.AcwCueControlProperty controlValue = CueControlLink.AcwCueControlProperty.All;

					switch (selectedControlValuetoOn)
					{
						case ControlTimes.None:
							controlValue = CueControlLink.AcwCueControlProperty.All;
							break;

						case ControlTimes.Delay:
							controlValue = CueControlLink.AcwCueControlProperty.Delay;
							break;

						case ControlTimes.Fade:
							controlValue = CueControlLink.AcwCueControlProperty.Fade;
							break;
					}
					foreach (var control in CueFixtureSelection.SelectedControls)
					{
						if (!fixturesIds.Contains(control.FixtureId))
						{
							fixturesIds.Add(control.FixtureId);
						}

						if (!controlIds.Contains(control.ControlId))
						{
							controlIds.Add(control.ControlId);
						}
					}
					foreach (var control in controlIds)
					{
						cueControlProperty.Add(new CueControlLink(cueId, control, fixturesIds));
					}
					Playbacks.SwitchOnCueFixtureControls(Session.CreateToken(), cueControlProperty, controlValue);
					CueFixtureSelection.Clear(false);
				}
				catch (System.ServiceModel.CommunicationException ex)
				{
					ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
				}
			}
		}
	}
}
