/*
 * Provides the "Memory" menu section on top of PlaybackInfoController. Both constructors register
 * the instance as the "Memory.Controller" property and as a provider, and then run an empty
 * RefreshProperties. Its state items are MemoryStateInfo, and its Play action loads the memory
 * behind the chosen handle. It adds no playback-specific info, so tracking of live state comes
 * entirely from the base controller.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Persistency;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Screens.Layout;

namespace Weltezo.Titan.Controllers.Playbacks
{
    /// <summary>
    /// Menu provider for the memory section
    /// </summary>
    [MenuProvider("Memory")]
    public class MemoryController : PlaybackInfoController
    {
        public MemoryController(PlaybackController playbackcontroller, PlaybackCueController cueController) 
            : base(playbackcontroller, cueController)
        {
            RegisterInterfaces();
            RefreshProperties();
        }

        /// <summary>
        /// Goes through the base parameterless constructor, which neither stores the playback and
        /// cue controllers nor starts the base work queue.
        /// </summary>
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

        [MenuAction("Play", typeof (ItemHandleHandler))]
        public void PlayPlayback(Handle handle)
        {
            // Handles that are not a MemoryHandle are ignored without any error.
            var MemoryHandle = handle as MemoryHandle;
            if (MemoryHandle != null)
            {
                playbackController.LoadPlayback(MemoryHandle, true);
            }
        }

        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {
            /* no specific info*/
        }

        protected override StateInfo CreateInfoItem()
        {
            return new MemoryStateInfo();
        }

        public PlaybackStateInfo GetPlaybackInfo(MemoryHandle memoryHandle)
        {
            // Returns null for a null handle, and also when the stored item is not a
            // PlaybackStateInfo, because of the as cast.
            return memoryHandle==null?null:GetInfoItem(memoryHandle.PlaybackId) as PlaybackStateInfo;              
        }
        
        #region ITitanSettable Members

        public override string XmlNodeName
        {
            // The fixed node name this controller reports through the settable interface in this
            // region.
            get { return "memoryController"; }
        }

        #endregion
    }
}
