/*
 * Wraps an NDI ReceiveView for one source. Setting Source connects the receive view to it. Any
 * property change on the receive view is raised again as a "ReceiveView" change, so bindings that
 * go through ReceiveView refresh. The receive view is created here and disposed in OnDispose.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console;
using NewTek.NDI;
using System;
using System.ComponentModel;

namespace Weltezo.Screens.Touch.Controls.VideoMultiView
{
	public class NdiSourceViewModel : ViewModelBase, IDisposable
	{
		private Source source;
		private NewTek.NDI.WPF.ReceiveView receiveView;
		 
		public NdiSourceViewModel()
		{
			this.receiveView = new NewTek.NDI.WPF.ReceiveView();
			this.receiveView.PropertyChanged += this.ReceiveView_PropertyChanged;
		}

		protected override void OnDispose()
		{
			this.receiveView.Dispose();
			this.receiveView = null;
			base.OnDispose();
		}

		public Source Source
		{
			get { return this.source; }
			set
			{
				if (this.source != value)
				{
					this.source = value;
					// The receive view is pointed at the new source before listeners hear of the
					// change.
					this.ReceiveView.ConnectedSource = value;
					this.OnPropertyChanged("Source");
				}
			}
		}
		
		public NewTek.NDI.WPF.ReceiveView ReceiveView
		{
			get { return this.receiveView; }
		}

		private void ReceiveView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnPropertyChanged("ReceiveView");
		}
	}
}
