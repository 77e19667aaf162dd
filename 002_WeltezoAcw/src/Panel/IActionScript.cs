using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Panel
{
    /// <summary>
    /// The events the panel's action-script service publishes.
    /// </summary>
    public enum PanelEvents
    {
        CallRecorded
    }

    /// <summary>
    /// Runs action scripts and macros on the console from another program, lists the scripts and
    /// properties it knows, and records the user's panel input as scripts (published as
    /// CallRecorded).
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IAcwEventNotify<PanelEvents>))]
    public interface IActionScript : IAcwEvents<PanelEvents, IAcwEventFilter>
    {
        [OperationContract]
        bool Ping();

        [OperationContract, FaultContract(typeof(PanelException))]
        List<ActionScriptInformation> GetActionScriptCommands();

        [OperationContract, FaultContract(typeof(PanelException))]
        List<ActionParameterInformation> GetActionScriptProperties();

        [OperationContract, FaultContract(typeof(PanelException))]
        object ExecuteActionScript(string script);

        [OperationContract(Name = "ExecuteActionScriptStrict"), FaultContract(typeof(PanelException))]
        object ExecuteActionScript(string script, bool strictMode);

        [OperationContract, FaultContract(typeof(PanelException))]
        void ExecuteMacroSequence(string sequence);

        [OperationContract, FaultContract(typeof(PanelException))]
        void StartUserInputCapture();

        [OperationContract, FaultContract(typeof(PanelException))]
        void StopUserInputCapture();
    }

    /// <summary>
    /// Told of each action the user's input was recorded as.
    /// </summary>
    [ServiceContract]
    public interface IActionScriptClientNotify
    {
        [OperationContract(IsOneWay = true)]
        void OnActionRecorded(ActionScriptInformation script);
    }

    /// <summary>
    /// Hands each recorded action of a CallRecorded batch to clients that take them one by one;
    /// other clients get the batch through OnEvent.
    /// </summary>
    public class PanelCallBackFilter : ICallbackFilter<PanelEvents>
    {
        public bool NotifyClient(IAcwEventNotify<PanelEvents> client, PanelEvents eventId, AcwEventData data)
        {
            var notify = client as IActionScriptClientNotify;
            var events = data as AcwEventDataCollection<ActionScriptEvent>;
            if (notify == null || events == null || eventId != PanelEvents.CallRecorded)
                return false;

            foreach (var item in events)
                notify.OnActionRecorded(item.Script);
            return true;
        }
    }

    /// <summary>
    /// A recorded action; each one is kept apart in its batch.
    /// </summary>
    [DataContract]
    public class ActionScriptEvent : AcwEventData
    {
        public ActionScriptEvent(ActionScriptInformation script)
        {
            Script = script;
        }

        [DataMember]
        public ActionScriptInformation Script { get; set; }

        public override object BuildKey()
        {
            return Guid.NewGuid();
        }
    }

    /// <summary>
    /// An action script: its id, description, return type and arguments.
    /// </summary>
    [DataContract]
    public class ActionScriptInformation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ReturnType { get; set; }

        [DataMember]
        public List<ActionParameterInformation> Arguments { get; set; }
    }

    /// <summary>
    /// A script argument or a property: its id, type and value, as text.
    /// </summary>
    [DataContract]
    public class ActionParameterInformation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// The fault a failed call gives: the error's message and that of its innermost cause.
    /// </summary>
    [DataContract]
    public class PanelException
    {
        public PanelException(string message)
            : this(message, null)
        {
        }

        public PanelException(string message, string innerMessage)
        {
            Message = message;
            InnerMessage = innerMessage;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string InnerMessage { get; set; }
    }
}
