/*
 * An event payload with no data of its own; its key is always 0.
 */
namespace Weltezo.Acw.Events
{
    public sealed class AcwEventNull : AcwEventData
    {
        public override object BuildKey()
        {
            return 0;
        }
    }
}
