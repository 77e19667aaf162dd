/*
 * Splits one linear page index into a roller page and a playback page by dividing by the roller
 * stride, and publishes both through the menu Provider. Every assignment to Page pushes the page,
 * roller page and playback page into Provider properties, each with a printable form. Changing the
 * roller or playback part rebuilds Page from the other part, so the two always stay consistent.
 * The constructor has to set name and stride before it registers keys and refreshes properties.
 */
using System;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
    public class RolleredHandleGroup : HandleGroup
    {
        /// <summary>
        /// Playback pages per roller page; every page index is divided by it, so a stride of zero
        /// makes the RollerPage and PlaybackPage getters throw DivideByZeroException.
        /// </summary>
        private int rollerStride;

        public RolleredHandleGroup(String name, int rollerSegments, int rollerStride, int maximumPages) : base()
        {
            this.rollerStride = rollerStride;
            this.name = name;
            // A page spans all roller segments, e.g. stride 10 with 4 segments gives a width of
            // 40.
            pageWidth = rollerStride * rollerSegments;
            maxPages = maximumPages;
            // Name and stride must already be set: the registered keys embed Name, and
            // RefreshProperties divides by rollerStride.
            RegisterInterfaces();
            RefreshProperties();
        }

        public override int Page
        {
            get => page;
            set
            {
                // OnLeavingPage runs on every assignment, even one to the current page, while
                // OnPageChanged runs only on a real change.
                OnLeavingPage();
                int rememberedLastPage = page;
                page = value;
                PageProperties = Page;
                RollerPageProperties = RollerPage;
                PlaybackPageProperties = PlaybackPage;
                if (rememberedLastPage != page)
                {
                    OnPageChanged();
                }
            }
        }

        public override bool CheckHandleGroupInRange(int firstHandle, int width)
        {
            if(firstHandle < 0 || width < 0)
            {
                throw new ArgumentOutOfRangeException("firstHandle, width", "Cannot accept a negative value for a handle index or handle range");
            }
            bool retVal = true;
            int maxHandles = PageWidth * MaxPages;
            // Only need to check the end of the range
            int rangeEnd = firstHandle + 1 + (RollerStride * Page);
            if (rangeEnd + (width - 1) > maxHandles)
            {
                retVal = false;
            }
            return retVal;
        }

        public void ChangePlaybackPage(int index)
        {
            // Requests through the registered actions are ignored while the group is Unfolded.
            if (!Unfolded)
                PlaybackPage = index;
        }
        public void ChangeRollerPage(int index)
        {
            if (!Unfolded)
                RollerPage = index;
        }

        public int RollerStride
        {
            get
            {
                return rollerStride;
            }
        }

        public int RollerPage
        {
            get { return GetRollerPageFromPage(Page); }
            // Keeps the playback part: with stride 10, page 23 is roller 2, playback 3, and
            // setting RollerPage to 5 gives page 53.
            set { Page = (value * rollerStride) + PlaybackPage; }
        }

        int GetRollerPageFromPage(int page)
        {
            return page / rollerStride;
        }

        public int PlaybackPage
        {
            get { return GetPlaybackPageFromPage(Page); }
            // The value is not bounded, so with stride 10 and roller 2, PlaybackPage 12 gives page
            // 32, which reads back as roller 3, playback 2.
            set { Page = (RollerPage * rollerStride) + value; }
        }

        int GetPlaybackPageFromPage(int page)
        {
            return page % rollerStride;
        }

        public override int VisibleWidth => RollerStride;

        public override void RegisterInterfaces()
        {
            base.RegisterInterfaces();
            // All keys take the form "Handles.<Name>.<member>"; the setters below write to these
            // same keys.
            Provider.RegisterAction("Handles." + Name + ".ChangePlaybackPage", new IntHandler(ChangePlaybackPage), null);
            Provider.RegisterAction("Handles." + Name + ".ChangeRollerPage", new IntHandler(ChangeRollerPage), null);
            Provider.RegisterProperty("Handles." + Name + ".RollerPage");
            Provider.RegisterProperty("Handles." + Name + ".PrintableRollerPage");
            Provider.RegisterProperty("Handles." + Name + ".PlaybackPage");
            Provider.RegisterProperty("Handles." + Name + ".PrintablePlaybackPage");
        }

        protected override void RefreshProperties()
        {
            RollerPageProperties = RollerPage;
            // Only the RollerPage key has its change event fired explicitly here.
            Provider.FirePropertyChangedEvents("Handles." + Name + ".RollerPage");
            PlaybackPageProperties = PlaybackPage;
            base.RefreshProperties();
        }

        protected int RollerPageProperties
        {
            set
            {
                Provider.SetProperty("Handles." + Name + ".RollerPage", value);
                Provider.SetProperty("Handles." + Name + ".PrintableRollerPage", RollerPageToString(value));
            }
        }


        protected int PlaybackPageProperties
        {
            set
            {
                Provider.SetProperty("Handles." + Name + ".PlaybackPage", value);
                Provider.SetProperty("Handles." + Name + ".PrintablePlaybackPage", PlaybackPageToString(value));
            }
        }

        public String PrintablePlaybackPage
        {
            get
            {
                return Provider.GetPropertyString("Handles." + Name + ".PrintablePlaybackPage");
            }
        }

        protected virtual String PlaybackPageToString(int playbackPage)
        {
            return Weltezo.General.Utilities.NumberToLettersFormatter.NumberToLetter(playbackPage);

        }

        protected virtual String RollerPageToString(int page)
        {
            // Shown 1-based, so roller page 0 prints "1".
            page++;
            return page.ToString();
        }

        protected override HandleGroupPage CreateNewPage(int page)
        {
            return new RolleredHandleGroupPage(page, PageWidth);
        }

        public override String GetLabelForPageIndex(int page)
        {
            // With stride 10, page 23 gives "3-" followed by PlaybackPageToString(3).
            return String.Format("{0}-{1}", GetRollerPageFromPage(page) + 1,  PlaybackPageToString(GetPlaybackPageFromPage(page)));
        }
    }
}
