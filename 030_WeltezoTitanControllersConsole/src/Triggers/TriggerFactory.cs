/*
 * Builds triggers for the console and keeps the action templates offered for each handle type. The
 * static constructor creates the action factories and registers six stimulus adaptors and three
 * action types with Trigger once, before any static member is used. CreatePanelButtonTrigger and
 * CreatePanelFaderTrigger build triggers whose macros inject button or fader input for a panel
 * item. CreateHandleActionTrigger builds one from a TriggerActionTemplate aimed at a handle. An
 * instance loads templates from XML with LoadActionTemplates, then answers GetActions and
 * GetAction by the handle's XML node name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Macros;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Titan.Controllers.Console.Triggers.Actions;
using Weltezo.Titan.Controllers.Console.PioneerDJ;
using Weltezo.Titan.Controllers.Handles;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    /// <summary>
    /// A class for holding and registering trigger types
    /// </summary>
    public class TriggerFactory
    {
        public static TriggerMacroActionFactory MacroActionFactory;
        /// <summary>
        /// Its Handles must be set before saved handle actions are loaded, or they come back
        /// without a target.
        /// </summary>
        public static TriggerHandleActionFactory HandleActionFactory;
        public static ClockActionFactory BPMClockFactory = new ClockActionFactory();

        /// <summary>
        /// Runs once before the first use of TriggerFactory; until then Trigger has none of these
        /// adaptors or action types registered from here.
        /// </summary>
        static TriggerFactory()
        {
            MacroActionFactory = new TriggerMacroActionFactory();
            HandleActionFactory = new TriggerHandleActionFactory();

            Trigger.RegisterAdaptorType(new GPIOStimulusAdaptor());
            Trigger.RegisterAdaptorType(new MidiStimulusAdaptor());
            Trigger.RegisterAdaptorType(new DmxStimulusAdaptor());
            Trigger.RegisterAdaptorType(new SAcnStimulusAdaptor());
            Trigger.RegisterAdaptorType(new AudioStimulusAdaptor());
            Trigger.RegisterAdaptorType(new DJTapStimulusAdaptor());

            Trigger.RegisterActionType(TriggerMacroAction.TypeIdString, MacroActionFactory);
            Trigger.RegisterActionType(TriggerHandleAction.TypeIdString, HandleActionFactory);

            Trigger.RegisterActionType("PioneerDJClockAction", BPMClockFactory);
        }

        /// <summary>
        /// Maps a handle type name to its templates; false is the PowerCollections
        /// allowDuplicateValues flag, so the same template object added twice under one key is kept
        /// once.
        /// </summary>
        private MultiDictionary<string, TriggerActionTemplate> handleActions =
            new MultiDictionary<string, TriggerActionTemplate>(false);

        /// <summary>
        /// Builds a two-state trigger whose on and off macros inject a button down and a button up
        /// for one panel item, identified by class, group and index.
        /// </summary>
        public static Trigger CreatePanelButtonTrigger(ITriggerStimulusAdaptor adaptor, string className, string group,
            int index, bool inverted, int threshold)
        {
            BinaryTrigger trigger = new BinaryTrigger();

            trigger.Adaptor = adaptor;
            trigger.Threshold = threshold;
            trigger.Inverted = inverted;
            
            // The inject scripts take a sequence of addresses, so the single index is wrapped in a
            // one-item sequence.
            IEnumerable<int> addresses = Enumerable.Repeat(index, 1);
            trigger.Action = CreateMacroFromScript(MacroRecorder.BuildInjectInputScript(MenuEventTypes.OnButtonDown, className, group, addresses));
            trigger.OffAction = CreateMacroFromScript(MacroRecorder.BuildInjectInputScript(MenuEventTypes.OnButtonUp, className, group, addresses));

            var classTitle = className.PascalCaseToNatural();
            var groupTitle = group.PascalCaseToNatural();
            // An item with no group is named by its class alone; a grouped item shows the group
            // and a one-based number, so index 0 is shown as 1.
            trigger.Action.Description = group == PanelItem.NoGroupValue 
                ? string.Format("Trigger hardware button {0}", classTitle) 
                : string.Format("Trigger hardware button {0} {1}", groupTitle, index+1);

            return trigger;
        }

        /// <summary>
        /// Builds a LevelTrigger that injects a fader value change over the min to max raw levels,
        /// wrapped in ForceLevelMatch calls for the same group and index.
        /// </summary>
        public static Trigger CreatePanelFaderTrigger(ITriggerStimulusAdaptor adaptor, string className, string group,
            int index, int min, int max, bool useLevelMatching)
        {
            LevelTrigger trigger = new LevelTrigger();

            trigger.Adaptor = adaptor;
            trigger.MinRawLevel = min;
            trigger.MaxRawLevel = max;
            trigger.LevelMatch = useLevelMatching;

            string macroActionScript;

            macroActionScript = MacroRecorder.BuildInjectValueChangeScript(className, group, index, "level", "oldLevel");
            // With level matching, ForceLevelMatch is false both before and after the change;
            // without it, it is true during the change and false after. For group "G" and index 3
            // without matching: { Playbacks.ForceLevelMatch("G",3,true); <script>;
            // Playbacks.ForceLevelMatch("G",3,false);}. Doubled braces in the format become
            // literal braces.
            if (useLevelMatching)
            {
                macroActionScript = string.Format(
                    "{{ Playbacks.ForceLevelMatch(\"{1}\",{2},false); {0}; Playbacks.ForceLevelMatch(\"{1}\",{2},false); }}",
                    macroActionScript,
                    group, index);
            }
            else
            {
                macroActionScript = string.Format(
                    "{{ Playbacks.ForceLevelMatch(\"{1}\",{2},true); {0}; Playbacks.ForceLevelMatch(\"{1}\",{2},false);}}",
                    macroActionScript,
                    group, index);
            }
            trigger.Action = CreateMacroFromScript(macroActionScript);

            string title = className.PascalCaseToNatural();
            string groupTitle = group.PascalCaseToNatural();
            // Fader descriptions follow the same naming as buttons, with a one-based number for
            // grouped items.
            trigger.Action.Description = group == PanelItem.NoGroupValue
                                             ? string.Format("Set hardware fader level {0}", title)
                                             : string.Format("Set hardware fader level {0} {1}", groupTitle, index + 1);
            return trigger;
        }

        /// <summary>
        /// Wraps a script in a one-step macro; that step's script also serves as the action's
        /// description until one is set.
        /// </summary>
        private static TriggerMacroAction CreateMacroFromScript(string macroScript)
        {
            TriggerMacroAction action = new TriggerMacroAction();
            Macro macro = new Macro();
            macro.Steps.Add(new MacroStep()
            {
                Script = macroScript
            });
            action.ActionMacro = macro;
            return action;
        }

        /// <summary>
        /// Returns a TriggerHandleAction typed as its base; a null script leaves ActionMacro unset
        /// and only the target handle is attached.
        /// </summary>
        private static TriggerMacroAction CreateMacroFromScript(string macroScript, Handle handle)
        {
            TriggerHandleAction action = new TriggerHandleAction();
            if (macroScript != null)
            {
                Macro macro = new Macro();
                macro.Steps.Add(new MacroStep()
                {
                    Script = macroScript
                });
                action.ActionMacro = macro;
            }
            action.TargetHandle = handle;
            return action;
        }

        /// <summary>
        /// Picks the trigger class from the template's Type: Action uses the threshold, Level uses
        /// min, max and level matching, Binary adds an off action from OffMacroScript, and
        /// PioneerDJBPM gets a plain ActionTrigger with no threshold. Any other type throws.
        /// </summary>
        public static Trigger CreateHandleActionTrigger(ITriggerStimulusAdaptor adaptor, Handle handle, TriggerActionTemplate actionDescription, int min, int max, int threshold, bool useLevelMatching)
        {
            Trigger trigger = null;
            switch (actionDescription.Type)
            {
                case TriggerTypes.Action:
                    trigger = new ActionTrigger()
                              {
                                  Threshold = threshold
                              };
                    break;
               case TriggerTypes.Level:
                    trigger = new LevelTrigger()
                              {
                                  MinRawLevel = min,
                                  MaxRawLevel = max,
                                  LevelMatch = useLevelMatching
                              };
                    break;
                case TriggerTypes.Binary:
                    // The off action is built even when OffMacroScript is null, giving a handle
                    // action with no macro.
                    trigger = new BinaryTrigger()
                              {
                                  Threshold = threshold,
                                  OffAction = CreateMacroFromScript(actionDescription.OffMacroScript, handle),
                              };
                    break;
                case TriggerTypes.PioneerDJBPM:
                    trigger = new ActionTrigger();
                    break;
                default:
                    throw new ObvolinExpertPanelException("Unknown trigger type");
            }
            
            trigger.Adaptor = adaptor;
            // The on action is built the same way for every trigger type, and its description is
            // the template caption, which defaults to the template id.
            trigger.Action = CreateMacroFromScript(actionDescription.MacroScript, handle);
            trigger.Action.Description = actionDescription.Caption;

            return trigger;
        }

        #region Xml Action Templates
        /// <summary>
        /// Files each action child of every handleActions element under that element's type
        /// attribute; sets without a type are skipped, and repeated calls add to what is already
        /// loaded.
        /// </summary>
        public void LoadActionTemplates(XmlNode node)
        {
            foreach (XmlNode actionSet in node.SelectNodes("handleActions"))
            {
                XmlNode typeNode = actionSet.SelectSingleNode("@type");
                if (typeNode != null)
                {
                    string type = typeNode.Value;
                    foreach (XmlNode actionNode in actionSet.SelectNodes("action"))
                    {
                        TriggerActionTemplate actionTemplate = new TriggerActionTemplate(actionNode);
                        handleActions.Add(type, actionTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up templates by the handle's VirtualXmlNodeName, the same string used as the type
        /// attribute in the template XML.
        /// </summary>
        public IEnumerable<TriggerActionTemplate> GetActions(Handle handle)
        {
            return handleActions[handle.VirtualXmlNodeName];
        }

        /// <summary>
        /// Returns the first template with this id for the handle's type, or null if none matches.
        /// </summary>
        public TriggerActionTemplate GetAction(Handle handle, string actionId)
        {
            return handleActions[handle.VirtualXmlNodeName]
                .Where(a => a.Id == actionId)
                .FirstOrDefault();
        }

        /// <summary>
        /// The PioneerDJBPM type gets only the PioneerDJBPM stimulus; any other string gets the
        /// five general stimulus types.
        /// </summary>
        public IEnumerable<StimulusTypes> GetStimulusTypes(string type)
        {
            if (type == nameof(StimulusTypes.PioneerDJBPM))
                return new List<StimulusTypes>() {StimulusTypes.PioneerDJBPM};

            return new List<StimulusTypes>()
            {
                StimulusTypes.Audio, 
                StimulusTypes.Dmx, 
                StimulusTypes.GPIO, 
                StimulusTypes.Midi, 
                StimulusTypes.sACN
            };
        }

        #endregion

        public const string XmlNodeName = "triggerTemplates";
    }

}
