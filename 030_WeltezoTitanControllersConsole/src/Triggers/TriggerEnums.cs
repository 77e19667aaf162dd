/*
 * Enums naming trigger stimuli, targets, types and DJ decks.
 */
namespace Weltezo.Titan.Controllers.Console.Triggers
{
    public enum DjTapDeckNames
    {
        Deck1 = 1,
        Deck2 = 2,
        Deck3 = 3,
        Deck4 = 4,
        /// <summary>
        /// Master takes 0, so decks 1 to 4 match their member values.
        /// </summary>
        Master = 0
    }

    public enum StimulusTypes
    {
        GPIO,
        Midi,
        Dmx,
        sACN,
        Audio,
        PioneerDJBPM
    }

    internal enum TriggerTargets
    {
        Hardware,
        Item
    }

    public enum TriggerTypes
    {
        Action,
        Binary,
        Level,
        PioneerDJBPM
    }
}
