namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// A method for creating instance of derived ScreenControl controls in an abstract way
    /// </summary>
    /// <typeparam name="T">ScreenControl derived control class that should be created</typeparam>
    public class ScreenControlFactory<T> : Weltezo.Screens.Layout.ScreenControlFactory where T : ScreenControl, new()
    {
        /// <summary>
        /// Create a new IScreenControl of type T
        /// </summary>
        /// <returns>An IScreenControl of type T</returns>
        public override IScreenControl NewControl()
        {
            // A new instance on every call. ScreenControl captures the current synchronization
            // context in its constructor, so this should be called on the UI thread.
            return new T();
        }
    }
}
