/*
 * Hosts a single-instance WCF service that lets remote clients list, inspect and run action
 * scripts and macro sequences against the console's menu system. It also streams recorded panel
 * input back to subscribed clients as events. The constructor registers the CallRecorded event,
 * and StartServer then opens the host. Provider, MenuSystem and UserMacros are read by the service
 * methods, so they need to be assigned before clients call in. Every service method runs its body
 * through WrapFaults, which logs unexpected exceptions and turns them into
 * FaultException<PanelException>, so clients receive a typed fault. StartUserInputCapture creates
 * a recorder that reports back through OnActionRecorded, which publishes each recorded script.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Events;
using Weltezo.Acw.Panel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw;
using Weltezo.Menus;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Macros;
using Weltezo.Menus.Language;
using Weltezo.Menus.Providers;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// This class is the implementation of the IActionScript interface
    /// </summary>
    /// <remarks>This allows remote procedure calls of scripts</remarks>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class RemoteActionScriptServer : AcwEventsService<PanelEvents, IAcwEventFilter, IAcwEventNotify<PanelEvents>>, IActionScript, IActionScriptClientNotify
    {
        /// <summary>
        /// Hosts the IActionScript service
        /// </summary>
        private ServiceHost host;

        #region Public Properties

        /// <summary>
        /// Reference to the user macros
        /// </summary>
        public UserMacroController UserMacros { get; set; }

        /// <summary>
        /// Scripts and macros run on this menu system's primary stack executor; when it is null,
        /// both execute methods throw, and WrapFaults turns that into a fault.
        /// </summary>
        public MenuManager MenuSystem { get; set; }
        #endregion
        public RemoteActionScriptServer()
        {
            // A failure here is logged and swallowed, so the object is still constructed, but
            // without the CallRecorded event registered.
            try
            {
                //Register ACW events
                AcwEventDefinition<PanelEvents> panelEvent = new AcwEventDefinition<PanelEvents>(PanelEvents.CallRecorded, "Call Recorded", string.Empty);
                panelEvent.PublishFilter = new EventDataQueuePublishFilter<ActionScriptEvent>();
                panelEvent.CallbackFilter = new PanelCallBackFilter();
                // Registering here makes CallRecorded known before StartServer opens the host and
                // before any client can subscribe.
                RegisterEvent(panelEvent);
            }
            catch (Exception ex)
            {
                //Something went wrong whilst setting up the action script callback
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #region Public Methods

        public void StartServer()
        {
            // Any failure is logged and not rethrown, so a caller cannot tell from this call
            // whether the service is listening.
            try
            {
                // The address comes from the settings (net.pipe by default); a host without the
                // named-pipe transport names a net.tcp address there, which gets a NetTcpBinding.
                string address = Properties.Settings.Default.actionScriptServerUrl;
                // Passing this instance matches InstanceContextMode.Single, so every client shares
                // this object and its fields, including recorder.
                host = new ServiceHost(this, new Uri(address));

                var binding = address.StartsWith("net.tcp:") ? (System.ServiceModel.Channels.Binding)BindingHelper.CreateDefaultTcpBinding() : BindingHelper.CreatePipeBinding();
                // The endpoint address is the relative name "ActionScriptServer" resolved against
                // the base address above.
                host.AddServiceEndpoint(typeof(IActionScript), binding, "ActionScriptServer");
                host.Open();
                // Subscription tracking and the pulse start only after Open succeeds; if Open
                // throws, neither is started.
                SubscribeToClientSubscriptionChanges();
                StartPulse();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public void StopServer()
        {
            try
            {
                if (host != null)
                {
                    // Close is used only in the Opened state; a faulted or half-opened host is
                    // aborted instead.
                    if (host.State == CommunicationState.Opened)
                    {
                        host.Close();
                    }
                    else
                    {
                        host.Abort();
                    }
                    // Clearing the field makes a second StopServer call do nothing.
                    host = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Not wrapped in WrapFaults; it always returns true, so a successful call only shows that
        /// the channel works.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        #endregion

        #region IActionScript Implementation

        /// <summary>
        /// Read without a null check; a null Provider raises NullReferenceException inside
        /// WrapFaults and reaches the client as a fault.
        /// </summary>
        public ActionProvider Provider { get; set; }

        /// <summary>
        /// Retrieves a list of names only for the ActionScript commands.
        /// </summary>
        /// <returns>A list of ActionScriptInformation objects</returns>
        public System.Collections.Generic.List<ActionScriptInformation> GetActionScriptCommands()
        {
            return WrapFaults(() => {
                var actions = Provider.GetAllActions();
                //Build up our summaries
                List<ActionScriptInformation> summaries = new List<ActionScriptInformation>();
                // A null action list from the provider gives the client an empty list rather than
                // null.
                if (actions != null)
                {
                    foreach (ActionScript action in actions)
                    {
                        summaries.Add(CreateActionScriptSummary(action));
                    }
                }
                return summaries;
            });
        }

        public System.Collections.Generic.List<ActionParameterInformation> GetActionScriptProperties()
        {
            return WrapFaults(() =>
            {
                var properties = Provider.GetAllProperties();
                //Build up our summaries
                List<ActionParameterInformation> summaries = new List<ActionParameterInformation>();
                if (properties != null)
                {
                    foreach (ActionParameter property in properties)
                    {
                        ActionParameterInformation parameter = new ActionParameterInformation();
                        parameter.Id = property.Id;
                        // Value and Type are left unset when the property has no value or no value
                        // type.
                        if (property.Value != null)
                            parameter.Value = property.Value.ToString();
                        if (property.GetValueType() != null)
                            parameter.Type = property.GetValueType().ToString();
                        summaries.Add(parameter);
                    }
                }
                return new System.Collections.Generic.List<ActionParameterInformation>(summaries);
            });
        }

        /// <summary>
        /// Builds the summary by reflection on the callback's method; for example, a callback for
        /// int Add(int a, int b) gives ReturnType "System.Int32" and Arguments a and b, each typed
        /// "System.Int32".
        /// </summary>
        private ActionScriptInformation CreateActionScriptSummary(ActionScript script)
        {
            var result = new ActionScriptInformation();
            result.Id = script.Id;
            result.Description = script.Description;

            // Without a callback, ReturnType and Arguments stay unset, so Arguments is not even an
            // empty list.
            if (script.Callback != null)
            {
                result.ReturnType = script.Callback.Method.ReturnType.ToString();
                result.Arguments = new System.Collections.Generic.List<ActionParameterInformation>();
                var args = script.Callback.Method.GetParameters();
                if (args != null)
                {
                    foreach (var parameter in args)
                    {
                        var arg = new ActionParameterInformation()
                        {
                            Id = parameter.Name,
                            Type = parameter.ParameterType.ToString() 
                        };
                        result.Arguments.Add(arg);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Executes an ActionScript in the current context.
        /// </summary>
        /// <param name="script">The ActionScript to execute.</param>
        /// <returns>The result object of the script if applicable</returns>
        public object ExecuteActionScript(string script)
        {
            // Remote callers using this overload always run in strict mode.
            return ExecuteActionScript(script, true);
        }
        /// <summary>
        /// Executes an ActionScript in the current context.
        /// </summary>
        /// <param name="script">The ActionScript to execute.</param>
        /// <param name="strictMode">Tells the ACW how strict the command has to be in regards to roles</param>
        /// <returns>The result object of the script if applicable</returns>
        public object ExecuteActionScript(string script, bool strictMode)
        {
            //Wrap faults around the action
            return WrapFaults(() => {
                if (MenuSystem != null)
                {
                    MenuAction action = new MenuAction();
                    action.Script = script;
                    // A fresh context is built for each call, but it uses the primary stack's
                    // shared executor, so scripts run in the console's main context.
                    var context = new ExecutionContext();
                    context.ScriptExecutor = MenuSystem.PrimaryStack.Executor;
                    var executor = context.ScriptExecutor;
                    return executor.Run(action, null, strictMode);
                }
                else
                {
                    throw new NullReferenceException("Reference to the menu system was null.");
                }
            });
        }

        /// <summary>
        /// Executes a macro sequence remotely.
        /// </summary>
        /// <param name="sequence">The Macro xml to execute</param>
        public void ExecuteMacroSequence(string sequence)
        {
            //Wrap faults around the action
            WrapFaults(() => {
                if (MenuSystem != null)
                {
                    Macro macro = new Macro();
                    //Set the context to be the primary context
                    macro.ContextExecutor = MenuSystem.PrimaryStack.Executor;
                    var document = new System.Xml.XmlDocument();
                    // The sequence has to be well-formed XML; otherwise LoadXml throws and the
                    // client receives a fault.
                    document.LoadXml(sequence);
                    var macroNode = document.DocumentElement;
                    // A new MenuLanguage is created for each call and is used only to parse this
                    // macro.
                    var lang = new MenuLanguage();
                    macro.LoadXml(macroNode, lang);
                    //Run the macro in Actions state
                    macro.Run(MacroSection.Sequence);
                }
                else
                {
                    throw new NullReferenceException("Reference to the menu system was null.");
                }
            });
        }

        #endregion
        #region Exception Wrapping helpers

        /// <summary>
        /// Wraps faults for if libraries don't exist etc.
        /// </summary>
        /// <param name="code">Wraps actual function so we can correctly handle errors.</param>
        public static void WrapFaults(Action code)
        {
            // FaultException and its subclasses pass through unchanged, so a fault already shaped
            // for the client is neither logged nor wrapped a second time.
            try
            {
                code();
            }
            catch (FaultException)
            {
                //Rethrow fault
                throw;
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                // This overload passes only the outer message; the generic overload also carries
                // the innermost message and sets the fault reason.
                throw new FaultException<PanelException>(new PanelException(ex.Message));
            }
        }

        /// <summary>
        /// Wraps faults for if libraries don't exist etc.
        /// </summary>
        /// <typeparam name="TReturn">Defines the signature for the return type</typeparam>
        /// <param name="code">Wraps actual function so we can correctly handle errors.</param>
        /// <returns>TReturn. The return type of the wrapped function.</returns>
        public static TReturn WrapFaults<TReturn>(Func<TReturn> code)
        {
            try
            {
                return code();
            }
            catch (FaultException)
            {
                //Rethrow fault
                throw;
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
                // Walks to the deepest InnerException; when there is none, inner stays ex and both
                // messages are the same.
                Exception inner = ex;
                while (inner.InnerException != null)
                    inner = inner.InnerException;
                // For example, a wrapper exception around an IOException sends the wrapper's
                // message as the reason and both messages in the PanelException.
                throw new FaultException<PanelException>(new PanelException(ex.Message, inner.Message), ex.Message);
            }
        }
        #endregion

        #region ACW Event Implementation

        /// <summary>
        /// Kept between calls on the shared instance, so one client's StartUserInputCapture and
        /// another's StopUserInputCapture act on the same recorder.
        /// </summary>
        private TestInterface.PanelItemRecorder recorder;

        /// <summary>
        /// Connects the remote panel to the menu system, allowing the user to interact with the console on the remote panel
        /// point of view.
        /// </summary>
        public void StartUserInputCapture()
        {
            WrapFaults(() =>
            {
                // Passing this as the notify target routes each recorded action back through
                // OnActionRecorded.
                recorder = new TestInterface.PanelItemRecorder(MenuSystem, UserMacros, this);
                recorder.StartCapture();
            });
        }

        public void StopUserInputCapture()
        {
            WrapFaults(() =>
            {
                // Calling stop before any start does nothing.
                if (recorder != null)
                {
                    recorder.StopCapture();
                }
            });
        }

        public void OnActionRecorded(ActionScriptInformation script)
        {
            // Not wrapped in WrapFaults, so an exception from Publish goes to the recorder that
            // called this method.
            Publish(PanelEvents.CallRecorded, new ActionScriptEvent(script), false);
        }

        #endregion
    }
}
