/*
 * A handle group page whose text form is its name or, when the name is null or empty, its
 * one-based index, so index 4 shows as 5.
 */
namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class RolleredHandleGroupPage : HandleGroupPage
    {
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return (Index + 1).ToString();
            }
            return Name;
        }

        public RolleredHandleGroupPage(int index)
            : base(index)
        {
        }

        public RolleredHandleGroupPage(int index, int defaultWidth)
            : base(index)
        {
        }
    }
}
