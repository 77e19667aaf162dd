/*
 * Defines serializable enums and the WCF service contracts for fixture devices, fixture video
 * streams and user-number mapping. IActiveFixture and IActiveFixtureVideo require sessions and
 * name callback contracts, so a client opens a duplex session and the service calls back on that
 * same channel: RequestSwatches asks the client for swatches, and NewFrame delivers video frames.
 * Every operation shown is two-way and declares TitanException as a fault, and some also declare a
 * more specific not-found fault.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Xml.Serialization;
namespace Weltezo.Acw.Titan {
        /// <summary>
        /// Members take implicit values from 0 in declaration order (Master 0 through MultiMaster
        /// 3), so inserting or reordering members changes the numbers that any numeric storage or
        /// comparison sees.
        /// </summary>
        [Serializable()]
        public enum AcwShowSectionRoles {
            Master,
            Backup,
            Slave,
            MultiMaster
        }
}
namespace Weltezo.Acw.Titan {
    /// <summary>
    /// SessionMode.Required needs a binding that supports sessions, and the callback contract means
    /// clients must connect through a duplex channel that implements IActiveFixtureUpdate.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IActiveFixtureUpdate))]
    public interface IActiveFixture {
        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        void NewDevice(ActiveFixtureDeviceInformation device);

        /// <summary>
        /// Unlike NewDevice and DoesDeviceExist, this also declares TitanDeviceNotFoundException,
        /// so an unknown id can reach the client as a typed fault.
        /// </summary>
        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException))]
        void RemoveDevice(string deviceId);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        bool DoesDeviceExist(string deviceId);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException))]
        IList<string> GetDeviceFixtures(string deviceId);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException))]
        void ClearDeviceFixtures(string deviceId);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException))]
        void RemoveFixture(string fixtureId);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException))]
        void NewDeviceFixture(ActiveFixtureInformation fixture);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException))]
        void UpdateFixturePersonality(string fixtureId, string personality);

        /// <summary>
        /// The known-type entry lets the data contract serializer accept ActiveFixtureSwatchId
        /// instances inside the swatch where a more general type is declared, and the token travels
        /// with each update.
        /// </summary>
        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanDeviceNotFoundException)), ServiceKnownType(typeof(ActiveFixtureSwatchId))]
        void UpdateSwatch(AcwTransactionToken token, ActiveFixtureSwatch swatch);
    }
    
    /// <summary>
    /// The service calls this on the client's callback channel. Because it is two-way, the service
    /// waits for the client to return or fault.
    /// </summary>
    public interface IActiveFixtureUpdate {
        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        void RequestSwatches(string deviceId, List<string> swatchIds);
    }

    /// <summary>
    /// Clients implement IActiveFixtureVideoSink over a duplex session, and frames for a started
    /// stream arrive through NewFrame.
    /// </summary>
    [ServiceContract(SessionMode=SessionMode.Required, CallbackContract=typeof(IActiveFixtureVideoSink))]
    public interface IActiveFixtureVideo {
        [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException))]
        void StartStream(string sourceId, VideoStreamSettings settings);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        void StopStream(string sourceId);

        /// <summary>
        /// An unknown source id is reported through TitanNotFoundException rather than the
        /// device-specific fault used by IActiveFixture.
        /// </summary>
        [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanNotFoundException))]
        bool IsSupported(string sourceId, VideoStreamSettings settings);

        /// <summary>
        /// The operation attribute sits on the getter, so WCF exposes the accessor
        /// (get_VideoSources) as the operation and each read makes a round trip.
        /// </summary>
        List<ActiveFixtureVideoSource> VideoSources { [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException))] get; }
    }
    
    public interface IActiveFixtureVideoSink {
        [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException))]
        void NewFrame(string deviceId, ActiveFixtureSwatch frame);
    }
    
    /// <summary>
    /// Requires a session but declares no callback, so no duplex channel is needed.
    /// </summary>
    [ServiceContractAttribute(SessionMode=SessionMode.Required)]
    public interface IAcwUserNumber
    {
        [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException))]
        int GetTitanIdFromUserNumber(AcwUserNumber userNumber);

        [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException)), FaultContract(typeof(TitanPlaybackNotFoundException))]
        void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber);

        [OperationContract(IsOneWay=false), FaultContract(typeof(TitanException))]
        void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber);

        /// <summary>
        /// WCF marshals a ref parameter in both directions, so the value of start set by the
        /// service is returned to the caller along with the mapping.
        /// </summary>
        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);

        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        bool DoesUserNumberExist(AcwUserNumber userNumber);

        /// <summary>
        /// The searchup flag picks the search direction from start.
        /// </summary>
        [OperationContract(IsOneWay = false), FaultContract(typeof(TitanException))]
        AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup);
    }
}
namespace Weltezo.Acw.Titan {
    [Serializable()]
    public enum AcwUpdateMode {
        Forwards,
        Backwards,
        Both,
        CueOnly
    }
    [Serializable()]
    public enum AlignMode { Repeat, Interpolate }
    [Serializable()]
    public enum DmxFreezeReason {
        System,
        User,
        Show,
        Backup,
        Dormant
    }
    [Serializable()]
    public enum DmxEvents {
        LineChanged
    }
    [Serializable()]
    public enum FixtureExists { False, True, Dummy, Global }
    [Serializable()]
    public enum ControlOutputSink {
        Dmx, 
        ShapeEngine,
        PixelMapper,
        Media,
        FindFixture,
        Unreachable
    }
    [Serializable()]
    public enum GraphicFormats { Raw, Bitmap, JpegImage, PngImage, RGB, ScribbleIcon }
    /// <summary>
    /// Explicit values pin the numbers, so All stays 0 and is also the default value.
    /// </summary>
    [Serializable()]
    public enum AcwShapeSource {
        All = 0,
        Editor = 1,
        Playbacks = 2,
    }
    /// <summary>
    /// Values are explicit, and NoneFader at 0 is what an unset field holds.
    /// </summary>
    [Serializable()]
    public enum AcwShapeSizePlaybackOption { NoneFader = 0, AllFader = 1, HTPFader = 2 }    
    [Serializable()]
    public enum AcwShapeLTPType { Global, Off, On }
    [Serializable()]
    public enum AcwSizeSource { Local, Size1, Size2, Size3, Size4 }
    /// <summary>
    /// Numbering starts at 1, so Name is 1 and UpperLimitFunction is 14. A default or unset value
    /// of 0 matches no named member.
    /// </summary>
    [Serializable()]
    public enum FixtureControlProperties { Name = 1, DisplayName, Wheel, Group, Inverted, DmxOffset, ActiveCueId, ActivePlaybackId, Frozen, Curve, LowerLimit, LowerLimitFunction, UpperLimit, UpperLimitFunction }
    /// <summary>
    /// Explicit values 0 to 10 fix each edit type's number. Reset is 0, so an unset value reads as
    /// Reset.
    /// </summary>
    [Serializable()]
    public enum AcwUserMappingEditType {
        Reset = 0,
        ControlMake = 1,
        ControlMakeRGBToColourWheel = 2,
        ControlBreak = 3,
        FunctionMake = 4,
        FunctionMakeFixedPoint = 5,
        FunctionMakeMultiSource = 6,
        FunctionBreak = 7,
        FunctionBreakRGB = 8,
        RangeEditDest = 9,
        FixedRangeEdit = 10
    }
}
