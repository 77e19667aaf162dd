/*
 * Exposes a pixel map effect's preview image as a frozen BitmapImage for binding. It subscribes to
 * the effect state info's PreviewUpdated event and moves the callback onto the dispatcher captured
 * at construction. It then decodes the bitmap bytes into Preview, which notifies only when the
 * reference changes.
 */
using System;
using System.IO;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers.Handles.Custom;
using System.Windows.Media.Imaging;
using Weltezo.Titan.Controllers.Info;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.PixelMapperPreview
{
	public class PixelMapEffectViewModel : HandleViewModel
	{
		#region Member Variables

		private BitmapImage preview;

		#endregion Member Variables

		#region Constructor

		public PixelMapEffectViewModel()
			: base()
		{
			// Captures the dispatcher of the constructing thread, so the model should be created
			// on the UI thread that binds to Preview.
			this.Dispatcher = Dispatcher.CurrentDispatcher;
		}
		public Dispatcher Dispatcher { get; set; }
		#endregion Constructor

		#region Properties

		public PixelMapEffectHandle EffectHandle
		{
			get
			{
				return this.Handle as PixelMapEffectHandle;
			}
			set
			{
				this.Handle = value;
			}
		}

		protected PixelMapEffectStateInfo EffectInfo
		{
			get
			{
				return this.Info as PixelMapEffectStateInfo;
			}
		}

		#endregion Properties

		#region Subscriptions and callbacks

		#region Handling state information

		protected override void AddInfoEventHandlers()
		{
			base.AddInfoEventHandlers();
			// Assumes Info is a PixelMapEffectStateInfo; the cast yields null otherwise.
			this.EffectInfo.PreviewUpdated += this.effectStateInfo_PreviewUpdated;
		}

		protected override void RemoveInfoEventHandlers()
		{
			base.RemoveInfoEventHandlers();
			this.EffectInfo.PreviewUpdated -= this.effectStateInfo_PreviewUpdated;
		}

		#endregion Handling state information

		private void effectStateInfo_PreviewUpdated(object sender, EventArgs e)
		{
			// Preview updates may arrive on another thread; they run inline only when already on
			// the captured dispatcher, otherwise they are queued to it.
			if(this.Dispatcher.CheckAccess())
			{
				this.OnPreviewChanged();
			}
			else
			{
				this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPreviewChanged));
			}
		}

		private void OnPreviewChanged()
		{
			if(this.Info != null)
			{
				this.SetPreview(this.EffectInfo.Preview);
			}
		}
		#endregion Subscriptions and callbacks

		#region Public members

		public BitmapImage Preview
		{
			get
			{
				return this.preview;
			}
			set
			{
				if(this.preview != value)
				{
					this.preview = value;
					this.OnPropertyChanged("Preview");
				}
			}
		}

		protected void SetPreview(AcwBitmap bitmap)
		{
			// A null bitmap or null data leaves the previous preview in place.
			if(bitmap != null && bitmap.Data != null)
			{
				using(MemoryStream memoryStream = new MemoryStream(bitmap.Data))
				{
					var source = new BitmapImage();
					source.BeginInit();
					// OnLoad makes EndInit read the whole stream, so disposing the stream
					// afterwards is fine; Freeze makes the image usable from any thread.
					source.CacheOption = BitmapCacheOption.OnLoad;
					source.StreamSource = memoryStream;
					source.EndInit();
					source.Freeze();

					this.Preview = source;
				}
			}
		}
		#endregion Public members

		#region Disposing

		protected override void OnDispose()
		{
			base.OnDispose();
			// The handle is cleared after the base disposal.
			this.EffectHandle = null;
		}

		#endregion Disposing
	}
}
