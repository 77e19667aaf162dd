/*
 * Callback that passes a group, an index and an int timeStamp, with no level value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemNewTimeStampLevelHandler(string group, int index, int timeStamp);
}
