/*
 * Declares an abstract keyboard controller that exposes keyboard visibility, focus, keyboard
 * grabbing and clipboard operations as menu actions, and leaves their behaviour to subclasses.
 * Construction calls the subclass's Initialise, then registers the controller as a provider along
 * with four text-edit events. The ShowKeyboard action takes a command name as a string, parses it
 * into KeyboardOpenCommands and forwards it to the protected overload.
 */
#region Using directives
using System;
using Weltezo.Acw.Titan.Cues;
using Weltezo.Acw.Titan.Representation;
using Weltezo.Acw.Titan.Effects;
using Weltezo.Acw.Titan.Constants;
using Weltezo.Acw.Desktop.Exceptions;
using Weltezo;
using Weltezo.Acw.Titan.AcwTypes;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Show;
using Weltezo.Acw;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;

#endregion

namespace Weltezo.Titan.Controllers
{
    public abstract class AbstractKeyboardController : Controller
    {
        public enum KeyboardOpenCommands
        {
            Close,
            ShowAuto,
            ShowForcePicture,
            ShowText,
            ShowFileImport
        }

        protected abstract void Initialise();

        public AbstractKeyboardController()
        {
            // Initialise runs inside the base constructor, before any subclass constructor body,
            // so it cannot rely on values those bodies assign.
            this.Initialise();
            this.RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.TryRegisterEvent("BeginTextEdit.Seconds");
            Provider.TryRegisterEvent("BeginTextEdit.PhaseAngle");
            Provider.TryRegisterEvent("BeginTextEdit.IntegerValue");
            Provider.TryRegisterEvent("BeginTextEdit.MenuProperty");
        }

        protected override void RefreshProperties()
        {
        }

        public override string XmlNodeName
        {
            get
            {
                // Controller.LoadThisController looks up "acw.section/" plus this name, so
                // changing it stops sections in saved shows from being found.
                return "keyboardController";
            }
        }

        [MenuAction("ShowKeyboard", typeof(StringHandler))]
        public void SetKeyboardVisibleKey(string keyboardOpenCommand)
        {
            // Enum.Parse here is case-sensitive and throws on unknown names, so "ShowText" maps to
            // ShowText, while "showtext" or null throws.
            SetKeyboardVisibleKey((KeyboardOpenCommands)Enum.Parse(typeof(KeyboardOpenCommands), keyboardOpenCommand));
        }

        protected abstract void SetKeyboardVisibleKey(KeyboardOpenCommands keyboardOpenCommands);

        [MenuAction("IsPictureTextboxFocused", typeof(TestHandler))]
        public abstract bool IsPictureTextboxFocused();

        /// <summary>
        /// Serves as the handler type for the GrabKeyboard menu action, whose method takes one bool
        /// and returns bool.
        /// </summary>
        public delegate bool BoolTestHandler(bool flag);

        [MenuAction("GrabKeyboard", typeof(BoolTestHandler))]
        public abstract bool GrabKeyboard(bool pcEditorMode);

        [MenuAction("CutToClipboard", typeof(VoidHandler))]
        public abstract void CutToClipboard();

        [MenuAction("CopyToClipboard", typeof(VoidHandler))]
        public abstract void CopyToClipboard();

        [MenuAction("CopyTextToClipboard", typeof(StringHandler))]
        public abstract void CopyTextToClipboard(string text);

        [MenuAction("PasteFromClipboard", typeof(VoidHandler))]
        public abstract void PasteFromClipboard();

        [MenuAction("PasteTextFromClipboard", typeof(StringHandler))]
        public abstract void PasteTextFromClipboard(string propertyId);
    }
}
