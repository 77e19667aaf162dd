/*
 * Client-side proxy for the audio service, reached over a local named pipe. Each command method
 * passes its arguments unchanged to the base class's ConnectedChannel, and when that channel is
 * null the call is dropped with no error or return value. In the other direction, the service
 * invokes the IAudioEvents methods as callbacks, and these re-raise the data as the public
 * NewAudioLevel and NewAudioTrigger events, doing nothing when no handler is attached.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Contracts;


namespace Weltezo.Acw.UsbExpert.Audio
{
    /// <summary>
    /// Multiple concurrency without the synchronization context lets callbacks run on pool threads,
    /// even at the same time, so event handlers must marshal to a UI thread themselves.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]

    public class Audio : AcwSubscriberBase<IAudioPublisher>, IAudio, IAudioEvents
    {
        /// <summary>
        /// The pipe address must match the one the service listens on.
        /// </summary>
        public Audio()
            : base(new EndpointAddress("net.pipe://localhost/UsbExpert/Audio"))
        {

        }

        public void SetVolumeLevel(List<AudioLevel> levels)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.SetVolumeLevel(levels);
            }
        }

        public void RequestVolumeLevel(List<AudioLevel> levels)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.RequestVolumeLevel(levels);
            }
        }

        public void StartLevels(int panelId, float sampleRate)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.StartLevels(panelId, sampleRate);
            }
        }

        public void StopLevels(int panelId)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.StopLevels(panelId);
            }
        }

        public void CreateTrigger(int panelId, byte band, bool auto, float level, float sampleRate)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.CreateTrigger(panelId, band, auto, level, sampleRate);
            }
        }

        public void RemoveTrigger(int panelId, byte band)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.RemoveTrigger(panelId, band);
            }
        }

        public void SetGain(int panelId, bool autoGain, float gain)
        {
            if (ConnectedChannel != null)
            {
                ConnectedChannel.SetGain(panelId, autoGain, gain);
            }
        }


        public event PanelItemsEventHandler<AudioLevel> NewAudioLevel;
        /// <summary>
        /// Explicit implementation keeps this callback off the class's public surface, where the
        /// same name belongs to the event.
        /// </summary>
        void IAudioEvents.NewAudioLevel(List<AudioLevel> levels)
        {
            if (NewAudioLevel != null)
            {
                NewAudioLevel(levels);
            }
        }


        public event PanelItemsEventHandler<AudioLevel> NewAudioTrigger;
        void IAudioEvents.NewAudioTrigger(List<AudioLevel> triggers)
        {
            if (NewAudioTrigger != null)
            {
                NewAudioTrigger(triggers);
            }
        }
    }
}
