/*
 * Keeps an observable list of key-frame view models in step with one shape's key-frame data. The
 * shape handle provides a state info object, whose Updated event refreshes the KeyFrameShapeInfo
 * tree, and that tree's ElementChanged event triggers a resync. Every resync runs on the
 * dispatcher captured at construction, so the view model must be created on the UI thread.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;

using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

using EffectInfoBase = Weltezo.Titan.PixelMapper.Info.EffectInfoBase;

namespace Weltezo.Screens.Touch.Controls.Shapes
{
	internal class KeyFrameShapeViewModel : ViewModelBase
	{
		private KeyFrameShapeInfo keyFrameShapeInformationTree;
		private ShapeStateInfo keyFrameStateInfo;
		private KeyFrameShapeHandle contextShapeHandle;

		private object lockObject = new object();
		public KeyFrameShapeViewModel()
		{
			KeyFrameModels = new ObservableCollection<KeyFrameViewModel>();
			// Captures the creating thread's dispatcher; all later syncs are marshalled onto it.
			WPFThread = Dispatcher.CurrentDispatcher;
		}

		public ObservableCollection<KeyFrameViewModel> KeyFrameModels { get; set; }

		internal KeyFrameShapeHandle ContextShapeHandle
		{
			private get { return contextShapeHandle; }
			set
			{
				if (contextShapeHandle != value)
				{
					contextShapeHandle = value;
					// Assigning the state info subscribes to it and picks up its tree before the
					// first sync.
					KeyFrameStateInfo = ContextShapeHandle.Info;
					SynchroniseKeyFramesWithEditor();
				}
			}
		}

		internal IconController Icons { private get; set; }

		/// <summary>
		/// Setting both references to null runs their setters, which detach the event handlers so
		/// the sources stop calling into this instance.
		/// </summary>
		protected override void OnDispose()
		{
			try
			{
				this.KeyFrameStateInfo = null;
				this.KeyFrameShapeInformationTree = null;
			}
			finally
			{
				base.OnDispose();
			}
		}

		/// <summary>
		/// A call from another thread reposts itself to the dispatcher. With no tree, the existing
		/// models are left untouched.
		/// </summary>
		private void SynchroniseKeyFramesWithEditor()
		{
			if (WPFThread.CheckAccess())
			{
				if (KeyFrameShapeInformationTree != null)
				{
					lock (lockObject)
					{
						KeyFrameModels.SyncModels(KeyFrameShapeInformationTree.KeyFrames,
												  (info, model) =>
												  {
													  model.Info = info;
													  // Icons must already be set. The "as" cast leaves
													  // Icon null when the returned info is not a
													  // WpfIconStateInfo.
													  model.Icon = Icons.GetIconInfo(info.IconId) as WpfIconStateInfo;
												  });
					}
				}
			}
			else
			{
				// Make sure we call this method on the dispatcher thread
				WPFThread.BeginInvoke(new System.Action(SynchroniseKeyFramesWithEditor));
			}
		}

		private Dispatcher WPFThread { get; set; }

		private ShapeStateInfo KeyFrameStateInfo
		{
			get { return keyFrameStateInfo; }
			set
			{
				// The old info is detached before the new one is attached, so exactly one Updated
				// subscription exists at a time.
				if (keyFrameStateInfo != value)
				{
					if (keyFrameStateInfo != null)
					{
						keyFrameStateInfo.Updated -= OnKeyFrameStateInfoUpdated;
					}
					keyFrameStateInfo = value;
					if (keyFrameStateInfo != null)
					{
						keyFrameStateInfo.Updated += OnKeyFrameStateInfoUpdated;
						// The tree becomes null when EffectEditorShapeInformation is not a
						// KeyFrameShapeInfo, and later syncs then do nothing.
						KeyFrameShapeInformationTree = value.EffectEditorShapeInformation as KeyFrameShapeInfo;
					}
					else
					{
						KeyFrameShapeInformationTree = null;
					}
				}
			}
		}

		private void OnKeyFrameStateInfoUpdated(object sender, System.EventArgs e)
		{
			// The state info may expose a new tree object, so it is re-read before syncing.
			this.KeyFrameShapeInformationTree = KeyFrameStateInfo.EffectEditorShapeInformation as KeyFrameShapeInfo;
			SynchroniseKeyFramesWithEditor();
		}

		private KeyFrameShapeInfo KeyFrameShapeInformationTree
		{
			get { return keyFrameShapeInformationTree; }
			set
			{
				if (keyFrameShapeInformationTree != value)
				{
					if (keyFrameShapeInformationTree != null)
					{
						keyFrameShapeInformationTree.ElementChanged -= OnKeyFrameShapeInformationTreeElementChanged;
					}
					keyFrameShapeInformationTree = value;
					if (keyFrameShapeInformationTree != null)
					{
						keyFrameShapeInformationTree.ElementChanged += OnKeyFrameShapeInformationTreeElementChanged;
					}
				}
			}
		}

		private void OnKeyFrameShapeInformationTreeElementChanged(object sender, System.EventArgs e)
		{
			SynchroniseKeyFramesWithEditor();
		}
	}
}
