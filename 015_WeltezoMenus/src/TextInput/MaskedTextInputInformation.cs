namespace Weltezo.Menus.TextInput
{
    /// <summary>
    /// A caption's text input whose text is hidden (a password): each character shows as a '*'.
    /// </summary>
    public class MaskedTextInputInformation : ActionParameterTextInputInformation
    {
        public const char MaskCharacter = '*';

        public MaskedTextInputInformation(MenuCaption caption)
            : base(caption)
        { }

        public override string DisplayText
        {
            get { return new string(MaskCharacter, Text.Length); }
        }
    }
}
