using Weltezo.Menus;
using Weltezo.Screens.Layout.Wpf;
using Xunit;

namespace Weltezo.Tests
{
    /// <summary>
    /// The WPF screens do not run under Mono; the soft-key view model choice needs no WPF runtime.
    /// </summary>
    [Collection("Menu system")]
    public class ScreenLayoutWpfTests
    {
        [Fact]
        public void SoftKeyViewModelFollowsTheMenuItemsStyle()
        {
            string Kind(DisplayStyles style) =>
                WindowMenuViewModel.GetViewModelTypeName(new MenuItem { DisplayStyle = style }, MenuManager.PrimaryStackId);

            Assert.Equal("MenuItemOnOffViewModel", Kind(DisplayStyles.OnOff));
            Assert.Equal("MenuItemChangePageViewModel", Kind(DisplayStyles.Previous));
            Assert.Equal("MenuItemToggleViewModel", Kind(DisplayStyles.RadioButton));
            Assert.Equal("MenuItemLinkViewModel", Kind(DisplayStyles.Navigation));
            Assert.Equal("MenuItemTextViewModel", Kind(DisplayStyles.LooksLikeTextInput));
            // a plain button with no pages or links behind it
            Assert.Equal("MenuItemViewModel", Kind(DisplayStyles.Button));
        }
    }
}
