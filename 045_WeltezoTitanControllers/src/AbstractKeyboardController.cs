namespace Weltezo.Titan.Controllers
{
	using System;

	using Menus;
	using Menus.Property;


	/// <summary>
	/// The platform specific keyboard controller
	/// </summary>
	public abstract class AbstractKeyboardController : Controller
	{
		/// <summary>
		/// Delegate declaration for the Boolean test handler
		/// </summary>
		public delegate bool BoolTestHandler(bool flag);

		/// <summary>
		/// Platform specific initialisation
		/// </summary>
		protected abstract void Initialise();

		/// <summary>
		/// Initializes a new instance of the <see cref="AbstractKeyboardController"/> class.
		/// </summary>
		public AbstractKeyboardController()
		{
			// Called from the base constructor, so the override runs before the derived class's
			// constructor body and can rely only on fields set by initialisers.
			this.Initialise();

			// Registration follows platform setup. The provider already exists because the base
			// class field initialiser creates it.
			this.RegisterInterfaces();
		}

		public override void RegisterInterfaces()
		{
			// The controller registers itself with its own provider before adding the text-edit
			// events.
			this.Provider.RegisterProvider(this);
			// register events for TextInput
			this.Provider.TryRegisterEvent("BeginTextEdit.Seconds");
			this.Provider.TryRegisterEvent("BeginTextEdit.PhaseAngle");
			this.Provider.TryRegisterEvent("BeginTextEdit.IntegerValue");
			this.Provider.TryRegisterEvent("BeginTextEdit.MenuProperty");
		}

		/// <summary>
		/// Implementation of the refresh - NA for console
		/// </summary>
		protected override void RefreshProperties()
		{
		}

		/// <summary>
		/// Gets the CFG node name.
		/// </summary>
		/// <value>
		/// The CFG node name.
		/// </value>
		public override string XmlNodeName
		{
			// Node name used for this controller in the XML configuration.
			get { return "keyboardController"; }
		}

		/// <summary>
		/// Enum of possible keyboard open states
		/// </summary>
		public enum KeyboardOpenCommands : int
		{
			/// <summary>
			/// Close the keyboard
			/// </summary>
			Close = 0,

			/// <summary>
			/// Open via Auto
			/// </summary>
			ShowAuto,

			/// <summary>
			/// open forcing pictures
			/// </summary>
			ShowForcePicture,

			/// <summary>
			/// Open forcing text
			/// </summary>
			ShowText,

			/// <summary>
			/// Open forcing file import
			/// </summary>
			ShowFileImport,

			/// <summary>
			/// Toggle the visibility of the current state
			/// </summary>
			ToggleVisibility = 7,
		}

		/// <summary>
		/// API stub to set open behaviour
		/// </summary>
		/// <param name="keyboardOpenCommand">The keyboard open command.</param>
		[MenuAction("ShowKeyboard", typeof(StringHandler))]
		public void SetKeyboardVisibleKey(string keyboardOpenCommand)
		{
			// Enum.Parse is case-sensitive and throws on null or unknown names. It also accepts
			// numeric strings: "7" gives ToggleVisibility, while "5" or "6" give values with no
			// name, since ShowFileImport is 4 and the enum then jumps to 7.
			this.SetKeyboardVisibleKey((KeyboardOpenCommands)Enum.Parse(typeof(KeyboardOpenCommands), keyboardOpenCommand));
		}

		/// <summary>
		/// Instructs the client to send the current state
		/// </summary>
		/// <param name="keyboardOpenCommands">The keyboard open commands.</param>
		[MenuAction("SetVisibilityState")]
		public abstract void SetKeyboardVisibleKey(KeyboardOpenCommands keyboardOpenCommands);

		/// <summary>
		/// Tests whether the picture textbox has the focus
		/// </summary>
		/// <returns></returns>
		[MenuAction("IsPictureTextboxFocused", typeof(TestHandler))]
		public abstract bool IsPictureTextboxFocused();

		/// <summary>
		/// Tell Titan to require the keyboard
		/// </summary>
		/// <param name="pcEditorMode">if set to <c>true</c> [pc editor mode].</param>
		/// <returns></returns>
		[MenuAction("GrabKeyboard", typeof(BoolTestHandler))]
		public abstract bool GrabKeyboard(bool pcEditorMode);

		/// <summary>
		/// API stub to cut
		/// </summary>
		[MenuAction("CutToClipboard", typeof(VoidHandler))]
		public abstract void CutToClipboard();

		/// <summary>
		/// API stub to copy
		/// </summary>
		[MenuAction("CopyToClipboard", typeof(VoidHandler))]
		public abstract void CopyToClipboard();

		/// <summary>
		/// API stub to store text
		/// </summary>
		/// <param name="text"></param>
		[MenuAction("CopyTextToClipboard", typeof(StringHandler))]
		public abstract void CopyTextToClipboard(string text);

		/// <summary>
		/// API stub to paste
		/// </summary>
		[MenuAction("PasteFromClipboard", typeof(VoidHandler))]
		public abstract void PasteFromClipboard();

		/// <summary>
		/// API stub to paste
		/// </summary>
		[MenuAction("PasteTextFromClipboard", typeof(StringHandler))]
		public abstract void PasteTextFromClipboard(string propertyId);
	}
}
