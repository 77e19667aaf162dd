namespace Weltezo.Menus.Triggers
{
    /// <summary>
    /// RawLevel comes from the adaptor, and LevelTrigger fills Level and OldLevel.
    /// </summary>
    public class TriggerEventArgs
    {
        public int RawLevel
        {
            get;
            set;
        }

        public float Level
        {
            get;
            set;
        }

        public float OldLevel
        {
            get;
            set;
        }
    }
}
