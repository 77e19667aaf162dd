/*
 * Lets the user pick a page of a handle group and forwards each button press and release to the
 * menu system. It also keeps a vertical scroll position per page index in a PageScrollPositions
 * map that the owner supplies. On mouse down it saves the position of the page being left. The
 * press then looks up the saved position of the chosen page and raises PageScrollChanged with an
 * absolute vertical scroll request for the owner to apply. The currentPage field links these
 * steps, and when it is empty it is filled from whichever page in GroupModel.Pages is marked
 * Selected. Without a map, nothing is saved or restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Screens.Layout.Scrolling;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Interaction logic for HandlePageSelector.xaml
    /// </summary>
    public partial class HandlePageSelector : UserControl
    {
        public static readonly DependencyProperty CurrentScrollPositionProperty = DependencyProperty.Register("CurrentScrollPosition", typeof(double), typeof(HandlePageSelector), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty GroupModelProperty
            = DependencyProperty.Register("GroupModel", typeof(HandleGroupViewModel), typeof(HandlePageSelector), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MenuSystemProperty
            = DependencyProperty.Register("MenuSystem", typeof(MenuManager), typeof(HandlePageSelector), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ShowBanksProperty
            = DependencyProperty.Register("ShowBanks", typeof(bool), typeof(HandlePageSelector), new UIPropertyMetadata(true));

        public event EventHandler<ScrollRequest> PageScrollChanged;

        /// <summary>
        /// Page whose scroll position is saved on the next mouse down; it stays null until a press
        /// happens or a selected page is found.
        /// </summary>
        HandlePageViewModel currentPage;

        PageScrollPositions pageScrollPositions;

        public HandlePageSelector()
        {
            InitializeComponent();
        }
        public PageScrollPositions PageScrollPositions
        {
            get { return pageScrollPositions; }
            set { pageScrollPositions = value; }
        }

        public double CurrentScrollPosition
        {
            get { return (double)GetValue(CurrentScrollPositionProperty); }
            set { SetValue(CurrentScrollPositionProperty, value); }
        }

        public HandleGroupViewModel GroupModel
        {
            get { return (HandleGroupViewModel)GetValue(GroupModelProperty); }
            set { SetValue(GroupModelProperty, value); }
        }

        public MenuManager MenuSystem
        {
            get { return (MenuManager)GetValue(MenuSystemProperty); }
            set { SetValue(MenuSystemProperty, value); }
        }

        public bool ShowBanks
        {
            get { return (bool)GetValue(ShowBanksProperty); }
            set { SetValue(ShowBanksProperty, value); }
        }

        /// <summary>
        /// Finds the page being left and saves its position before PageButtonPress replaces
        /// currentPage; in the other order, the old position would be stored under the new page's
        /// index.
        /// </summary>
        private void PageButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (currentPage == null)
            {
                // Find the currently selected one if is not in the track...
                foreach (HandlePageViewModel page in GroupModel.Pages)
                {
                    if (page.Selected)
                    {
                        currentPage = page;
                        break;
                    }
                }
            }

            SaveCurrentPageScrollPosition();

            PageButtonPress(sender, MenuEventTypes.OnButtonDown);
        }

        /// <summary>
        /// currentPage is set to the released button's page before the press is handled, so
        /// PageButtonPress sees no change and only restores that page's position.
        /// </summary>
        private void PageButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button) {
                currentPage = ((Button)sender).Content as HandlePageViewModel;
            }
            PageButtonPress(sender, MenuEventTypes.OnButtonUp);
        }

        private void PageButtonPress(object sender, MenuEventTypes type)
        {
            HandlePageViewModel theModel = ((Button)sender).Content as HandlePageViewModel;
            if (MenuSystem != null)
            {
                this.MenuSystem.InjectInput(type, "SelectPage", GroupModel.CurrentHandleGroup.Name, theModel.Index);
            }
            if (theModel != currentPage)
            {
                currentPage = theModel;
            }
            if (this.PageScrollPositions != null)
            {
                float verticalScrollPosition = 0;
                // The out value from the lookup is passed on as it is, whether or not this page
                // has a saved entry.
                this.PageScrollPositions.TryGetValue(currentPage.Index, out verticalScrollPosition);
                UpdateScrollPostion(verticalScrollPosition);
            }
        }

        private void BankButton_Click(object sender, RoutedEventArgs e)
        {
            HandlePageBankViewModel theModel = ((Button)sender).Content as HandlePageBankViewModel;
            // Choosing a bank sets the group's start page to the bank's start index and unchecks
            // BankButton.
            GroupModel.StartPage = theModel.StartIndex;
            BankButton.IsChecked = false;
        }

        public void SaveCurrentPageScrollPosition()
        {
            if (currentPage != null && this.PageScrollPositions != null)
            {
                // Removing before adding replaces any earlier entry, so each page index holds a
                // single saved position.
                if (this.PageScrollPositions.ContainsKey(currentPage.Index))
                {
                    this.PageScrollPositions.Remove(currentPage.Index);
                }
                this.PageScrollPositions.Add(currentPage.Index, (float)CurrentScrollPosition);
            }
        }

        /// <summary>
        /// Public way for the owner to reapply the current page's saved position, using the same
        /// Selected fallback as mouse down; it does nothing if no page is found or no map is set.
        /// </summary>
        public void UpdateCurrentPageScrollPosition()
        {
            if (currentPage == null)
            {
                // Find the currently selected one if is not in the track...
                foreach (HandlePageViewModel page in GroupModel.Pages)
                {
                    if (page.Selected)
                    {
                        currentPage = page;
                        break;
                    }
                }
            }

            if (currentPage != null && this.PageScrollPositions != null)
            {
                float verticalScrollPosition = 0;
                this.PageScrollPositions.TryGetValue(currentPage.Index, out verticalScrollPosition);
                UpdateScrollPostion(verticalScrollPosition);
            }
        }

        private void UpdateScrollPostion(double verticalScrollPosition)
        {
            // Raised only when there are subscribers; the position is sent as an absolute vertical
            // scroll, not a relative one.
            if (PageScrollChanged != null)
            {
                PageScrollChanged(this, new ScrollRequest(ScrollRequest.Directions.Vertical, ScrollRequest.Behaviour.AbsoluteScroll, (float)verticalScrollPosition));
            }
        }
    }
}
