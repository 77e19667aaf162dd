using System.Runtime.Serialization;
using System.Threading;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Panel
{
    /// <summary>
    /// One recorded action. Each gets a key of its own, so a batch keeps every action.
    /// </summary>
    [DataContract]
    public class ActionScriptEvent : AcwEventData
    {
        private static int lastKey;

        public ActionScriptEvent(ActionScriptInformation script)
        {
            Script = script;
            Key = Interlocked.Increment(ref lastKey);
        }

        [DataMember]
        public ActionScriptInformation Script { get; set; }

        public override object BuildKey()
        {
            return Interlocked.Increment(ref lastKey);
        }
    }

    /// <summary>
    /// Hands each recorded action of a batch to a client that takes them one by one.
    /// </summary>
    public class PanelCallBackFilter : ICallbackFilter<PanelEvents>
    {
        public bool NotifyClient(IAcwEventNotify<PanelEvents> client, PanelEvents eventId, AcwEventData data)
        {
            var notify = client as IActionScriptClientNotify;
            var scripts = data as AcwEventDataCollection<ActionScriptEvent>;
            if (notify == null || scripts == null || eventId != PanelEvents.CallRecorded)
            {
                return false;
            }

            foreach (ActionScriptEvent recorded in scripts)
            {
                notify.OnActionRecorded(recorded.Script);
            }
            return true;
        }
    }
}
