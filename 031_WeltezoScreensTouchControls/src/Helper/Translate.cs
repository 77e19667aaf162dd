using Weltezo.Menus.Language;

namespace Weltezo.Screens.Touch.Helper
{
    /// <summary>
    /// A text of the touch screens in its translation context. Display is the text in the menu
    /// system's language (Library, set once the menus and their languages are loaded), or the
    /// text itself until then.
    /// </summary>
    public class Translate
    {
        public Translate(string context, string invariant)
        {
            Context = context;
            Invariant = invariant;
        }

        public static LanguageLibrary Library { get; set; }

        public string Context { get; }

        public string Invariant { get; }

        public string Display
        {
            get { return Library == null ? Invariant : Library.Lookup(Context).Translate(Invariant); }
        }
    }
}
