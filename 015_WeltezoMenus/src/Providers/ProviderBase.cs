namespace Weltezo.Menus.Providers
{
    /// <summary>
    /// Holds the script executor that every provider registers with; the <see cref="MenuManager"/> sets it.
    /// </summary>
    public class ProviderBase
    {
        public static IScriptExecutor Executor { get; set; }
    }
}
