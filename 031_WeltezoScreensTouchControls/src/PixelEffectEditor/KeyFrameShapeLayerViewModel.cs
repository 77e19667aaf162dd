/*
 * Builds a layer node whose children are key frames, kept in start-time order. Synchronising locks
 * `lockObject`, sorts the layer's key frames by `StartTime` and passes them to the base
 * synchroniser. Each added or refilled child receives its position as `FrameIndex`. Added children
 * are subscribed to `StartTimeChanged`, so moving a frame's start time re-runs the sync and
 * reorders them. Disposal removes that subscription. The layer drops the "MasterSpeed" property
 * and fires an edit-layer menu event with its id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Microsoft.Practices.Prism.Commands;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	internal class KeyFrameShapeLayerViewModel : KeyFrameShapeViewModel
	{
		internal const string name = "Layer";
		private ICommand editLayerCommand;

		public KeyFrameShapeLayerViewModel(KeyFrameShapeInfo layer, KeyFrameShapeViewModel parent)
			: base(layer, parent)
		{
			Name = name;
			EditLayer = new DelegateCommand(OnEditLayer);
		}

		public override EffectInfoBase EffectSource
		{
			get { return Element; }
		}

		protected KeyFrameShapeInfo Element
		{
			get { return (KeyFrameShapeInfo)Source; }
		}

		protected override void SynchroniseChildren()
		{
			lock(lockObject)
				SynchroniseChildren(Element == null ? null : Element.KeyFrames);
		}

		protected override bool SynchroniseChildren<T>(IEnumerable<T> childElements)
		{
			if (childElements != null)
			{
				// Sorting before the base sync keeps child indexes in start-time order. For
				// example, frames starting at 2, 0 and 1 become indexes 1, 2 and 0 in that order.
				var orderedChildElements = childElements.Cast<KeyFrameInfo>().OrderBy(info => info.StartTime);
				base.SynchroniseChildren(orderedChildElements as IEnumerable<T>);
			}

			//In this case we always need to return true to signal that we've done all the children;
			return true;
		}

		protected override void AddNewChild<T>(T element, int index)
		{
			base.AddNewChild(element, index);
			(children.Last() as KeyFrameViewModel).FrameIndex = index;

			((KeyFrameViewModel)children.Last()).StartTimeChanged += OnKeyFrameShapeViewModelStartTimeChanged;
		}

		protected override void FillChild<T>(int index, T element)
		{
			base.FillChild(index, element);
			(children[index] as KeyFrameViewModel).FrameIndex = index;
		}

		protected override void DisposeChild<T>(T child)
		{
			// The base disposal still runs in `finally` even if unsubscribing throws, for instance
			// when the child is not a `KeyFrameViewModel`.
			try
			{
				(child as KeyFrameViewModel).StartTimeChanged -= OnKeyFrameShapeViewModelStartTimeChanged;
			}
			finally
			{
				base.DisposeChild(child);
			}
		}

		private void OnKeyFrameShapeViewModelStartTimeChanged(object sender, System.EventArgs e)
		{
			SynchroniseChildren();
		}

		protected override PixelMapElementViewModel CreateViewModel(EffectInfoBase element)
		{
			var kfvm = new KeyFrameViewModel(element, this);
			try
			{
				// If wiring up the menu system fails, the new view model is disposed before the
				// exception is rethrown, so it is not left undisposed.
				kfvm.SetMenuSystem(MenuEvents, IconController, WheelCount);
			}
			catch
			{
				kfvm.Dispose();
				throw;
			}
			
			return kfvm;
		}

		internal override IEnumerable<KeyValuePair<EffectInfoBase, MenuProperty>> GetSourceProperties()
		{
			// Removes the entry whose parameter id is "MasterSpeed" from the base list.
			return base.GetSourceProperties().Where(p => ((ActionParameter)p.Value).Id != "MasterSpeed");
		}

		public ICommand EditLayer
		{
			get { return editLayerCommand; }
			set
			{
				if (editLayerCommand != value)
				{
					editLayerCommand = value;
					OnPropertyChanged(nameof(EditLayer));
				}
			}
		}

		private void OnEditLayer()
		{
			// Sends the layer's id as the "layerId" parameter.
			MenuEvents.FireEvent("KeyFrameShape.EditLayer", new ActionParameter("layerId", Element.Id));
		}
	}
}
