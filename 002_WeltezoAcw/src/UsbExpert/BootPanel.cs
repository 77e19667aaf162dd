/*
 * Passes boot-panel requests (programming a file, progress, completion and panel index) to
 * subscribers as events. Each public method creates an args object, fills it only when its backing
 * delegate has subscribers, and passes that delegate by ref to AcwEventsProvider.RaiseEventAsync.
 * The add and remove accessors are marked Synchronized, so subscription changes on one instance
 * are serialized against each other. The four delegate fields are the only state, and the methods
 * can be called in any order.
 */
using System;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Weltezo.Acw.UsbExpert
{
	public class BootPanel : AcwService
	{
		/// <summary>
		/// Backing delegate for OnProgramSoftware; it stays null until a handler is added.
		/// </summary>
		private AcwEventHandler<BootPanel, ProgramSoftwareArgs> OnProgramSoftwareEvent;
		public event AcwEventHandler<BootPanel, ProgramSoftwareArgs> OnProgramSoftware
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnProgramSoftwareEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnProgramSoftwareEvent -= value; }
		}
		public void ProgramSoftware(int PanelId, string fileName)
		{
			// The args object is allocated even when nobody is subscribed, but it is filled and
			// used only inside the check below.
			ProgramSoftwareArgs Args = new ProgramSoftwareArgs();

			// With no subscribers the call does nothing and reports nothing back to the caller.
			if (OnProgramSoftwareEvent != null)
			{
				Args.PanelId = PanelId;
				Args.FileName = fileName;
				// The field is passed by ref, so the provider works on this instance's delegate
				// and not on a copy taken here.
				AcwEventsProvider<BootPanel, ProgramSoftwareArgs>.RaiseEventAsync(ref OnProgramSoftwareEvent, this, Args);
			}
		}

		private AcwEventHandler<BootPanel, PanelControlArgs> OnProgramSoftwareProgressEvent;
		public event AcwEventHandler<BootPanel, PanelControlArgs> OnProgramSoftwareProgress
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnProgramSoftwareProgressEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnProgramSoftwareProgressEvent -= value; }
		}
		/// <summary>
		/// Shares PanelControlArgs with ProgramSoftwareComplete and SetPanelIndex, so Value means
		/// progress only to handlers of this event.
		/// </summary>
		public void ProgramSoftwareProgress(int PanelId, int Progress)
		{
			PanelControlArgs Args = new PanelControlArgs();

			if (OnProgramSoftwareProgressEvent != null)
			{
				Args.PanelId = PanelId;
				// For example, ProgramSoftwareProgress(3, 50) raises PanelId 3 with Value 50.
				Args.Value = Progress;
				AcwEventsProvider<BootPanel, PanelControlArgs>.RaiseEventAsync(ref OnProgramSoftwareProgressEvent, this, Args);
			}
		}

		private AcwEventHandler<BootPanel, PanelControlArgs> OnProgramSoftwareCompleteEvent;
		public event AcwEventHandler<BootPanel, PanelControlArgs> OnProgramSoftwareComplete
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnProgramSoftwareCompleteEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnProgramSoftwareCompleteEvent -= value; }
		}
		/// <summary>
		/// Status goes in the same Value field that carries progress, so handlers tell the two
		/// apart only by which event fired.
		/// </summary>
		public void ProgramSoftwareComplete(int PanelId, int Status)
		{
			PanelControlArgs Args = new PanelControlArgs();

			if (OnProgramSoftwareCompleteEvent != null)
			{
				Args.PanelId = PanelId;
				Args.Value = Status;
				AcwEventsProvider<BootPanel, PanelControlArgs>.RaiseEventAsync(ref OnProgramSoftwareCompleteEvent, this, Args);
			}
		}

		private AcwEventHandler<BootPanel, PanelControlArgs> OnSetPanelIndexEvent;
		public event AcwEventHandler<BootPanel, PanelControlArgs> OnSetPanelIndex
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OnSetPanelIndexEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OnSetPanelIndexEvent -= value; }
		}
		/// <summary>
		/// Index goes in Value as well; no range check is made on either argument.
		/// </summary>
		public void SetPanelIndex(int PanelId, int Index)
		{
			PanelControlArgs Args = new PanelControlArgs();

			if (OnSetPanelIndexEvent != null)
			{
				Args.PanelId = PanelId;
				Args.Value = Index;
				AcwEventsProvider<BootPanel, PanelControlArgs>.RaiseEventAsync(ref OnSetPanelIndexEvent, this, Args);
			}
		}
	}
}
