/*
 * Contracts behind the Audio proxy: IAudio carries commands and IAudioEvents carries the service's
 * callbacks. Every operation is one-way, so callers return as soon as the message is sent, and a
 * failure inside the service never reaches them as an exception.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.UsbExpert.Audio;

namespace Weltezo.Acw.UsbExpert.Contracts
{
    [ServiceContract]
    public interface IAudio
    {
        [OperationContract(IsOneWay = true)]
        void SetVolumeLevel(List<AudioLevel> levels);

        [OperationContract(IsOneWay = true)]
        void RequestVolumeLevel(List<AudioLevel> levels);

        [OperationContract(IsOneWay = true)]
        void StartLevels(int panelId, float sampleRate);

        [OperationContract(IsOneWay = true)]
        void StopLevels(int panelId);

        /// <summary>
        /// Audio names this parameter auto; WCF takes the wire name from this declaration.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CreateTrigger(int panelId, byte band, bool autoGain, float level, float sampleRate);

        [OperationContract(IsOneWay = true)]
        void RemoveTrigger(int panelId, byte band);

        [OperationContract(IsOneWay = true)]
        void SetGain(int panelId, bool autoGain, float gain);
    }

    [ServiceContract]
    public interface IAudioEvents
    {
        [OperationContract(IsOneWay = true)]
        void NewAudioLevel(List<AudioLevel> levels);

        [OperationContract(IsOneWay = true)]
        void NewAudioTrigger(List<AudioLevel> triggers);
    }
}
