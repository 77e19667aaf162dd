/*
 * Declares the one-way service contract through which fade engine events are delivered, and the
 * fixture notification kinds they use. Apart from the parameterless AdvanceFadeComplete, each
 * operation carries an AcwEventDataCollection of one event data type. ServiceKnownType attributes
 * list the concrete types the data contract serializer must accept inside that payload.
 */
using System;
using System.ServiceModel;
using Weltezo.Acw.Dfe.MediaProcessing.Events;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Shapes.Events;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.FadeProcessing.Events
{
    /// <summary>
    /// With EnumMember, each value is serialized by its name rather than its number, so renaming a
    /// member changes the wire value and both ends must use the same names.
    /// </summary>
    [DataContract]
    public enum AcwFixtureNotifyType
    {
        [EnumMember]
        Selected,
        [EnumMember]
        Clear,
        [EnumMember]
        Patched,
        [EnumMember]
        Deleted,
        [EnumMember]
        Changed,
        [EnumMember]
        ControlBehaviourChanged,
        [EnumMember]
        MacroStarted,
        [EnumMember]
        MacroFinished,
        [EnumMember]
        Exchanged,
        [EnumMember]
        MovedProcessingNode
    }

    /// <summary>
    /// Every operation is one-way, so the sender does not wait for the receiver, gets no return
    /// value, and does not receive exceptions thrown while the event is handled.
    /// </summary>
    [ServiceContract]
    public interface INotifyFadeEngineEvents : IAcwEventNotify<FadeEngineEvents>
    {
        /// <summary>
        /// Sends no event data; the call itself is the signal.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void AdvanceFadeComplete();

        /// <summary>
        /// The keys, the notify-type enum and the tuple can occur inside the collection's items, so
        /// each must be declared here or serializing such an item fails.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEngineFixtureEventData))]
        [ServiceKnownType(typeof(FixtureChangedTypeEventKey))]
        [ServiceKnownType(typeof(FadeEngineEventKey))]
        [ServiceKnownType(typeof(AcwFixtureNotifyType))]
        [ServiceKnownType(typeof(Tuple<int, AcwFixtureChangeType, string>))]
        void FixtureNotification(AcwEventDataCollection<FadeEngineFixtureEventData> data);

        /// <summary>
        /// Only MediaEngineEventData is declared, so any other type placed in this collection will
        /// not serialize.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(MediaEngineEventData))]
        void MediaNotification(AcwEventDataCollection<MediaEngineEventData> data);

        /// <summary>
        /// ControlValue is declared in addition to the keys, because control data can contain it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FixtureControlData))]
        [ServiceKnownType(typeof(FixtureControlEventKey))]
        [ServiceKnownType(typeof(FadeEngineEventKey))]
        [ServiceKnownType(typeof(ControlValue))]
        [ServiceKnownType(typeof(Tuple<int, AcwFixtureChangeType, string>))]
        void ControlNotification(AcwEventDataCollection<FixtureControlData> data);

        /// <summary>
        /// Uses the same fixture-control and fade-engine key types as ControlNotification, plus the
        /// shared tuple.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FixtureControlFunctionChangedData))]
        [ServiceKnownType(typeof(FixtureControlEventKey))]
        [ServiceKnownType(typeof(FadeEngineEventKey))]
        [ServiceKnownType(typeof(Tuple<int, AcwFixtureChangeType, string>))]
        void ControlFunctionNotification(AcwEventDataCollection<FixtureControlFunctionChangedData> data);

        /// <summary>
        /// The collection holds FixtureControlTimes items, keyed by the same control and engine key
        /// types.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FixtureControlTimes))]
        [ServiceKnownType(typeof(FixtureControlEventKey))]
        [ServiceKnownType(typeof(FadeEngineEventKey))]
        void ControlTimesNotification(AcwEventDataCollection<FixtureControlTimes> times);

        /// <summary>
        /// Programmer events declare their own key type rather than the fade-engine key.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEngineProgrammerEventData))]
        [ServiceKnownType(typeof(FadeEngineProgrammerEventKey))]
        void ProgrammerNotification(AcwEventDataCollection<FadeEngineProgrammerEventData> data);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEnginePlaybackEventData))]
        void PlaybackNotification(AcwEventDataCollection<FadeEnginePlaybackEventData> data);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEngineFixtureCueEventData))]
        void FixtureCueAttributeGroupNotification(AcwEventDataCollection<FadeEngineFixtureCueEventData> data);

        /// <summary>
        /// Carries DMX line data; only AcwDmxLineData is declared as a known type.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(AcwDmxLineData))]
        void DmxChangeNotification(AcwEventDataCollection<AcwDmxLineData> data);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEnginePlaybackFixtureCueEventData))]
        void PlaybackFixtureCueNotification(AcwEventDataCollection<FadeEnginePlaybackFixtureCueEventData> data);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(ShapeChangedData))]
        void ShapeNotification(AcwEventDataCollection<ShapeChangedData> data);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEngineShapeFixtureEventData))]
        void ShapeFixtureNotification(AcwEventDataCollection<FadeEngineShapeFixtureEventData> data);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEngineKeyFrameShapeEventData))]
        void KeyFrameShapeNotification(AcwEventDataCollection<FadeEngineKeyFrameShapeEventData> data);

        /// <summary>
        /// Reports load progress through the same collection pattern as the notification
        /// operations.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(FadeEngineLoadProgressEventData))]
        void LoadProgress(AcwEventDataCollection<FadeEngineLoadProgressEventData> data);
    }
}
