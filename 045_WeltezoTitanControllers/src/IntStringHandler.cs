namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Callback that passes an int id and one string.
    /// </summary>
    public delegate void IntStringHandler(int id, string stringValue);
}
