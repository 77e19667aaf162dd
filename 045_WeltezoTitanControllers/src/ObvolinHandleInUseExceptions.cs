using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Recording onto a group handle that is in use: the menu asks whether to merge or replace.
    /// </summary>
    public class ObvolinGroupHandleInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinGroupHandleInUseException()
            : base()
        { }
    }

    /// <summary>
    /// Recording onto a palette handle that is in use: the menu asks whether to merge or replace.
    /// </summary>
    public class ObvolinPaletteHandleInUseException : ObvolinMenuErrorBaseException
    {
        public ObvolinPaletteHandleInUseException()
            : base()
        { }
    }
}
