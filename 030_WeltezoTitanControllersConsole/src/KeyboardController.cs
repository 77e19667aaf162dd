/*
 * Connects the menu text editor to an on-screen keyboard. The constructor registers text-input
 * info factories with the keyboard plugin by type name, optionally takes the internal KeyboardView
 * singleton, and tracks application focus. After Initialise subscribes to the TextEditor, each
 * update sends the display text, cursor and selection either to the internal keyboard or to values
 * under the shell registry key. It then works out the keyboard mode from the focused input.
 * Clipboard operations run inside closures passed to the supplied UI-thread invoke delegate.
 */
using System;
using Microsoft.Win32;
using System.Security.AccessControl;

using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.TextInput;
using Weltezo.Keyboard;
using Weltezo.Titan.Controllers.TextInput;

using System.Diagnostics;
using System.Security;
using System.Xml;
using System.Windows;

namespace Weltezo.Titan.Controllers.Console
{
	/// <summary>
	/// Keyboard Controller Variables and Methods
	/// </summary>
	[MenuProvider("Keyboard")]
	public class KeyboardController : AbstractKeyboardController
	{
		/// <summary>
		/// Every clipboard action is wrapped in a VoidHandler and passed to this delegate rather
		/// than run directly.
		/// </summary>
		private readonly PanelManagerBase.BeginInvokeDelegate uiThreadInvokeDelegate;
		private readonly KeyboardInputPlugin keyboardInputPlugin;

		/// <summary>
		/// This field is null unless useInternalKeyboard was passed, and null selects the registry
		/// path for text and visibility.
		/// </summary>
		private readonly KeyboardView keyboard;
		private readonly CommandController command;
		private readonly SettingsController settings;

		private const string ShellRegistryKey = "Software\\Weltezo\\Shell";

		public KeyboardController(KeyboardInputPlugin keyboardInputPlugin, PanelManagerBase.BeginInvokeDelegate UIThreadInvokeDelegate, bool useInternalKeyboard, CommandController command, SettingsController settings)
		{
			if (useInternalKeyboard)
			{
				// MonitorRegistry is turned off before the singleton is read.
				KeyboardView.MonitorRegistry = false;
				keyboard = KeyboardView.Instance;
			}

			this.keyboardInputPlugin = keyboardInputPlugin;
			this.uiThreadInvokeDelegate = UIThreadInvokeDelegate;

			// Binds the TextInputInfoProvider
			keyboardInputPlugin.RegisterTextInputInfo("PictureText", this.PictureTextInputInfoProvider);
			keyboardInputPlugin.RegisterTextInputInfo("Picture", this.PictureTextInputInfoProvider);
			keyboardInputPlugin.RegisterTextInputInfo("MaskedText", this.MaskedTextInputInfoProvider);
			keyboardInputPlugin.RegisterTextInputInfo("Timecode", this.TimecodeTextInputInfoProvider);
			keyboardInputPlugin.RegisterTextInputInfo("TemporaryLicense", this.TemporaryLicenseInfoProvider);
			keyboardInputPlugin.RegisterTextInputInfo("Command", this.CommandTextInputInfoProvider);
			keyboardInputPlugin.RegisterTextInputInfo("Time", this.FloatTimeTextInputInfoProvider);


			// Application.Current is null when no WPF Application exists. In that case the
			// plugin's ApplicationFocused flag is never updated from here.
			if (Application.Current != null)
			{
				Application.Current.Activated += Application_Activated;
				Application.Current.Deactivated += Application_Deactivated;
			}
			
			this.command = command;
			this.settings = settings;
		}

		/// <summary>
		/// Picture string input
		/// </summary>
		/// <param name="menuCaption"></param>
		/// <param name="xml"></param>
		/// <returns></returns>
		private BaseTextInputInformation PictureTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
		{
			return new PictureTextInputInformation(menuCaption, xml);
		}

		/// <summary>
		/// Masked string input
		/// </summary>
		/// <param name="menuCaption"></param>
		/// <param name="xml"></param>
		/// <returns></returns>
		private BaseTextInputInformation MaskedTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
		{
			return new MaskedTextInputInformation(menuCaption);
		}

		protected BaseTextInputInformation TimecodeTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
		{
			return new TimecodeActionParameterTextInputInformation(menuCaption);
		}

		protected BaseTextInputInformation CommandTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
		{
			return new CommandTextInputInformation(menuCaption, this.command);
		}

		protected BaseTextInputInformation FloatTimeTextInputInfoProvider(MenuCaption menuCaption, XmlNode xml)
		{
			return new FloatTimeActionParameterTextInputInformation(menuCaption, this.settings);
		}

