/*
 * Passes DMX output and input data, per-port transmit settings and echo commands to subscribers as
 * events. Each public method builds an args object, fills it only when the matching delegate has
 * subscribers, and passes that delegate by ref to AcwEventsProvider.RaiseEvent, not the
 * RaiseEventAsync that BootPanel uses. The add and remove accessors are Synchronized, so changes
 * to one instance's subscriber lists are serialized. The seven delegate fields are the only state,
 * and no method checks or changes the values it forwards.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Weltezo.Acw.UsbExpert
{
	public class DmxPanel : AcwService
	{
		private AcwEventHandler<DmxPanel, DmxArgs> OnDmxDataEvent;
		public event AcwEventHandler<DmxPanel, DmxArgs> OnDmxData
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnDmxDataEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnDmxDataEvent -= value; }
		}
		/// <summary>
		/// StartAddress and the data are forwarded as given, with no check on the array length or
		/// that StartAddress plus the length stays in range.
		/// </summary>
		public void SetDmx(int PanelId, int PortId, int StartAddress, byte[] DmxData)
		{
			DmxArgs Args = new DmxArgs();

			if (OnDmxDataEvent != null)
			{
				Args.PanelId = PanelId;
				Args.PortId = PortId;
				Args.StartAddress = StartAddress;
				// Only the array reference is stored, so subscribers see the caller's buffer, and
				// later writes to it by the caller are visible to them.
				Args.Data = DmxData;
				AcwEventsProvider<DmxPanel, DmxArgs>.RaiseEvent(ref OnDmxDataEvent, this, Args);
			}
		}

		private AcwEventHandler<DmxPanel, DmxArgs> OnDmxInputDataEvent;
		public event AcwEventHandler<DmxPanel, DmxArgs> OnDmxInputData
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnDmxInputDataEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnDmxInputDataEvent -= value; }
		}
		/// <summary>
		/// Has the same shape as SetDmx but raises a separate event, so handlers of output data do
		/// not receive input data.
		/// </summary>
		public void SetDmxInput(int PanelId, int PortId, int StartAddress, byte[] DmxData)
		{
			DmxArgs Args = new DmxArgs();

			if (OnDmxInputDataEvent != null)
			{
				Args.PanelId = PanelId;
				Args.PortId = PortId;
				Args.StartAddress = StartAddress;
				Args.Data = DmxData;
				// A null DmxData is passed through unchanged.
				AcwEventsProvider<DmxPanel, DmxArgs>.RaiseEvent(ref OnDmxInputDataEvent, this, Args);
			}
		}

		private AcwEventHandler<DmxPanel, DmxPortStateTxArgs> OnDmxPortStateTxEvent;
		public event AcwEventHandler<DmxPanel, DmxPortStateTxArgs> OnDmxPortStateTx
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnDmxPortStateTxEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnDmxPortStateTxEvent -= value; }
		}
		/// <summary>
		/// FrameSize and ListenTime are shorts while FrameCount is an int, and all three are copied
		/// as given.
		/// </summary>
		public void SetPortStateTx(int PanelId, int PortId, int FrameCount, short FrameSize, short ListenTime)
		{
			DmxPortStateTxArgs Args = new DmxPortStateTxArgs();

			if (OnDmxPortStateTxEvent != null)
			{
				Args.PanelId = PanelId;
				Args.PortId = PortId;
				Args.FrameCount = FrameCount;
				Args.FrameSize = FrameSize;
				Args.ListenTime = ListenTime;
				// Like the other methods here, nothing is raised when OnDmxPortStateTx has no
				// subscribers.
				AcwEventsProvider<DmxPanel, DmxPortStateTxArgs>.RaiseEvent(ref OnDmxPortStateTxEvent, this, Args);
			}
		}

		private AcwEventHandler<DmxPanel, PanelItemArgs> OnSetBreakLengthEvent;
		public event AcwEventHandler<DmxPanel, PanelItemArgs> OnSetBreakLength
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnSetBreakLengthEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnSetBreakLengthEvent -= value; }
		}
		/// <summary>
		/// PanelItemArgs has no port field, so the port id travels in ItemId and the length in
		/// Value.
		/// </summary>
		public void SetBreakLength(int PanelId, int PortId, int Value)
		{
			PanelItemArgs Args = new PanelItemArgs();

			if (OnSetBreakLengthEvent != null)
			{
				Args.PanelId = PanelId;
				Args.ItemId = PortId;
				Args.Value = Value;
				// For example, SetBreakLength(1, 2, 176) raises PanelId 1, ItemId 2 and Value 176.
				AcwEventsProvider<DmxPanel, PanelItemArgs>.RaiseEvent(ref OnSetBreakLengthEvent, this, Args);
			}
		}

		private AcwEventHandler<DmxPanel, PanelItemArgs> OnSetMarkAfterBreakLengthEvent;
		public event AcwEventHandler<DmxPanel, PanelItemArgs> OnSetMarkAfterBreakLength
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnSetMarkAfterBreakLengthEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnSetMarkAfterBreakLengthEvent -= value; }
		}
		/// <summary>
		/// Uses the same ItemId-for-port mapping as SetBreakLength, on its own event.
		/// </summary>
		public void SetMarkAfterBreakLength(int PanelId, int PortId, int Value)
		{
			PanelItemArgs Args = new PanelItemArgs();

			if (OnSetMarkAfterBreakLengthEvent != null)
			{
				Args.PanelId = PanelId;
				Args.ItemId = PortId;
				Args.Value = Value;
				AcwEventsProvider<DmxPanel, PanelItemArgs>.RaiseEvent(ref OnSetMarkAfterBreakLengthEvent, this, Args);
			}
		}

		private AcwEventHandler<DmxPanel, PanelItemArgs> OnSetExtraStopBitEvent;
		public event AcwEventHandler<DmxPanel, PanelItemArgs> OnSetExtraStopBit
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnSetExtraStopBitEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnSetExtraStopBitEvent -= value; }
		}
		/// <summary>
		/// Value is an int, not a bool, so any number reaches the handlers unchanged.
		/// </summary>
		public void SetExtraStopBit(int PanelId, int PortId, int Value)
		{
			PanelItemArgs Args = new PanelItemArgs();

			if (OnSetExtraStopBitEvent != null)
			{
				Args.PanelId = PanelId;
				Args.ItemId = PortId;
				Args.Value = Value;
				AcwEventsProvider<DmxPanel, PanelItemArgs>.RaiseEvent(ref OnSetExtraStopBitEvent, this, Args);
			}
		}

		private AcwEventHandler<DmxPanel, EchoArgs> OnEchoEvent;
		public event AcwEventHandler<DmxPanel, EchoArgs> OnEcho
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnEchoEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnEchoEvent -= value; }
		}
		/// <summary>
		/// Command and Data are forwarded unchanged, and the Data reference is shared with the
		/// caller.
		/// </summary>
		public void SendEcho(int PanelId, int Command, byte[] Data)
		{
			EchoArgs Args = new EchoArgs();

			if (OnEchoEvent != null)
			{
				Args.PanelId = PanelId;
				Args.Command = Command;
				Args.Data = Data;
				AcwEventsProvider<DmxPanel, EchoArgs>.RaiseEvent(ref OnEchoEvent, this, Args);
			}
		}
	}
}
