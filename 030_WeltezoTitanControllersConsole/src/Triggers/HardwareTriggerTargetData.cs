namespace Weltezo.Titan.Controllers.Console.Triggers
{
    /// <summary>
    /// A trigger target that is a panel key or fader, found by class, group and index.
    /// </summary>
    public class HardwareTriggerTargetData : TriggerTargetData
    {
        public string KeyClass { get; set; }

        public string KeyGroup { get; set; }

        public int KeyIndex { get; set; }

        public override string GetDescription()
        {
            return DescriptionText ?? string.Empty;
        }
    }
}