		protected BaseTextInputInformation TemporaryLicenseInfoProvider(MenuCaption menuCaption, XmlNode xml)
		{
			return new TemporaryLicenseTextInputInfo(menuCaption);
		}

		protected override void Initialise()
		{
			TextEditor.Instance.TextInputInfoUpdated += this.OnTextEditorInputInfoUpdated;
		}

		#region keyboard stuff

		/// <summary>
		/// Updates the UI whether the virtual keyboard should be visible or not.
		/// </summary>
		/// <param name="value">keyboard open state to set</param>
		public override void SetKeyboardVisibleKey(KeyboardOpenCommands value)
		{
			// Prefer Weltezo.Keyboard DLL if available
			if (keyboard != null)
			{
				// The cast between the two KeyboardOpenCommands enums converts by underlying
				// value.
				keyboard.UpdateVisibility((KeyboardView.KeyboardOpenCommands)value);
				return;
			}

			// Otherwise, try fallback registry settings
			try
			{
				// OpenSubKey returns null when the key does not exist, and then nothing is
				// written.
				RegistryKey shellKey = Registry.CurrentUser.OpenSubKey(ShellRegistryKey,
					RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);

				if (shellKey != null)
				{
					object currentValue = shellKey.GetValue("VirtualKeyboardVisible", null);
					// The value is written only when it already exists and differs from the
					// requested state. A missing value is never created here.
					if (currentValue != null && (KeyboardOpenCommands)currentValue != value)
					{
						shellKey.SetValue("VirtualKeyboardVisible", (int)value);
					}
				}
			}
			catch (SecurityException ex)
			{
				// Only SecurityException is caught, and it is logged as a warning. Other registry
				// errors propagate to the caller.
				ExceptionManager.LogException(
					new ApplicationException("Unable to access the Titan Shell virtual keyboard visibility.", ex),
					TraceEventType.Warning);
			}
		}

		protected virtual void SetKeyboardVisibleKey(BaseTextInputInformation textInputInfo)
		{
			// A null info means no text entry has focus, so the keyboard closes. As an example, a
			// mask that matches "5" but neither "a" nor "A" also stays Close unless picture mode
			// applies.
			KeyboardOpenCommands visibility = KeyboardOpenCommands.Close;
			if (textInputInfo != null)
			{
				// Order matters, because each later check overrides the earlier ones. Start
				// hidden. Use QWERTY if there is no mask or the mask accepts a letter. Picture
				// mode switches to the picture pad. A picture entry with ShowKeyboard false always ends
				// hidden.
				if (textInputInfo.MaskRegex == null || textInputInfo.MaskRegex.IsMatch("a") || textInputInfo.MaskRegex.IsMatch("A"))
				{
					visibility = KeyboardOpenCommands.ShowText;
				}
				
				if (textInputInfo is PictureTextInputInformation && ((PictureTextInputInformation)textInputInfo).PictureMode)
				{
					visibility = KeyboardOpenCommands.ShowForcePicture;
				}

				if (textInputInfo is PictureTextInputInformation && !((PictureTextInputInformation)textInputInfo).ShowKeyboard)
				{
					visibility = KeyboardOpenCommands.Close;
				}
			}

			SetKeyboardVisibleKey(visibility);
		}

		/// <summary>
		/// Updates the UI with the current displayed text for the virtual keyboard.
		/// </summary>
		protected void UpdateRegistryText(BaseTextInputInformation textInputInfo)
		{
			try
			{
				RegistryKey shellKey = Registry.CurrentUser.OpenSubKey(ShellRegistryKey,
					RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);

				if (shellKey != null)
				{
					// With no focused input, an empty text and -1 for the cursor and selection are
					// written, which clears what the shell shows.
					string text = string.Empty;
					int cursorPos = -1;
					int selectionLength = -1;

					if (textInputInfo != null)
					{
						text = textInputInfo.DisplayText;
						cursorPos = textInputInfo.CursorPos;
						selectionLength = textInputInfo.SelectionLength;
					}
					shellKey.SetValue("VirtualKeyboardText", text);
					shellKey.SetValue("VirtualKeyboardCursorPos", cursorPos);
					shellKey.SetValue("VirtualKeyboardSelectionLength", selectionLength);
				}
			}
			catch (SecurityException ex)
			{
				ExceptionManager.LogException(
					new ApplicationException("Unable to access the Titan Shell virtual keyboard text information.", ex),
					TraceEventType.Warning);
			}
		}

