/*
 * Base for data describing a trigger target: its type, text and a computed description.
 */
namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public abstract class TriggerTargetData
    {
        public TriggerTypes Type { get; set; }

        public string DescriptionText { get; set; }

        public abstract string GetDescription();
    }
}
