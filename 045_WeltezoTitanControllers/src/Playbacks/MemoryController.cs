/*
 * Exposes memory playbacks to the menu system under "Memory". Construction registers the
 * controller as a named property and as a menu provider. The Play action loads a memory handle's
 * playback by state recall. Info items are created as MemoryStateInfo objects and looked up by
 * playback id.
 */
using System;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Playbacks
{
	[MenuProvider("Memory")]
	public class MemoryController : PlaybackInfoController
	{
		public MemoryController(PlaybackController playbackcontroller, PlaybackCueController cueController)
			: base(playbackcontroller, cueController)
		{
			RegisterInterfaces();
			RefreshProperties();
		}

		public MemoryController()
		{
			RegisterInterfaces();
			RefreshProperties();
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Memory.Controller", this);
			Provider.RegisterProvider(this);
		}

		protected override void RefreshProperties()
		{
		}

		[MenuAction("Play", typeof(ItemHandleHandler))]
		public void PlayPlayback(Handle handle)
		{
			// Handles of any other type are ignored without error, because the as cast yields
			// null.
			MemoryHandle memoryHandle = handle as MemoryHandle;

			if (memoryHandle != null)
			{
				playbackController.LoadPlayback(memoryHandle, AcwLoadPlaybackType.fromStateRecall);
            }
        }

        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {
        }

        protected override StateInfo CreateInfoItem()
        {
            return new MemoryStateInfo();
        }
    
        public PlaybackStateInfo GetPlaybackInfo(MemoryHandle memoryHandle)
        {
            // Returns null for a null handle, and also when the stored item is not a
            // PlaybackStateInfo, because the as cast yields null.
            if (memoryHandle != null)
            	return GetInfoItem(memoryHandle.PlaybackId) as PlaybackStateInfo;
            return null;
        }

		public override string XmlNodeName { get { return "memoryController"; } }
    }
}
