namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>Names the touch screens share.</summary>
    public static class Constants
    {
        public static class General
        {
            /// <summary>The font the handle buttons draw their text in.</summary>
            public const string StandardFontName = "Tahoma";
        }
    }
}
