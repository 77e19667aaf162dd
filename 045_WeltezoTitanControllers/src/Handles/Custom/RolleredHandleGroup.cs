/*
 * Lays a group's pages out as a roller of playback pages: page = RollerPage * rollerStride +
 * PlaybackPage, so with a stride of 10, page 23 is roller page 2, playback page 3. Each page is
 * rollerStride * rollerSegments handles wide, but only rollerStride are visible. Both parts of the
 * page are published as properties and can be changed through registered actions, which are
 * ignored while the group is unfolded.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Handles.Custom
{
	public class RolleredHandleGroup : HandleGroup
	{
		private int rollerStride;

		public int RollerStride => rollerStride;

		public int RollerPage
		{
			get
			{
				return GetRollerPageFromPage(Page);
			}
			set
			{
				// Keeps the playback page: on page 23 with stride 10, setting 5 gives page 53.
				base.Page = value * rollerStride + PlaybackPage;
			}
		}

		public int PlaybackPage
		{
			get
			{
				return GetPlaybackPageFromPage(Page);
			}
			set
			{
				// Keeps the roller page: on page 23 with stride 10, setting 7 gives 27, while 12
				// gives 32, which reads back as roller page 3, playback page 2.
				base.Page = RollerPage * rollerStride + value;
			}
		}

		public override int VisibleWidth => RollerStride;

		public RolleredHandleGroup(string name, int rollerSegments, int rollerStride, int maximumPages)
		{
			this.rollerStride = rollerStride;
			this.name = name;
			pageWidth = rollerStride * rollerSegments;
			maxPages = maximumPages;
			RegisterInterfaces();
			RefreshProperties();
		}

		public override bool CheckHandleGroupInRange(int firstHandle, int width)
		{
			if (firstHandle < 0 || width < 0)
			{
				throw new ArgumentOutOfRangeException("firstHandle, width", "Cannot accept a negative value for a handle index or handle range");
			}
			bool result = true;
			int handleLimit = base.PageWidth * base.MaxPages;
			// The page offset is rollerStride * Page. With stride 10, three segments and five
			// pages the limit is 150; on page 2, handles 5 to 8 give 5 + 1 + 20 + 3 = 29, which is
			// in range.
			if (firstHandle + 1 + rollerStride * base.Page + (width - 1) > handleLimit)
			{
				result = false;
			}
			return result;
		}

		public void ChangePlaybackPage(int index)
		{
			if (!base.Unfolded)
			{
				PlaybackPage = index;
			}
		}

		public void ChangeRollerPage(int index)
		{
			if (!base.Unfolded)
			{
				RollerPage = index;
			}
		}

		private int GetRollerPageFromPage(int page)
		{
			return page / rollerStride;
		}

		private int GetPlaybackPageFromPage(int page)
		{
			return page % rollerStride;
		}

		public override void RegisterInterfaces()
		{
			base.RegisterInterfaces();
			// Action and property names are built from Name, so the name must be set before this
			// runs, as the constructor does.
			Provider.RegisterAction("Handles." + Name + ".ChangePlaybackPage", new IntHandler(ChangePlaybackPage));
			Provider.RegisterAction("Handles." + Name + ".ChangeRollerPage", new IntHandler(ChangeRollerPage));
			Provider.RegisterProperty("Handles." + Name + ".RollerPage");
			Provider.RegisterProperty("Handles." + Name + ".PrintableRollerPage");
			Provider.RegisterProperty("Handles." + Name + ".PlaybackPage");
			Provider.RegisterProperty("Handles." + Name + ".PrintablePlaybackPage");
		}

		protected override void RefreshProperties()
		{
			base.RefreshProperties();
			Provider.FirePropertyChangedEvents("Handles." + Name + ".RollerPage");
		}

		protected override void UpdatePageProperties()
		{
			base.UpdatePageProperties();
			int rollerPage = RollerPage;
			Provider.SetProperty("Handles." + Name + ".RollerPage", rollerPage);
			Provider.SetProperty("Handles." + Name + ".PrintableRollerPage", RollerPageToString(rollerPage));
			int playbackPage = PlaybackPage;
			Provider.SetProperty("Handles." + Name + ".PlaybackPage", playbackPage);
			Provider.SetProperty("Handles." + Name + ".PrintablePlaybackPage", PlaybackPageToString(playbackPage));
		}

		protected virtual string PlaybackPageToString(int playbackPage)
		{
			return NumberToLettersFormatter.NumberToLetter(playbackPage);
		}

		/// <summary>
		/// Shown one-based: roller page 2 prints as 3.
		/// </summary>
		protected virtual string RollerPageToString(int page)
		{
			page++;
			return page.ToString();
		}

		protected override HandleGroupPage CreateNewPage(int page)
		{
			return new RolleredHandleGroupPage(page, base.PageWidth);
		}

		public override string GetLabelForPageIndex(int page)
		{
			// Combines the one-based roller page with the letter form of the playback page, e.g.
			// page 23 with stride 10 gives "3-" followed by the letter form of 3.
			return $"{GetRollerPageFromPage(page) + 1}-{PlaybackPageToString(GetPlaybackPageFromPage(page))}";
		}
	}
}
