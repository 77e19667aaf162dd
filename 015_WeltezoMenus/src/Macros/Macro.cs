/*
 * Holds a named script sequence split into start, main and end step lists, loads and saves it as
 * XML, and plays it back through a script executor. All instances share one static invoke queue
 * started in the type constructor. BeginRun posts a run onto that queue, unless the caller is
 * already on the queue's thread, in which case it runs inline. Run picks the step list for the
 * requested section and refuses to start while the same macro is already running. It then sleeps
 * each step's pause and hands the step to the context executor or the global provider executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus.Language;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;

namespace Weltezo.Menus.Macros
{
    public class Macro : ActionEventsBase
    {
        /// <summary>
        /// Shared by every Macro, so queued runs of different macros go through the same queue
        /// thread.
        /// </summary>
        private static InvokeQueue playbackQueue;

        private String name = String.Empty;
        private String description = String.Empty;
        private MenuPropertyLink activeBinding;
        private List<MacroStep> startSteps = new List<MacroStep>();
        private List<MacroStep> steps = new List<MacroStep>();
        private List<MacroStep> endSteps = new List<MacroStep>();
        private Dictionary<Type, IMenuExtension> extensions = new Dictionary<Type, IMenuExtension>();

        static Macro()
        {
            playbackQueue = new InvokeQueue();            
            playbackQueue.Start();
            // Exceptions thrown by queued runs have no waiting caller, so they are routed to the
            // exception logger here.
            playbackQueue.UnhandledException += new UnhandledExceptionEventHandler(playbackQueue_UnhandledException);
        }

        /// <summary>
        /// Disposes the queue shared by all macros; MacroPlugin.Dispose calls this.
        /// </summary>
        public static void Shutdown()
        {
            playbackQueue.Dispose();
        }

        public Macro()
        {
        }

        /// <summary>
        /// Copy constructor that takes a new id and shares the binding and plugin manager
        /// references with the source. Each step list gets new MacroStep objects built from the
        /// source steps, so the lists are independent. Extensions and ContextExecutor are not
        /// copied.
        /// </summary>
        public Macro(Macro source, string id)
            : this()
        {
            Id = id;
            Name = source.Name;
            Description = source.Description;
            ActiveBinding = source.ActiveBinding;
            
            PluginManager = source.PluginManager;

            foreach (var s in source.StartSteps)
            {
                StartSteps.Add(new MacroStep(s));
            }

            foreach (var s in source.Steps)
            {
                Steps.Add(new MacroStep(s));
            }

            foreach (var s in source.EndSteps)
            {
                EndSteps.Add(new MacroStep(s));
            }
        }

        static void playbackQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }

        /// <summary>
        /// Also disposes each extension that LoadXml obtained from the plugin manager.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (IMenuExtension ext in this.Extensions.Values)
            {
                ext.Dispose();
            }
        }


        public PluginManager PluginManager { get; set; }
        public string Name { get { return name; } set { name = value; } }
        public string Description { get { return description; } set { description = value; } }
        public MenuPropertyLink ActiveBinding { get { return activeBinding; } set { activeBinding = value; } }

        public List<MacroStep> StartSteps
        {
            get { return startSteps; }
        }
        public List<MacroStep> Steps
        {
            get { return steps; }
        }
        public List<MacroStep> EndSteps
        {
            get { return endSteps; }
        }

        /// <summary>
        /// Scripts that run within a script executor are in runtime.  e.g. instead of Menu which
        /// refers to the central Menu Manager a script running in the runtime needs to act upon the
        /// object within its own runtime.
        /// The most common use for a context executor is In the Runtime Triggers for the lighting console,
        /// since each Obvolin Runtime needs to act on it's own lighting console context.
        /// </summary>
        public ScriptExecutor ContextExecutor { get; set; }

        /// <summary>
        /// Runs the chosen section once with no local variables.
        /// </summary>
        public bool Run(MacroSection section = MacroSection.Sequence)
        {
            return Run(1, section, new ActionParameter[0]);
        }

        public bool Run(int count, MacroSection section, params ActionParameter[] localVariables)
        {
            // Any section other than Start or End falls back to the main steps.
            IEnumerable<MacroStep> list = Steps;

            switch (section)
            {
                case MacroSection.Start:
                    list = StartSteps;
                    break;
                case MacroSection.End:
                    list = EndSteps;
                    break;
            }

            bool didRun = true;
            // An empty list skips the running check and returns true without touching Running.
            if (list.Any())
            {
                // Running stays set for the whole loop, so a step that re-enters this same macro
                // throws here instead of recursing.
                if (Running)
                {
                    throw new InvalidOperationException(String.Format("The macro id={0} name={1} is already running. " +
                        "Please wait for the macro to complete before running again. " +
                        "This situation may arise when a macro calls itself.", 
                        Id, Name));
                }

                try
                {
                    Running = true;

                    // count repeats the whole list; a count of zero or less runs nothing but still
                    // returns true.
                    for (int loopIndex = 0; loopIndex < count; loopIndex++)
                    {
                        foreach (var step in list)
                        {
                            // During playback, skips steps whose compiled call is Menu.InjectInput
                            // with the literal first argument "OnPreviewRangeSelect"; the recorder
                            // leaves those events out as well. The casts assume that any step with
                            // this function id compiled to a function expression.
                            if (step.HasScript && step.FunctionId == "Menu.InjectInput" &&
                                ((ActionScriptParser.ActionScriptFunctionExpression)step.CompiledScript).Arguments.Count > 0 &&
                                ((ActionScriptParser.ActionScriptFunctionExpression)step.CompiledScript).Arguments[0] is ActionScriptParser.LitteralExpression &&
                                (((ActionScriptParser.LitteralExpression)((ActionScriptParser.ActionScriptFunctionExpression)step.CompiledScript).Arguments[0]).Value as String) == "OnPreviewRangeSelect")
                            {
                                continue;
                            }
                            if (step.Pause > 0)
                            {
                                // Pause is in seconds, e.g. 0.25 sleeps 250 ms on the running
                                // thread, which is the queue thread when started through BeginRun.
                                System.Threading.Thread.Sleep((int)(step.Pause * 1000));
                            }

                            //Is the a runtime context for running this macro? For example a macro running inside a Runtime trigger
                            if (this.ContextExecutor != null)
                            {
                                // A context executor, set by MacroPlugin.Add, runs the step in
                                // that executor's scope instead of the global provider executor.
                                this.ContextExecutor.Run(step, null, false, localVariables);
                            }
                            else
                            {
                                Providers.ProviderBase.Executor.Run(step, null, false, localVariables);
                            }   
                        }
                    }
                }
                catch (ObvolinActionScriptException se)
                {
                    // Script errors are logged and abandon the remaining steps and loops; the
                    // method then returns false.
                    ExceptionManager.LogException(new ObvolinException("Error running a macro or trigger. The macro was abandonded.", se), TraceEventType.Information);
                    didRun = false;
                }
                catch (System.TimeoutException)
                {
                    // Timeouts are rethrown as a menu exception, so unlike script errors they
                    // reach the caller.
                    throw new ObvolinMenuException("Unable to run macro because a timeout ocurred!");
                }
                finally
                {
                    // Cleared on every exit path so a failed run does not leave the macro refusing
                    // later runs.
                    Running = false;
                }
            }
            return didRun;
        }

        /// <summary>
        /// Matches Run's signature so Run can be posted to the queue as a delegate together with
        /// its arguments.
        /// </summary>
        delegate bool RunHandler(int count, MacroSection section, params ActionParameter[] localVariables);

        public void BeginRun(MacroSection section, params ActionParameter[] localVariables)
        {
            // On the queue thread the run happens inline rather than being posted to the queue
            // from its own thread.
            if (playbackQueue.IsQueueThread())
            {
                Run(1, section, localVariables);
            }
            else
            {
                // Run's boolean result is not observed here; failures show only through logging or
                // the queue's unhandled-exception handler.
                playbackQueue.Invoke(new RunHandler(Run), 1, section, localVariables);
            }
        }

        /// <summary>
        /// Repeats the main sequence loopCount times with no local variables, inline or queued by
        /// the same rule as the other overload.
        /// </summary>
        public void BeginRun(int loopCount)
        {
            if (playbackQueue.IsQueueThread())
            {
                //Do it now
                Run(loopCount, MacroSection.Sequence, new ActionParameter[0]);
            }
            else
            {
                //Queue it
                playbackQueue.Invoke(new VoidHandler(() => Run(loopCount, MacroSection.Sequence, new ActionParameter[0])));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Macro"/> is running.
        /// When TRUE the macro will prevent subsequent attempts to run the macro.
        /// </summary>
        /// <remarks>This is used to prevent a macro calling itself.</remarks>
        public bool Running
        {
            get { return running; }
            private set { running = value; }
        }
        private bool running = false;

        /// <summary>
        /// Each value may come from an attribute or a child element of the same name; values that
        /// are absent keep their current setting.
        /// </summary>
        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            XmlNode idNode = node.SelectSingleNode("@id | id/text()");
            if (idNode != null) Id = idNode.Value;

            XmlNode nameNode = node.SelectSingleNode("@name | name/text()");
            if (nameNode != null) Name = nameNode.Value;

            XmlNode descNode = node.SelectSingleNode("@description | description/text()");
            if (descNode != null) Description = descNode.Value;

            //Load any Extensions
            if (PluginManager != null)
            {
                // The plugin manager receives the current extension dictionary, and its result
                // replaces it.
                Extensions = PluginManager.LoadAction(this, node, Extensions, language);
            }

            XmlNode activeNode = node.SelectSingleNode("active/@binding");
            if (activeNode != null)
            {
                ActiveBinding = new MenuPropertyLink(activeNode.Value);
            }

            //Load steps
            StartSteps.Clear();
            // Each list is cleared before filling, so reloading replaces the steps instead of
            // appending to them.
            foreach (XmlNode stepNode in node.SelectNodes("start/step"))
            {
                StartSteps.Add(new MacroStep(stepNode));
            }

            Steps.Clear();
            foreach (XmlNode stepNode in node.SelectNodes("sequence/step"))
            {
                Steps.Add(new MacroStep(stepNode));
            }

            EndSteps.Clear();
            foreach (XmlNode stepNode in node.SelectNodes("end/step"))
            {
                EndSteps.Add(new MacroStep(stepNode));
            }            

            // Base loading runs last, after this class's fields are filled.
            base.LoadXml(node, language);
        }

        /// <summary>
        /// Writes the layout LoadXml reads back: id as an attribute, name and description as
        /// elements, and start and end only when they have steps.
        /// </summary>
        public override void SaveXml(XmlWriter writer)
        {
            writer.WriteAttributeString("id", Id);

            writer.WriteElementString("name", Name);
            if (!String.IsNullOrEmpty(Description))
            {
                writer.WriteElementString("description", Description);
            }

            if (ActiveBinding != null)
            {
                writer.WriteStartElement("active");
                writer.WriteAttributeString("binding", ActiveBinding.ToString());
                writer.WriteEndElement();
            }

            if (StartSteps.Count > 0)
            {
                writer.WriteStartElement("start");
                foreach (var step in StartSteps)
                {
                    step.SaveXml(writer);
                }
                writer.WriteEndElement();
            }

            // The sequence element is written even when it has no steps.
            writer.WriteStartElement("sequence");
            foreach (var step in Steps)
            {
                step.SaveXml(writer);
            }
            writer.WriteEndElement();

            if (EndSteps.Count > 0)
            {
                writer.WriteStartElement("end");
                foreach (var step in EndSteps)
                {
                    step.SaveXml(writer);
                }
                writer.WriteEndElement();
            }
            base.SaveXml(writer);
        }

        /// <summary>
        /// Gets the Extensions for this Macro.
        /// </summary>
        public Dictionary<Type, IMenuExtension> Extensions
        {
            get { return extensions; }
            private set { extensions = value; }
        }

    }
}
