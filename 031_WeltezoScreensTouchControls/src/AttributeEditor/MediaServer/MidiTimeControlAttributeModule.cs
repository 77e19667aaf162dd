/*
 * Recognises a fixture's media server time controls and turns them into an attribute editor panel.
 * MatchControls scans the supplied controls by numeric id, stores each expected one on a
 * TimeControlForAiEditorOption and reports a group covering them only when all eight were matched.
 * CreateViewModel later receives that option back and hands its controls, the setter and the
 * executor to a TimeControlViewModel. It then seeds the model's displayed values from the
 * controls' current levels. Id, Name, Version and Description return fixed strings.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer
{
    /// <summary>
    /// Offers one wide panel in the Unclassified bank when all eight media server controls are present.
    /// </summary>
    public class MidiTimeControlAttributeModule : IWpfAttributeModule
    {
        public string Id
        {
            get
            {
                return "TimeControl";
            }
        }

        public string Name
        {
            get
            {
                return "Time Control";
            }
        }

        public string Version
        {
            get
            {
                return "1.0";
            }
        }

        public string Description
        {
            get
            {
                return "Provides a graphical interface for controlling midi time control values";
            }
        }

        /// <summary>
        /// ghostControls is not read; only controls takes part in matching. The result is a
        /// one-element list on a full match and an empty list otherwise, never null.
        /// </summary>
        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
			var option = new TimeControlForAiEditorOption();
			var optionGroup = new AttributeEditorOptionGroup();
			option.ModuleId = Id;
			option.Label = "Media Control";
			option.Wide = true;
			optionGroup.Options.Add(option);
			// This weight is replaced by the match count before the group is returned, so a
			// returned group carries weight 8.
			optionGroup.Weight = 1F;

			optionGroup.AttributeBank = AttributeBankNames.Unclassified;
			int matchedControls = 0;
			#region matching

			// Ids 899 to 906 each fill one option property and add the control to CoveredControls;
			// any other id is passed over without effect.
			foreach (var control in controls)
			{
				switch (control.ControlInfo.Id)
				{
					case 899:
						option.MTC_Hour = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 900:
						option.MTC_Minute = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 901:
						option.MTC_Second = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 902:
						option.MTC_Frame = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 905:
						option.In_Point = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 906:
						option.Out_Point = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 903:
						option.Play_Mode = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					case 904:
						option.Play_Speed = control;
						optionGroup.CoveredControls.Add(control);
						matchedControls++;
						break;
					default:
						break;
				}
			}
			#endregion matching

			var retVal = new List<AttributeEditorOptionGroup>();
			// Fewer than eight matches yields no group, so a fixture with only some of these
			// controls gets no time control panel from this module.
			if(matchedControls == 8)
            {
				optionGroup.Weight = (float)matchedControls;
                retVal.Add(optionGroup);
				return retVal;
			}
            else
            {
				return new List<AttributeEditorOptionGroup>();
            }
		}

        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption module, IControlManipulation setter, ContextExecutor executor)
        {
			// Only a TimeControlForAiEditorOption yields a model; any other option type returns
			// null.
			if(module is TimeControlForAiEditorOption)
            {
                var option = (TimeControlForAiEditorOption)module;

                // Assigning each control subscribes the model to that control's Updated event, so
                // later level changes keep the panel in step.
                var viewModel = new TimeControlViewModel()
                {
					HourControl = option.MTC_Hour,
					MinControl = option.MTC_Minute,
					SecondControl = option.MTC_Second,
					FrameControl = option.MTC_Frame,
					InPointControl = option.In_Point,
					OutPointControl = option.Out_Point,
					PlayModeControl = option.Play_Mode,
					PlaySpeedControl = option.Play_Speed,
					ControlSetter = setter,
                    ContextExecutor = executor
                };
				// These calls read the controls' current levels into the model; the resulting
				// value changes are posted to the model's dispatcher, so they land after this
				// method returns.
				viewModel.SetTimeValuesFromControls();
				viewModel.SetPointValuesFromControls();
				viewModel.SetPlayValuesFromControls();

				return viewModel;
            }
            else
            {
				return null;
            }
        }

        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
		}
    }
}
