/*
 * Records user interaction with a MenuManager into a new Macro while a recording is active. Start
 * creates the macro and subscribes to the menu's input events. Each outermost panel input becomes
 * a Menu.InjectInput or Menu.InjectRangeInput script step, preceded by a menu push step while the
 * macro is still empty. With item-selection recording on, item selections and user property
 * changes build steps that are only passed to MessageCallback and are not added to the macro. Stop
 * unsubscribes, clears the current macro and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Property;
using System.Diagnostics;

namespace Weltezo.Menus.Macros
{
    public class MacroRecorder
    {
        /// <summary>
        /// Pauses are in seconds, matching Macro.Run, which multiplies them by 1000; 0.001 is one
        /// millisecond.
        /// </summary>
        private const float DefaultPauseTime = 0.001f;
        private const float DefaultInputPauseTime = 0.001f;
        readonly MenuManager menu;

        public event EventHandler<MacroStep> MessageCallback;
        public event EventHandler RecordingStarted;
        public event EventHandler RecordingEnded;

        /// <summary>
        /// Depth of input events being handled. It is raised on every start event and lowered on
        /// the matching end, so inputs fired while another input is in progress see a value above
        /// zero and are not recorded.
        /// </summary>
        int recursionCount;

        /// <summary>
        /// Kept as fields so that Stop removes exactly the delegate instances Start added.
        /// </summary>
        readonly EventHandler<InjectInputArgs> StartInputCallback;
        readonly EventHandler<InjectInputArgs> StopInputCallback;

        public MacroRecorder(MenuManager menu)
        {
            this.menu = menu;

            StartInputCallback = new EventHandler<InjectInputArgs>(menu_StartInput);
            StopInputCallback = new EventHandler<InjectInputArgs>(menu_EndInput);
        }

        bool recordItems = false;

        public Macro CurrentMacro { get; private set; }
        List<String> ignoredInputs = new List<String>();

        public List<String> IgnoredInputs
        {
            get { return ignoredInputs; }
        }

        /// <summary>
        /// A recording is in progress exactly while CurrentMacro is set.
        /// </summary>
        public bool Recording { get { return CurrentMacro != null; } }
        /// <summary>
        /// Null until the first timed step, so the first step of each recording gets the default
        /// pause.
        /// </summary>
        protected DateTime? LastRecordedStepTime { get; set; }

        public bool RecordTiming { get; set; }

        /// <summary>
        /// recordItems remembers whether the extra subscriptions were made, so Stop undoes them
        /// only in that case.
        /// </summary>
        public void Start(String id, String name, string description, bool subscribeToItemSelect)
        {
            Start(id, name, description);
            if (subscribeToItemSelect)
            {
                menu.RegisterForItemSelectedEvent();
                menu.ItemSelected += new EventHandler<MenuItemSelectedEventArgs>(menu_ItemSelected);
                menu.MenuPropertyChanged += new EventHandler<ActionParameterChangedEventArgs>(Menu_MenuPropertyChanged);
            }
            recordItems = subscribeToItemSelect;
        }

        public void Start(String id, String name, String description)
        {
            CurrentMacro = new Macro();
            CurrentMacro.Id = id;
            CurrentMacro.Name = name;
            CurrentMacro.Description = description;

            menu.StartInput += StartInputCallback;
            menu.EndInput += StopInputCallback;

            // Reset so a count left over from an earlier recording does not suppress the first
            // inputs.
            recursionCount = 0;
            LastRecordedStepTime = null;

            if (RecordingStarted != null)
            {
                RecordingStarted(this, EventArgs.Empty);
            }
        }

        void menu_StartInput(object sender, InjectInputArgs e)
        {
            try
            {
                // Only top-level panel inputs are recorded; preview range-select events are left
                // out, as Macro.Run also skips them on playback.
                if (recursionCount <= 0 && Recording && e.source == InputSources.Panel && e.eventType != MenuEventTypes.OnPreviewRangeSelect)
                {
                    // Before the first input step, the menu currently on the primary stack is
                    // recorded so playback starts from it; a button-up arriving while the macro is
                    // still empty is dropped without any step.
                    if (CurrentMacro.Steps.Count == 0)
                    {
                        // We should record a menu push.
                        if (e.eventType == MenuEventTypes.OnButtonUp)
                        {
                            // Ignore button-up event.
                            return;
                        }
                        RecordMenu();
                    }

                    // Record the input event.
                    MacroStep lastStep = RecordInput(e.eventType.ToString(), e.id, e.group, e.indexList, e.parameters);
                    if (lastStep != null && MessageCallback != null)
                    {
                        // The step is the same object stored in the macro, so these parameters end
                        // up in the recording as well as in the callback.
                        lastStep.SetParameter("type", e.eventType.ToString());
                        lastStep.SetParameter("id", e.id);
                        lastStep.SetParameter("group", e.group);
                        lastStep.SetParameter("index", e.indexList);

                        MessageCallback(this, lastStep);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than passed on into the menu's input handling.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                // watch-out for infinite recursion
                recursionCount++;
            }

        }

        void menu_EndInput(object sender, InjectInputArgs e)
        {
            // Clamped at zero so an end event without a counted start cannot leave the depth
            // negative.
            recursionCount--;
            if (recursionCount < 0) recursionCount = 0;
        }

        void menu_ItemSelected(object sender, MenuItemSelectedEventArgs e)
        {
            // Only MenuItem senders are handled; the step is passed to MessageCallback and is not
            // added to CurrentMacro.
            if(sender is MenuItem)
            {
                MenuItem item = (MenuItem)sender;
                MacroStep lastStep = CreateItemSelectedStep(item, e.CallingStackId);
                if(MessageCallback != null)
                {
                    lastStep.SetParameter("itemId", item.Id);
                    lastStep.SetParameter("stackId", e.CallingStackId);

                    MessageCallback(this, lastStep);
                }
            }
        }

        void Menu_MenuPropertyChanged(object sender, ActionParameterChangedEventArgs e)
        {
            // Only changes made by the user that carry a different value are reported, and like
            // item selections they reach only the callback.
            if(e.Author == MenuPropertyAuthorCredentials.User && e.NewValue != e.OldValue)
            {
                MacroStep lastStep = CreatePropertySetStep(e);
                if(MessageCallback != null)
                {
                    lastStep.SetParameter("Id", e.PropertyId);
                    // Enum values are passed as their names.
                    if(e.Parameter.GetValueType().IsEnum)
                    {
                        lastStep.SetParameter("Value", e.NewValue.ToString());
                    }
                    else
                    {
                        lastStep.SetParameter("Value", e.NewValue);
                    }

                    MessageCallback(this, lastStep);
                }
            }
        }

        /// <summary>
        /// Returns the recorded macro, or null if no recording was active; the input handlers are
        /// removed in either case.
        /// </summary>
        public Macro Stop()
        {
            Macro result = CurrentMacro;

            menu.StartInput -= StartInputCallback;
            menu.EndInput -= StopInputCallback;

            CurrentMacro = null;

            if (recordItems)
            {
                menu.UnRegisterForItemSelectedEvent();
                // A new delegate over the same method and target compares equal, so this removes
                // the handler that Start added.
                menu.ItemSelected -= new EventHandler<MenuItemSelectedEventArgs>(menu_ItemSelected);
                this.menu.MenuPropertyChanged -= new EventHandler<ActionParameterChangedEventArgs>(Menu_MenuPropertyChanged);
                recordItems = false;
            }

            if (RecordingEnded != null)
            {
                RecordingEnded(this, EventArgs.Empty);
            }

            return result;
        }

        void RecordMenu()
        {
            MacroStep step = new MacroStep();
            step.Pause = DefaultPauseTime;

            // The script pushes or reloads, by id, the menu currently shown on the primary stack.
            step.Script = string.Format("Menu.Stack.PushOrReloadMenu(\"Primary\", \"{0}\")", menu.PrimaryStack.CurrentMenu.Id);

            CurrentMacro.Steps.Add(step);
        }

        MacroStep RecordInput(string type, string id, string group, List<int> indexList, params ActionParameter[] parameters)
        {
            MacroStep step = null;
            
            if(!IgnoredInputs.Contains(id))
            {
                step = new MacroStep();

                // fill the time-delay since last message
                if (RecordTiming)
                {
                    DateTime now = DateTime.Now;

                    if (LastRecordedStepTime == null)
                    {
                        step.Pause = DefaultPauseTime;
                    }
                    else
                    {
                        // Pause is the wall-clock gap since the previous timed step, e.g. an input
                        // 2.5 s after the last one gets 2.5.
                        step.Pause = (float)now.Subtract(LastRecordedStepTime.Value).TotalSeconds;
                    }

                    // update the last step time
                    LastRecordedStepTime = now;
                }
                else
                {
                    step.Pause = DefaultPauseTime;
                }

                // Event parameters are stored on the step under their ids.
                if (parameters != null && parameters.Any())
                {
                    foreach (ActionParameter param in parameters) 
                    {
                        step.SetParameter(param.Id, param.Value); 
                    }
                }

                step.Script = BuildInjectInputScript(type, id, group, indexList);
                CurrentMacro.Steps.Add(step);
            }

            return step;
        }

        public static string BuildInjectInputScript(MenuEventTypes type, string id, string group, IEnumerable<int> indexList)
        {
            return BuildInjectInputScript(type.ToString(), id, group, indexList);
        }

        public static string BuildInjectInputScript(string type, string id, string group, IEnumerable<int> indexList)
        {
            // Indices are joined with semicolons. E.g. type OnButtonDown, id btn, group g and [3]
            // give Menu.InjectInput("OnButtonDown","btn","g",3), while [1,2] gives
            // Menu.InjectRangeInput("OnButtonDown","btn","g",{1;2}).
            string indexParameter = String.Join(";", indexList.Select(i => i.ToString()).ToArray());
            string scriptName = "Menu.InjectInput";

            if (indexList.Count() > 1)
            {
                scriptName = "Menu.InjectRangeInput";
                indexParameter = "{" + indexParameter + "}";
            }

            // Type, id and group are quoted; the index argument is not.
            return string.Format("{0}(\"{1}\",\"{2}\",\"{3}\",{4})", scriptName, type, id, group, indexParameter);
        }

        /// <summary>
        /// id and group are quoted, while index, value and oldValue are inserted as given without
        /// quotes.
        /// </summary>
        public static string BuildInjectValueChangeScript(string id, string group, int index, string value, string oldValue)
        {
            return string.Format("Menu.InjectValueChangeInput(\"{0}\",\"{1}\",{2},{3},{4})", id, group, index, value, oldValue);
        }
        
        MacroStep CreateItemSelectedStep(MenuItem item, string callingStackId)
        {
            MacroStep step = new MacroStep();

            if (RecordTiming)
            {
                DateTime now = DateTime.Now;

                if (LastRecordedStepTime == null)
                {
                    step.Pause = DefaultPauseTime;
                }
                else
                {
                    step.Pause = (float)now.Subtract(LastRecordedStepTime.Value).TotalSeconds;
                }

                // update the last step time
                LastRecordedStepTime = now;
            }
            else
            {
                step.Pause = DefaultPauseTime;
            }

            // Item id and stack id are inserted without quotes.
            step.Script = string.Format("Menu.SelectMenuItemById({0}, {1})", item.Id, callingStackId);

            return step;
        }

        MacroStep CreatePropertySetStep(ActionParameterChangedEventArgs propertyChanged)
        {
            MacroStep step = new MacroStep();

            if (RecordTiming)
            {
                var now = DateTime.Now;

                if (LastRecordedStepTime == null)
                {
                    step.Pause = DefaultPauseTime;
                }
                else
                {
                    step.Pause = (float)now.Subtract(LastRecordedStepTime.Value).TotalSeconds;
                }

                // update the last step time
                LastRecordedStepTime = now;
            }
            else
            {
                step.Pause = DefaultPauseTime;
            }
            // Enum changes use the Enum setter with the value name quoted. Other types use a
            // setter named after the value type, e.g. a Boolean property gives
            // ActionScript.SetProperty.Boolean("id", True).
            if (propertyChanged.Parameter.GetValueType().IsEnum)
            {
                step.Script = string.Format("ActionScript.SetProperty.Enum(\"{0}\", \"{1}\")",
                    propertyChanged.PropertyId, propertyChanged.NewValue.ToString());
            }
            else
            {

                step.Script = string.Format("ActionScript.SetProperty.{0}(\"{1}\", {2})",
                    propertyChanged.Parameter.GetValueType().Name.ToString(),
                    propertyChanged.PropertyId, propertyChanged.NewValue);
            }
            return step;
        }
    }
}
