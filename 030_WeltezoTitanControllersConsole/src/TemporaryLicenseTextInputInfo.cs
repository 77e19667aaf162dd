using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.TextInput;
using Weltezo.General.ExceptionHandling;
using System.Management;
namespace Weltezo.Titan.Controllers.Console
{
    /// <summary>
    /// Model for temporary license number entry console
    /// </summary>
    public class TemporaryLicenseTextInputInfo : ActionParameterTextInputInformation
    {
        public TemporaryLicenseTextInputInfo(MenuCaption caption) : base(caption) { }

        /// <summary>
        /// Total length including hyphens. Typing one character at a time gives nine groups of four
        /// joined by eight hyphens, e.g. ABCD-EFGH-…; 9×4 + 8 = 44.
        /// </summary>
        const int LicenseLength = 44;
        /// <summary>
        /// Index of first hyphen, must fill in 4 charactors
        /// </summary>
        const int FirstHyphen = 4;
        /// <summary>
        /// Subsequent hyphens are inserted after five charactors
        /// </summary>
        const int HyphenPattern = 5;

        public override void InsertText(string insertText)
        {
            //Only handle the first license length charactors
            if ((Text.Length + insertText.Length) > LicenseLength)
            {
                // Keeps only as many characters as still fit within LicenseLength.
                insertText = insertText.Substring(0, LicenseLength - Text.Length);
            }

            //Convert to upper case
            insertText = insertText.ToUpper();

            // Automatic formatting applies only when typing at the end. Leading and trailing
            // hyphens are trimmed so they do not double the ones inserted automatically.
            if (CursorPos == Text.Length)
            {
                //Only insert text at the end
                base.InsertText(insertText.Trim(new char[] { '-' }));

                // True when the length is 4, 9, 14 … 39, i.e. after each full group, but not at
                // the full 44.
                if ((Text.Length - FirstHyphen) % HyphenPattern == 0 && Text.Length < LicenseLength)
                {
                    //Add a hypen after every 5 charactors
                    Text = Text + "-";
                    MoveCursorToEnd();
                }
            }
            else
            {
                //Fall back to the default
                base.InsertText(insertText);
            }
        }
    }
}
