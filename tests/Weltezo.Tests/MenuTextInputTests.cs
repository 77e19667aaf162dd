/*
 * Tests that a menu loaded from XML with a masked text input becomes the keyboard text editor's
 * active input, bound to a provider property, shows typed text masked and raises update events. It
 * also tests that a typed menu property reports its old and new values when set. A nested provider
 * class supplies both properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Weltezo.Menus;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>The keyboard's text editing of a menu's text input, and typed property changes.</summary>
    [Collection("Menu system")]
    public class MenuTextInputTests
    {
        /// <summary>
        /// Properties of this provider are addressed as "Login.&lt;name&gt;", as the targetProperty
        /// 'Login.Password' and the editor's reported property show.
        /// </summary>
        [MenuProvider("Login")]
        public class LoginProvider
        {
            [MenuProperty("Password")]
            private readonly MenuProperty<string> password = new MenuProperty<string>("");

            [MenuProperty("Attempts")]
            public readonly MenuProperty<int> Attempts = new MenuProperty<int>(0);
        }

        [Fact]
        public void MenuWithMaskedTextInputIsEditedByTheKeyboardAndShownMasked()
        {
            var manager = new MenuManager();
            var keyboard = new KeyboardInputPlugin();
            // Maps the XML input type 'MaskedText' to the masked input; the factory uses only the
            // caption and ignores the XML element.
            keyboard.RegisterTextInputInfo("MaskedText", (caption, xml) => new MaskedTextInputInformation(caption));
            manager.PluginManager.RegisterPlugin(keyboard);
            using (var provider = new ActionProvider())
            {
                provider.RegisterProvider(new LoginProvider());
                var xml = "<weltezo.menus><mainMenu id='Main' stack='Primary'><menuItem id='Pwd' caption='Password'>" +
                    "<textInput type='MaskedText' targetProperty='Login.Password'/></menuItem></mainMenu></weltezo.menus>";
                manager.AddMenus(new Dictionary<string, Stream> { { "test.amx", new MemoryStream(Encoding.UTF8.GetBytes(xml)) } }, name => null);
                manager.FinishLoad();
                // Ensures the load produced no errors before the editor is inspected.
                Assert.Empty(manager.MenuLoadErrors);

                var editor = TextEditor.Instance;
                var updates = 0;
                // The counter is attached after loading, so it counts only updates raised from the
                // InsertText call below.
                editor.TextInputInfoUpdated += (s, e) => updates++;
                var input = Assert.IsType<MaskedTextInputInformation>(editor.TextInputInfo);
                Assert.Equal("Login.Password", editor.CurrentTextProperty());
                input.InsertText("ab1");
                // Three inserted characters show as three asterisks; the underlying text is not
                // checked here.
                Assert.Equal("***", input.DisplayText);
                Assert.True(updates > 0);
            }
        }

        [Fact]
        public void TypedPropertyReportsItsChangeTyped()
        {
            var login = new LoginProvider();
            ActionParameterChangedEventArgs<int> change = null;
            // Any args not of the generic type become null, and reading OldValue below would then
            // throw.
            login.Attempts.ValueChanged += (s, e) => change = e as ActionParameterChangedEventArgs<int>;
            // The property starts at 0, so setting it to 3 yields OldValue 0 and NewValue 3.
            login.Attempts.SetValue(3, MenuPropertyAuthorCredentials.User);
            Assert.Equal(0, change.OldValue);
            Assert.Equal(3, change.NewValue);
        }
    }
}
