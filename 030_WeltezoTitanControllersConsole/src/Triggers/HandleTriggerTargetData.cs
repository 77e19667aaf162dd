using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.Triggers
{
    /// <summary>
    /// A trigger target that is an action (ActionId) on a handle.
    /// </summary>
    public class HandleTriggerTargetData : TriggerTargetData
    {
        public Handle TargetHandle { get; set; }

        public string ActionId { get; set; }

        public override string GetDescription()
        {
            return TargetHandle != null ? TargetHandle.GetDescription(false) : DescriptionText ?? string.Empty;
        }
    }
}