		protected virtual void OnTextEditorInputInfoUpdated(object sender, EventArgs e)
		{
			BaseTextInputInformation textInputInfo = TextEditor.Instance.TextInputInfo;

			// Prefer the internal keyboard if available
			if (this.keyboard != null)
			{
				if (textInputInfo != null)
				{
					keyboard.UpdateFocusText(textInputInfo.DisplayText, textInputInfo.CursorPos, textInputInfo.SelectionLength);
				}
				else
				{
					// The internal keyboard gets the same null/-1/-1 signal for no focused text.
					keyboard.UpdateFocusText(null, -1, -1);
				}
			}
			// If no internal keyboard, push value to registry so exe can pick it up.
			else
			{
				UpdateRegistryText(textInputInfo);
			}

			// Keyboard visibility for the text box
			SetKeyboardVisibleKey(textInputInfo);
		}

		private void Application_Activated(object sender, EventArgs e)
		{
			// Activation and deactivation of the WPF application toggle the plugin's
			// ApplicationFocused flag.
			keyboardInputPlugin.ApplicationFocused = true;
		}

		private void Application_Deactivated(object sender, EventArgs e)
		{
			keyboardInputPlugin.ApplicationFocused = false;
		}

		/// <summary>
		/// Return true if an picture textbox is focused
		/// </summary>
		public override bool IsPictureTextboxFocused()
        {
			// This is true for PictureTextInputInformation and any subclass, and false when
			// nothing is focused.
			return TextEditor.Instance.TextInputInfo is PictureTextInputInformation;
        }

		#endregion keyboard stuff

		#region Clipboard stuff

		public override bool GrabKeyboard(bool pcEditorMode)
		{
			// The keyboard is grabbed only outside PC editor mode and only while a text entry has
			// focus.
			return (!pcEditorMode) && TextEditor.Instance.TextEntryFocused;
		}

		public override void CutToClipboard()
		{
			// The input info is captured before invoking, so the closure acts on this object even
			// if focus moves before it runs.
			BaseTextInputInformation textInputInfo = TextEditor.Instance.TextInputInfo;
			if (textInputInfo != null)
			{
				this.uiThreadInvokeDelegate(new VoidHandler(() =>
				{
					// Empty text clears the clipboard instead of copying. Either way, the input is
					// cleared afterwards.
					if (!string.IsNullOrEmpty(textInputInfo.DisplayText))
					{
						System.Windows.Clipboard.SetText(textInputInfo.DisplayText);
					}
					else
					{
						Clipboard.Clear();
					}
					textInputInfo.Clear();
				}));
			}
		}

		public override void CopyToClipboard()
		{
			BaseTextInputInformation textInputInfo = TextEditor.Instance.TextInputInfo;
			if (textInputInfo != null)
			{
				// Copy shares CopyTextToClipboard, so an empty display text clears the clipboard.
				CopyTextToClipboard(textInputInfo.DisplayText);
			}
		}

		public override void CopyTextToClipboard(string text)
		{
			this.uiThreadInvokeDelegate(new VoidHandler(() =>
			{
				if (!string.IsNullOrEmpty(text))
				{
					Clipboard.SetText(text);
				}
				else
				{
					Clipboard.Clear();
				}
			}));
		}

		public override void PasteFromClipboard()
		{
			BaseTextInputInformation textInputInfo = TextEditor.Instance.TextInputInfo;
			if (textInputInfo != null)
            {
				this.uiThreadInvokeDelegate(new VoidHandler(() =>
				{
                    // Nothing is inserted when the clipboard holds no text.
                    if (System.Windows.Clipboard.ContainsText())
                    {
						textInputInfo.InsertText(System.Windows.Clipboard.GetText());
                    }
                }));
			}
		}

		public override void PasteTextFromClipboard(string propertyId)
		{
			// A focused text input is only the condition here. The clipboard text goes into the
			// provider property named by propertyId, and that property is set to an empty string
			// when the clipboard has no text.
			if (TextEditor.Instance.TextInputInfo != null)
			{
				this.uiThreadInvokeDelegate(new VoidHandler(() =>
				{
					if (System.Windows.Clipboard.ContainsText())
					{
						Provider.GetProperty(propertyId).Value = System.Windows.Clipboard.GetText();
					}
					else
					{
						Provider.GetProperty(propertyId).Value = string.Empty;
					}
				}));
			}
		}

		#endregion Clipboard stuff

		#region Calc stuff
		/// <summary>
		/// The attribute exposes this value to menus as "Numeric.InputValue", starting at 0.
		/// </summary>
		[MenuProperty("Numeric.InputValue", false, MenuAPIVisibility.None)]
		private readonly MenuProperty<float> numericInputValue = new MenuProperty<float>(0);
		public float NumericInputValue
		{
			get { return numericInputValue.Value; }
			set
			{
				numericInputValue.Value = value;
			}
		}

		#endregion
	}
}
