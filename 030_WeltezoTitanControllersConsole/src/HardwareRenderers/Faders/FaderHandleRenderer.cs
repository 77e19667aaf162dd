/*
 * Base class that drives one hardware fader from a bound handle. It tracks the handle, its state
 * info and its fader mode map, and listens for key profile, fader mode and programmer output
 * stream changes. These changes feed UpdateFaderLevels, which picks the mode for this location's
 * offset. CalculateFaderLevel then lets subclasses turn that mode into a level, which goes to the
 * output connection. A reader-writer lock lets updates skip once Dispose holds it, and GetRenderer
 * picks the subclass for a handle's type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
	public abstract class FaderHandleRenderer<THandle, TInfo> : IHandleRenderer, IDisposable
		where THandle : Handle
		where TInfo : StateInfo
	{
		/// <summary>
		/// Updates take the read side without waiting and Dispose takes the write side. An update
		/// that collides with teardown is therefore skipped, not blocked.
		/// </summary>
		protected ReaderWriterLockSlim disposalLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Set when the programmers' output stream changes. The next UpdateFaderLevels then neither
		/// skips the change as an echo nor lets the output drop the level, and it clears the flag
		/// afterwards.
		/// </summary>
		bool PendingRefresh;

		private FaderHandleGroupView groupView;
		private FaderOutputConnection output;
		private THandle boundHandle;
		private TInfo info;
		private HandleController boundHandleController;
		private IHandleFaderModeMap faderModeMap;
		private bool disposing;

		protected virtual float FaderDefaultLevel => 0.0f;
		protected virtual bool RefreshOnOutputStreamChange => true;

		public FaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, THandle handle, HardwareOutputConnection outputRenderer)
		{
			GroupView = groupView ?? throw new ArgumentNullException(nameof(groupView));
			// Info is assigned before the handle so that UpdateStateInfo, run by the handle
			// setter, already sees it. A null handle gives null info.
			Info = (TInfo)(handle?.Info);
			OutputRenderer = (FaderOutputConnection)outputRenderer;
			BoundLocation = location;
			BoundHandleT = handle;
		}

		protected FaderHandleGroupView GroupView
		{
			get
			{
				return this.groupView;
			}

			set
			{
				// Null is accepted only during Dispose.
				if (value == null && !disposing)
				{
					throw new ArgumentNullException(nameof(GroupView));
				}

				this.groupView = value;
			}
		}

		protected FaderOutputConnection OutputRenderer
		{ get { return output; } set { output = value; } }
		public THandle BoundHandleT
		{
			get
			{
				return this.boundHandle;
			}

			protected set
			{
				THandle old = this.boundHandle;
				this.boundHandle = value;
				if (this.boundHandle != old)
				{
					OnUpdateHandle(old, this.boundHandle);
				}
			}
		}

		public Handle BoundHandle => this.BoundHandleT;

		public AcwHandleLocation BoundLocation { get; }
		public IEnumerable<Handle> AllHandles => this.BoundHandle.ToEnumerable();

		protected virtual TInfo Info
		{
			get
			{
				return this.info;
			}

			set
			{
				if (this.info != value)
				{
					if (this.info != null)
					{
						OutgoingStateInfo(info);
					}

					this.info = value;

					if (this.info != null)
					{
						IncomingStateInfo(value);
					}
				}
			}
		}

		protected virtual void OutgoingStateInfo(TInfo outgoing)
		{
		}

		protected virtual void IncomingStateInfo(TInfo incoming)
		{
		}

		public virtual void UpdateStateInfo()
		{
		}

		protected virtual void OnUpdateHandle(THandle oldHandle, THandle newHandle)
		{
			this.DetachEvents(this.faderModeMap, oldHandle);

			if (newHandle != null)
			{
				this.faderModeMap = newHandle.FaderModes;
				this.AttachEvents(newHandle.FaderModes, newHandle);
			}
			else
			{
				this.faderModeMap = new FirstAndRestModeMap(HandleFaderMode.Nothing, HandleFaderMode.Nothing);
			}

			this.UpdateStateInfo();
		}

		protected virtual void OnKeyProfileChanged(object sender, EventArgs e)
		{
			// Passing a null handle keeps the KeyProfileChanged subscription and the controller in
			// place. Only the mode map is swapped for the handle's new one, followed by a forced
			// refresh.
			this.DetachEvents(this.faderModeMap, null);
			this.faderModeMap = this.BoundHandleT.FaderModes;
			this.AttachEvents(this.faderModeMap, null);
			this.UpdateFaderLevels(AcwClientId.Empty, true);
		}

		void OnOutputStreamChanged(object sender, AcwOutputStream newStream)
		{
			if (RefreshOnOutputStreamChange)
			{
				PendingRefresh = true;
			}
		}

		protected virtual void OnFaderModesChanged(object sender, EventArgs e)
		{
			this.UpdateFaderLevels(AcwClientId.Empty, true);
		}

		private void AttachEvents(IHandleFaderModeMap faderModes, Handle handle)
		{
			if (handle != null)
			{
				handle.KeyProfileChanged += OnKeyProfileChanged;
				if (RefreshOnOutputStreamChange && handle.Controller != null)
				{
					BoundHandleController = handle.Controller;
				}
			}

			if (faderModes != null)
			{
				faderModes.OnChanged += OnFaderModesChanged;
			}
		}

		private void DetachEvents(IHandleFaderModeMap faderModes, Handle handle)
		{
			if (handle != null)
			{
				handle.KeyProfileChanged -= OnKeyProfileChanged;
				BoundHandleController = null;
			}

			if (faderModes != null)
			{
				faderModes.OnChanged -= OnFaderModesChanged;
			}
		}

		public HandleController BoundHandleController
		{
			get
			{
				return boundHandleController;
			}
			set
			{
				if (boundHandleController != value)
				{
					if (boundHandleController != null)
					{
						boundHandleController.Programmers.OutputStreamChanged -= OnOutputStreamChanged;
					}

					boundHandleController = value;

					if (boundHandleController != null)
					{
						boundHandleController.Programmers.OutputStreamChanged += OnOutputStreamChanged;
					}
				}
			}
		}

		public virtual void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null)
		{
			if (!disposalLock.TryEnterReadLock(0))
				return;
			try
			{
				if (disposing)
					return;
				// Skips a change that came from this session's own client for this very entity,
				// unless it is forced or a stream refresh is pending.
				if (BoundHandleController?.Session.ClientId == clientIdOfOrigin && clientIdOfOrigin.EntityId == BoundHandle?.EntityId && !forceChange && !PendingRefresh)
				{
					return;
				}

				float? level;
				if (this.BoundHandle != null && this.Info != null)
				{
					var offset = this.BoundHandle.GetOffsetIntoFootprint(this.BoundLocation);
					// The mode is looked up by the location's offset into the handle's footprint,
					// then adjusted for the controller's settings.
					var mode = ProfileController.AdjustFaderModeGivenSettings(this.BoundHandleT.Controller.SettingsController, this.faderModeMap.GetFaderMode(offset));
					// With a filter, only a mode equal to it yields a level. Any other mode gives
					// null and leaves the fader untouched.
					level = faderModeFilter == null || faderModeFilter.Value == mode ? this.CalculateFaderLevel(mode) : null;
				}
				else
				{
					level = this.FaderDefaultLevel;
				}

				if (level != null && this.OutputRenderer != null)
				{
					this.OutputRenderer.SetLevel(level.Value, forceChange || PendingRefresh);
				}
			}
			finally
			{
				// Runs after every call that got the read lock, early returns included, so a
				// pending refresh lasts for only one update.
				PendingRefresh = false;
				disposalLock.ExitReadLock();
			}
		}

		public IHandleFaderModeMap OffsetRenderModeMap => this.faderModeMap;

		/// <summary>
		/// Returns the default for Nothing, and null for any other mode, meaning the output is left
		/// as it is. Subclasses supply levels for their own modes.
		/// </summary>
		protected virtual float? CalculateFaderLevel(HandleFaderMode mode)
		{
			if (mode == HandleFaderMode.Nothing)
				return FaderDefaultLevel;

			return null;
		}

		public static IHandleRenderer GetRenderer(FaderHandleGroupView groupView, AcwHandleLocation location,
			Handle handle, HardwareOutputConnection outputRenderer)
		{
			// A null handle matches no type pattern and gets a NoopFaderHandleRenderer, as does
			// any other type. Playback handles go to their own factory.
			switch (handle)
			{
				case PlaybackHandle playback:
					return PlaybackFaderHandleRenderer<THandle, TInfo>.GetRenderer(groupView, location, playback, outputRenderer);
				case FixtureHandle fixture:
					return new FixtureFaderHandleRenderer(groupView, location, fixture, outputRenderer);
				case MasterHandle master:
					return new MasterFaderHandleRenderer(groupView, location, master, outputRenderer);
				case GroupHandle group:
					return new GroupFaderHandleRenderer(groupView, location, group, outputRenderer);
				case TimelineHandle timeline:
					return new TimelineFaderHandleRenderer(groupView, location, timeline, outputRenderer);
				default:
					return new NoopFaderHandleRenderer(groupView, location, handle, outputRenderer);
			}
		}

		public void Dispose()
		{
			// Waits up to 250 ms for running updates. If the lock isn't won, teardown goes ahead
			// without it and nothing is released.
			var irreversibleChanges = disposalLock.TryEnterWriteLock(250);
			try
			{
				// Set first so the GroupView setter accepts null and any update that gets in
				// returns at once. Clearing BoundHandleT runs OnUpdateHandle, which installs a map
				// of Nothing modes.
				disposing = true;
				this.DetachEvents(this.faderModeMap, this.BoundHandleT);
				this.faderModeMap = null;
				this.BoundHandleT = null;
				this.Info = null;
				this.GroupView = null;
			}
			finally
			{
				if (irreversibleChanges)
					disposalLock.ExitWriteLock();
			}
		}
	}
}
