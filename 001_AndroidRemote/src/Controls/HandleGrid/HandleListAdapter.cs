/*
 * Supplies the grid of handle views for a HandleGroup. Each handle name is registered with a
 * factory and an index, and that index doubles as the Android view type, so recycled views match
 * the handle kind. GetItemViewType fetches the handle for a position and caches it. GetView then
 * takes it from the cache, falls back to a HandleReference, and binds it to a new or recycled
 * view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;


namespace AndroidRemote.Controls.HandleGrid
{
	public class HandleListAdapter : BaseAdapter
	{
		Context context;
		private delegate HandleBaseView CreateHandleViewHandler(Context context, IAttributeSet attr);

		struct HandleTypeInfo
		{
			public int Index;
			public CreateHandleViewHandler Constructor;
		}
		Dictionary<string, HandleTypeInfo> handleTypes = new Dictionary<string, HandleTypeInfo>();

		public HandleListAdapter(Context context)
		{
			this.context = context;
			RegisterHandleType("Handle", (c, a) => { return new EmptyHandleView(c, a); });
			RegisterHandleType("Fixture", (c, a) => { return new FixtureHandleView(c, a); });
			RegisterHandleType("Palette", (c, a) => { return new PaletteHandleView(c, a); });
			RegisterHandleType("Group", (c, a) => { return new GroupHandleView(c, a); });
			RegisterHandleType("Cue", (c, a) => { return new PlaybackHandleView(c, a); });
			RegisterHandleType("Chase", (c, a) => { return new PlaybackHandleView(c, a); });
			RegisterHandleType("CueList", (c, a) => { return new PlaybackHandleView(c, a); });
		}

		private void RegisterHandleType(string handleName, CreateHandleViewHandler constructor)
		{
			// A repeated name is ignored, so the first registration wins. Index is the
			// registration order, starting at 0 for Handle; Cue, Chase and CueList share a view
			// class but get separate types.
			if (!handleTypes.ContainsKey(handleName))
			{
				handleTypes.Add(handleName, new HandleTypeInfo { Index = handleTypes.Count, Constructor = constructor });
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public HandleGroup HandleGroup
		{
			get { return handleGroup; }
			set
			{
				if (value != handleGroup)
				{
					handleGroup = value;
					RefreshList();
				}
			}
		}

		int displayCount = 0;
		public override int Count
		{
			get
			{
				return displayCount;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			// Items are not exposed as Java objects; callers work by position through GetView.
			throw new NotSupportedException();
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override int ViewTypeCount
		{
			get
			{
				return handleTypes.Count;
			}
		}

		Dictionary<int, Handle> handleLookup = new Dictionary<int, Handle>();

		public override int GetItemViewType(int position)
		{
			Handle handle = null;
			if (HandleGroup != null)
			{
				handle = HandleGroup.Item(position);
				handleLookup[position] = handle;
			}
			int index = 0;
			HandleTypeInfo handleTypeInfo;
			// Unknown names and empty positions use type 0, which is the type of EmptyHandleView.
			if ((handle != null) && handleTypes.TryGetValue(handle.HandleName, out handleTypeInfo))
			{
				index = handleTypeInfo.Index;
			}
			return index;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			try
			{
				Handle handle = null;
				if (handleLookup.TryGetValue(position, out handle))
				{
					handleLookup.Remove(position);
				}
				if (handle == null)
				{
					handle = new HandleReference(HandleGroup, position);
				}
				HandleBaseView handleView = convertView as HandleBaseView;
				// A recycled view already has the type given by GetItemViewType, so only a new
				// view picks a constructor. An unregistered name gets an EmptyHandleView bound to
				// a HandleReference wrapper.
				if (handleView == null)
				{
					HandleTypeInfo handleTypeInfo;
					if (handleTypes.TryGetValue(handle.HandleName, out handleTypeInfo))
					{
						handleView = handleTypeInfo.Constructor(context, null);
					}
					else
					{
						handle = new HandleReference(handle);
						handleView = new EmptyHandleView(context, null);
					}
					handleView.IconController = IconController;
				}
				handleView.BoundHandle = handle;
				return handleView;
			}
			catch (Exception ex)
			{
				// Failures are logged and replaced with an empty tile, so one bad handle does not
				// break the grid.
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Critical);
				return new EmptyHandleView(context, null);
			}
		}

		public Weltezo.Titan.Controllers.IconController IconController { get; set; }

		#region Display count handling

		HandleGroup handleGroup = null;
		internal void RefreshList()
		{
			// Count must be updated before the list is notified, since the list reads Count on
			// refresh.
			UpdateDisplayCount();
			NotifyDataSetChanged();
		}

		void UpdateDisplayCount()
		{
			if (HandleGroup != null)
			{
				// Rounds up to whole rows of three with at least 30 cells: max index 40 gives
				// (40/3+1)*3 = 42, and index 5 gives 10*3 = 30.
				displayCount = Math.Max(10, HandleGroup.GetMaxOccupiedIndex() / 3 + 1) * 3;
			}
			else
			{
				displayCount = 0;
			}
		}
		#endregion Display count handling
	}
}
