/*
 * Declares the PioneerDJEvents ids and a callback with one typed one-way operation each for player
 * data, play-head and status updates.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PioneerDJ.Events
{

    public enum PioneerDJEvents
    {
        PlayerUpdate,
        PlayHead,
        Status
    }

    public interface INotifyPioneerDJEvents : Weltezo.Acw.Events.IAcwEventNotify<PioneerDJEvents>
    {
        /// <summary>
        /// BeatData, nested in TCNetBeatGrid from LXProtocols.TCNet, is a known type so beat grid
        /// entries inside PioneerDJPlayerData can be serialized.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PioneerDJPlayerData)), ServiceKnownType(typeof(LXProtocols.TCNet.Packets.TCNetBeatGrid.BeatData))]
        void OnPlayerDataChanged(AcwEventDataCollection<PioneerDJPlayerData> playerData);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PioneerDJPlayHeadData))]
        void OnPlayHeadChanged(AcwEventDataCollection<PioneerDJPlayHeadData> playHeadData);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PioneerDJStatusData))]
        void OnStatusChanged(AcwEventDataCollection<PioneerDJStatusData> statusData);
    }
}
