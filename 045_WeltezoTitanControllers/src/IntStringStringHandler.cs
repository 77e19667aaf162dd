namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Callback that passes an int id and two strings.
    /// </summary>
    public delegate void IntStringStringHandler(int id, string stringValue1, string stringValue2);
}
