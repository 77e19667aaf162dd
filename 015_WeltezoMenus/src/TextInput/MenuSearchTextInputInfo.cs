namespace Weltezo.Menus.TextInput
{
    /// <summary>
    /// The text box of a menu's live search: its text is the menu's search filter.
    /// </summary>
    public class MenuSearchTextInputInfo : BaseTextInputInformation
    {
        private readonly Menu menu;

        public MenuSearchTextInputInfo(Menu menu)
            : base(null, true, false)
        {
            this.menu = menu;
        }

        public override string Text
        {
            get { return menu.LiveSearchFilterString ?? string.Empty; }
            set
            {
                menu.LiveSearchFilterString = value ?? string.Empty;
                OnUpdated();
            }
        }
    }
}
