/*
 * Manages a Live DMX session. It keeps a set of universe numbers. While started, it owns a
 * LiveDmxTransport that streams those universes and passes each received packet on through
 * DmxReceived. The same set is mirrored to the controller's Dmx as Live DMX subscriptions, and it
 * is sent again whenever a Titan DMX client subscribes. Start needs a non-empty SessionId.
 * Universes may be added before Start and are applied when it runs, and Stop tears the transport
 * down again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Acn;
using Acn.Packets.sAcn;
using Acn.Sockets;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Console.Dmx
{
	/// <summary>
	/// Simple utility class to add/remove universes for Live DMX.
	/// </summary>
	internal class LiveDmx : IDisposable
	{
		string sessionId;

		LiveDmxTransport transport;
		DmxController dmx;

		public bool IsStarted => transport != null;
		public string SessionId
		{
			get => sessionId;
			set
			{
				// The transport is built with the session ID, so a change while running stops it
				// and starts a new one under the new ID.
				if (value != sessionId)
				{
					var restart = IsStarted;
					Stop();
					sessionId = value;
					if (restart)
						Start();
				}
			}
		}

		HashSet<int> universes = new HashSet<int>();

		public LiveDmx(DmxController dmx)
		{
			Dmx = dmx;
		}

		public void Dispose()
		{
			Stop();
			Dmx = null;
		}

		public void Start()
		{
			if (IsStarted)
				return;

			if (String.IsNullOrEmpty(SessionId))
				throw new InvalidOperationException("Attempting to start Live DMX before session ID has been set.");

			transport = new LiveDmxTransport(SessionId);
			transport.UnhandledException += transport_UnhandledException;
			transport.NewPacket += transport_NewPacket;

			transport.SetAllNetworkAdapters();
			transport.Start();
			// Universes chosen while stopped are pushed to the transport here and subscribed on
			// the next line.
			transport.SetDmxUniverses(universes);

			Dmx.Dmx.SubscribeLiveDmx(universes);
			RefreshDmx();
		}

		public void Stop()
		{
			if (!IsStarted)
				return;

			Dmx.Dmx.UnsubscribeLiveDmx(universes);

			transport.Stop();
			transport.NewPacket -= transport_NewPacket;
			transport.Dispose();
			transport = null;
		}

		private DmxController Dmx
		{
			get => this.dmx;
			set
			{
				if (value != this.dmx)
				{
					if (this.dmx != null)
					{
						// Moving the handler from the old controller to the new one keeps only the
						// current controller's client subscriptions wired to this object.
						this.dmx.TitanDmxClientSubscribed -= Dmx_TitanDmxClientSubscribed;
					}

					this.dmx = value;

					if (this.dmx != null)
					{
						this.dmx.TitanDmxClientSubscribed += Dmx_TitanDmxClientSubscribed;
					}
				}
			}
		}
		void Dmx_TitanDmxClientSubscribed(object sender, EventArgs<Acw.Titan.IDmx> e)
		{
			// Resubscribe Live DMX
			if (IsStarted)
				e.Data.SubscribeLiveDmx(universes);
		}

		public void RefreshDmx()
		{
			if (IsStarted && Dmx != null)
				Dmx.RefreshTitanDMX(DmxNodeTypes.LIVE_DMX_LEVELS | DmxNodeTypes.LIVE_DMX_OVERRIDES);
		}

		private void SubscribeLiveDmx(IEnumerable<int> universes)
		{
			if (Dmx != null && Dmx.Dmx != null)
				Dmx.Dmx.SubscribeLiveDmx(universes);
		}

		private void UnsubscribeLiveDmx(IEnumerable<int> universes)
		{
			if (Dmx != null && Dmx.Dmx != null)
				Dmx.Dmx.UnsubscribeLiveDmx(universes);
		}

		void transport_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			General.ExceptionHandling.ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
		}

		public event EventHandler<NewPacketEventArgs<StreamingAcnDmxPacket>> DmxReceived;
		void transport_NewPacket(object sender, NewPacketEventArgs<StreamingAcnDmxPacket> e)
		{
			DmxReceived?.Invoke(sender, e);
		}

		public void AddUniverse(int universe)
		{
			// Add returns false for a duplicate, so adding a universe twice does nothing. While
			// stopped, the number is only stored for Start.
			if (universes.Add(universe) && IsStarted)
			{
				transport.SetDmxUniverses(universes);
				SubscribeLiveDmx(universes);
			}
		}
		public void RemoveUniverse(int universe)
		{
			if (universes.Remove(universe) && IsStarted)
			{
				transport.SetDmxUniverses(universes);
				UnsubscribeLiveDmx(universes);
			}
		}

		public void SetUniverses(IEnumerable<int> universes)
		{
			if (IsStarted)
			{
				HashSet<int> oldUniverses = new HashSet<int>(this.universes);

				// The predicate removes each requested universe from the old copy as it is
				// enumerated. Once SubscribeLiveDmx has walked the sequence, only the dropped
				// universes remain. For old {1,2,3} and new {2,4}, 4 is subscribed and {1,3}
				// unsubscribed.
				this.SubscribeLiveDmx(universes.Where(universe => !oldUniverses.Remove(universe)));

				this.UnsubscribeLiveDmx(oldUniverses);

				this.universes = new HashSet<int>(universes);

				transport.SetDmxUniverses(this.universes);
			}
			else
			{
				this.universes = new HashSet<int>(universes);
			}
		}
		public void ClearUniverses() { SetUniverses(Enumerable.Empty<int>()); }
	}
}
