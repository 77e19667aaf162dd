/*
 * Adapts a HandleGroup's pages to a list, one row per page showing its number and legend, with the
 * group's current page drawn in black on the selected background. Reassigning HandleGroup tells
 * the list to rebuild.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;


using Weltezo.Titan.Controllers.Handles;

namespace AndroidRemote.Controls.HandleGrid
{
	class HandleGroupPagesAdapter : BaseAdapter<HandleGroupPageInfo>
	{
		public HandleGroupPagesAdapter(Context context)
		{
			Context = context;
		}

		HandleGroup group;
		public HandleGroup HandleGroup
		{
			get { return group; }
			set
			{
				if (group != value)
				{
					group = value;
					NotifyDataSetChanged();
				}
			}
		}

		public Context Context { get; set; }

		public override HandleGroupPageInfo this[int position]
		{
			get
			{
				HandleGroupPageInfo pageInfo;
				// Pages without stored info get a blank entry that carries only the index, so the
				// legend falls back to the generated page name.
				if (!HandleGroup.PageInfo.TryGetValue(position, out pageInfo))
				{
					pageInfo = new HandleGroupPageInfo { PageIndex = position };
				}
				return pageInfo;
			}
		}

		public override int Count
		{
			get
			{
				if (HandleGroup == null)
					return 0;
				int pageCount = HandleGroup.GetMaxOccupiedPage() + 1;
				// Adds one or two spare pages and rounds to an even count: with max occupied page
				// 0, (1+3)/2*2 gives 4; with page 3, (4+3)/2*2 gives 6.
				pageCount = (pageCount + 3) / 2 * 2;
				// A MaxPages of 0 means no cap; otherwise the count is limited to MaxPages.
				if (HandleGroup.MaxPages == 0)
					return pageCount;
				return Math.Min(HandleGroup.MaxPages, pageCount);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View row = convertView;
			if (row == null)
			{
				var inflater = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
				row = inflater.Inflate(Resource.Layout.PageListItem, parent, false);
			}

			var pageNumberView = row.FindViewById<TextView>(Resource.Id.PageNumber);
			var pageLegandView = row.FindViewById<TextView>(Resource.Id.PageLegend);
			if (position == HandleGroup.Page)
			{
				row.SetBackgroundResource(Resource.Drawable.ListItemSelectedBackground);
				pageNumberView.SetTextColor(Color.Black);
				pageLegandView.SetTextColor(Color.Black);
			}
			else
			{
				row.SetBackgroundResource(Resource.Drawable.ListItemNormalBackground);
				pageNumberView.SetTextColor(Color.White);
				pageLegandView.SetTextColor(Color.White);
			}
			// Shown numbers start at 1 unless the group uses zero-based pages, while position
			// itself stays zero-based.
			pageNumberView.Text = (position + (HandleGroup.ZeroBasedPages ? 0 : 1)).ToString();
			HandleGroupPageInfo pageInfo = this[position];
			if (string.IsNullOrEmpty(pageInfo.PageLegend))
			{
				pageLegandView.Text = "Page " + HandleGroup.GetPageName(position, HandleGroup.PageNameFormat.IndexLabelOnly);
			}
			else
			{
				pageLegandView.Text = pageInfo.PageLegend;
			}
			return row;
		}
	}
}
