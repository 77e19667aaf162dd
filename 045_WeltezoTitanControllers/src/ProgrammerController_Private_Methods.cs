using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;



namespace Weltezo.Titan.Controllers
{
    public partial class ProgrammerController
    {
        /// <summary>
        /// Create the content areas that are programmer specific
        /// </summary>
        /// <param name="playbackInfo"></param>
        /// <param name="id"></param>
        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {
            // Rate settings are filled only for the current programmer's playback. Other playbacks
            // keep what the base class fills.
            if(id == CurrentProgrammerIds.PlaybackId)
            {
                // The cast gives null for any other info type. FillRateSettings then looks the
                // info item up by the current playback id.
                FillRateSettings(playbackInfo as ProgrammerStateInfo);
            }
        }

        #region Programmer Specific Server Content Areas

        /// <summary>
        /// Create the info object we will be using to fill our content area
        /// </summary>
        /// <returns></returns>
        protected override StateInfo CreateInfoItem()
        {
            // Every info item this controller creates is a ProgrammerStateInfo, which
            // FillSpecificInfo relies on when it casts.
            return new ProgrammerStateInfo();
        }

        /// <summary>
        /// Resister that this menu controller provides the programmer interface
        /// We fill this dictionary out to say that this controller provides the following providers
        /// We strongly type all the providers we provide for internal use, and request it using
        /// its string name externally
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Registers this controller with the provider under its MenuProvider name.
            Provider.RegisterProvider(this);
        }
        #endregion

    }
}
