using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Panel
{
    /// <summary>
    /// The panel's remote ActionScript service: lists the panel's actions and properties, runs
    /// scripts and macros in the panel's menu context, and records the user's input as scripts,
    /// sent to the subscribers of PanelEvents.CallRecorded.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(INotifyPanelEvents))]
    public interface IActionScript : IAcwEvents<PanelEvents, IAcwEventFilter>, IAcwServiceKeepAlive
    {
        [OperationContract]
        [FaultContract(typeof(PanelException))]
        List<ActionScriptInformation> GetActionScriptCommands();

        [OperationContract]
        [FaultContract(typeof(PanelException))]
        List<ActionParameterInformation> GetActionScriptProperties();

        [OperationContract]
        [FaultContract(typeof(PanelException))]
        object ExecuteActionScript(string script);

        [OperationContract(Name = "ExecuteActionScriptStrict")]
        [FaultContract(typeof(PanelException))]
        object ExecuteActionScript(string script, bool strictMode);

        [OperationContract]
        [FaultContract(typeof(PanelException))]
        void ExecuteMacroSequence(string sequence);

        [OperationContract]
        [FaultContract(typeof(PanelException))]
        void StartUserInputCapture();

        [OperationContract]
        [FaultContract(typeof(PanelException))]
        void StopUserInputCapture();
    }

    /// <summary>
    /// Told of each action the user's input ran while input capture is on.
    /// </summary>
    [ServiceContract]
    public interface IActionScriptClientNotify
    {
        [OperationContract(IsOneWay = true)]
        void OnActionRecorded(ActionScriptInformation script);
    }

    /// <summary>
    /// The callback of an IActionScript client: PanelCallBackFilter hands it each recorded action.
    /// </summary>
    public interface INotifyPanelEvents : IAcwEventNotify<PanelEvents>, IActionScriptClientNotify
    {
    }

    public enum PanelEvents
    {
        CallRecorded
    }
}
