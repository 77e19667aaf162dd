/*
 * Event data contracts, a subscription client and a dispatch filter for fade engine events. Most
 * event data classes store their constructor arguments and then set Key from their BuildKey, which
 * combines a chosen subset of fields into an int, a Tuple or a FadeEngineProgrammerEventKey. All
 * three of these compare by value, so events with equal identifying fields get equal keys.
 * FadeEngineEventsClient forwards subscription calls over a duplex channel and delivers callbacks
 * to the INotifyFadeEngineEvents it was built with. FadeEngineCallbackFilter routes a delivered
 * event by its id, casting the data to the expected collection type and calling the matching
 * notify method.
 */
namespace Weltezo.Acw.Titan.FadeProcessing.Events
{
	using Weltezo.Acw.Events;
	using Weltezo.Acw.Dfe.MediaProcessing.Events;
	using Weltezo.Acw.Titan.Fixtures.Events;
	using Weltezo.Acw.Titan.Shapes.Events;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using System.Runtime.Versioning;
	using System.ServiceModel;
	using System.Collections.Generic;
	
	
	/// <summary>
	/// Value key over EventType and FixtureId: equality and ordering use both fields, and the hash
	/// comes from a cached field instead of being computed on each call.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineEventKey : object, System.IComparable, System.Runtime.Serialization.IExtensibleDataObject
	{
		
		/// <summary>
		/// Cached result for GetHashCode; it stays 0 until GenerateHashCode runs.
		/// </summary>
		private int hashcode;
		public FadeEngineEventKey(int eventType, int fixtureId)
		{
			this.EventType = eventType;
			this.FixtureId = fixtureId;
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int FixtureId { get; set; }
		
		/// <summary>
		/// Orders by EventType first and uses FixtureId only to break ties, so (EventType 1,
		/// FixtureId 9) sorts before (2, 0). Because the method is implemented explicitly, it is
		/// reachable only through IComparable; null or any other type throws ArgumentException.
		/// </summary>
		int System.IComparable.CompareTo(object obj)
		{
			FadeEngineEventKey key = obj as FadeEngineEventKey;
			if ((key == null))
			{
				throw new System.ArgumentException("Can\'t compare non FixtureControlEventKey");
			}
			int comparison = this.EventType.CompareTo(key.EventType);
			if ((comparison != 0))
			{
				return comparison;
			}
			return this.FixtureId.CompareTo(key.FixtureId);
		}
		
		/// <summary>
		/// Matches on both fields. Anything that is not a FadeEngineEventKey, null included, falls
		/// to object.Equals, which is reference equality and so returns false here.
		/// </summary>
		public override bool Equals(object obj)
		{
			if ((obj is FadeEngineEventKey))
			{
				FadeEngineEventKey key = ((FadeEngineEventKey)(obj));
				return ((key.EventType == this.EventType) 
							&& (key.FixtureId == this.FixtureId));
			}
			return base.Equals(obj);
		}
		
		/// <summary>
		/// GetHashCode returns only what this method stores, so it has to run after EventType and
		/// FixtureId hold their final values; the constructor does not call it.
		/// </summary>
		protected void GenerateHashCode()
		{
			// EventType is shifted into the upper 16 bits and XORed with FixtureId: EventType 3
			// and FixtureId 5 give 196608 ^ 5 = 196613. Fixture ids above 65535 reach into the
			// event type's bits.
			this.hashcode = (this.FixtureId ^ (this.EventType << 16));
		}
		
		public override int GetHashCode()
		{
			return this.hashcode;
		}
		
		/// <summary>
		/// Holds data members the serializer receives but this contract does not declare, so they
		/// survive a read-and-write round trip.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
	}
	
	/// <summary>
	/// With UseSynchronizationContext set to false, callbacks are not marshalled onto the
	/// synchronization context of the thread that opened the client, so handlers cannot assume they
	/// run on that thread.
	/// </summary>
	[System.ServiceModel.CallbackBehaviorAttribute(UseSynchronizationContext=false)]
	public class FadeEngineEventsClient : Weltezo.Acw.AcwDuplexClientBase<IFadeEngineEvents>, IFadeEngineEvents, IAcwEvents<FadeEngineEvents, IAcwEventFilter>
	{
		
		/// <summary>
		/// engineUpdate receives the service's callbacks; endpointConfigurationName and address go
		/// unchanged to the base class.
		/// </summary>
		public FadeEngineEventsClient(INotifyFadeEngineEvents engineUpdate, string endpointConfigurationName, string address) : 
				base(new System.ServiceModel.InstanceContext(engineUpdate), endpointConfigurationName, address)
		{
		}
		
		/// <summary>
		/// Both get and set are remote calls on the channel; nothing is cached locally.
		/// </summary>
		public int EventFrequency
		{
			get
			{
				return this.Channel.EventFrequency;
			}
			set
			{
				this.Channel.EventFrequency = value;
			}
		}
		
		/// <summary>
		/// Read from the channel each time; this client keeps no copy.
		/// </summary>
		public System.Collections.Generic.List<AcwEventDefinition<FadeEngineEvents>> AvailableEvents
		{
			get
			{
				return this.Channel.AvailableEvents;
			}
		}
		
		/// <summary>
		/// These three subscription members forward their arguments to the channel unchanged and
		/// keep no local bookkeeping.
		/// </summary>
		public void Subscribe(FadeEngineEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient)
		{
			this.Channel.Subscribe(eventId, filter, clientId, masterClient);
		}
		
		public void UnSubscribe(FadeEngineEvents eventId, string clientId)
		{
			this.Channel.UnSubscribe(eventId, clientId);
		}
		
		public void UnSubscribeAll(string clientId)
		{
			this.Channel.UnSubscribeAll(clientId);
		}
	}
	
	/// <summary>
	/// Keyed by CueId alone, so two events for the same cue produce equal keys even when their
	/// attribute group or GroupRemoved differ.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineFixtureCueEventData : AcwEventData
	{
		
		public FadeEngineFixtureCueEventData(int cueId, AcwRecordMask attributeGroup, bool groupRemoved)
		{
			this.CueId = cueId;
			this.CueAttributeGroup = attributeGroup;
			this.GroupRemoved = groupRemoved;
			// Key is built last because BuildKey reads the fields assigned above; moving this line
			// earlier would key every event on CueId 0.
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			return this.CueId;
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int CueId { get; protected set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwRecordMask CueAttributeGroup { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool GroupRemoved { get; set; }
	}
	
	/// <summary>
	/// Adds EventType on top of FixtureChangedData. The two constructors differ only in whether
	/// propertyId is passed on, and both reorder the arguments for the base constructor as
	/// changeType, fixtureId, then propertyId and clientId.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineFixtureEventData : FixtureChangedData
	{
		
		public FadeEngineFixtureEventData(AcwFixtureNotifyType eventType, AcwFixtureChangeType changeType, AcwClientId clientId, int fixtureId, string propertyId) : 
				base(changeType, fixtureId, propertyId, clientId)
		{
			this.EventType = eventType;
		}
		
		public FadeEngineFixtureEventData(AcwFixtureNotifyType eventType, AcwFixtureChangeType changeType, AcwClientId clientId, int fixtureId) : 
				base(changeType, fixtureId, clientId)
		{
			this.EventType = eventType;
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwFixtureNotifyType EventType { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineGroupEventData : AcwEventData
	{
		
		public FadeEngineGroupEventData(int eventType, int groupId, int fixtureId)
		{
			this.EventType = eventType;
			this.GroupId = groupId;
			this.FixtureId = fixtureId;
			this.Key = this.BuildKey();
		}
		
		/// <summary>
		/// GroupId and EventType form the key; FixtureId is left out, so events for different
		/// fixtures with the same group and type share a key.
		/// </summary>
		public override object BuildKey()
		{
			return new System.Tuple<int, int>(this.GroupId, this.EventType);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int GroupId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int FixtureId { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineKeyFrameShapeEventData : AcwEventData
	{
		
		public FadeEngineKeyFrameShapeEventData(int eventType, int shapeId, int keyFrameId, AcwProgrammerIdPair programmerIds, int keyFrameCueId)
		{
			this.EventType = eventType;
			this.ShapeId = shapeId;
			this.KeyFrameId = keyFrameId;
			this.ProgrammerIds = programmerIds;
			this.KeyFrameCueId = keyFrameCueId;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// Keyed by shape, event type and key frame; ProgrammerIds and KeyFrameCueId do not
			// take part.
			return new System.Tuple<int, int, int>(this.ShapeId, this.EventType, this.KeyFrameId);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ShapeId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int KeyFrameId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwProgrammerIdPair ProgrammerIds { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int KeyFrameCueId { get; set; }
		
		/// <summary>
		/// Carries no DataMember attribute, so under the DataContract it is not serialized and
		/// arrives at its default on the receiving side.
		/// </summary>
		public System.Guid SourceTransactionId { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineLoadProgressEventData : AcwEventData
	{
		
		public FadeEngineLoadProgressEventData(int eventType, Weltezo.Acw.DmxLineKey dmxLine)
		{
			this.EventType = eventType;
			this.DmxLine = dmxLine;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// Keyed by event type and DMX line; the progress counts are excluded, so successive
			// progress updates for one line share a key.
			return new System.Tuple<int, Weltezo.Acw.DmxLineKey>(this.EventType, this.DmxLine);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public Weltezo.Acw.DmxLineKey DmxLine { get; set; }
		
		/// <summary>
		/// The constructor does not set either progress count; both start at 0 and must be assigned
		/// after construction.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int TotalProgress { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int CompletedProgress { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineMasterEventData : AcwEventData
	{
		
		public FadeEngineMasterEventData(int eventType, int id, float outputLevel, string legend, string propertyId, AcwClientId clientId)
		{
			this.EventType = eventType;
			this.Id = id;
			this.OutputLevel = outputLevel;
			this.Legend = legend;
			this.PropertyId = propertyId;
			this.ClientId = clientId;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// The key combines client, event type, id and PropertyId. OutputLevel, Legend and
			// TimeStamp are excluded, so level changes for the same item produce equal keys. A
			// null PropertyId is allowed as a Tuple item.
			return new System.Tuple<AcwClientId, int, int, string>(this.ClientId, this.EventType, this.Id, this.PropertyId);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int Id { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public float OutputLevel { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string Legend { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string PropertyId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwClientId ClientId { get; set; }
		
		/// <summary>
		/// The constructor does not assign this, so it stays TimeSpan.Zero unless set afterwards.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public System.TimeSpan TimeStamp { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEnginePlaybackEventData : AcwEventData
	{
		
		public FadeEnginePlaybackEventData(int eventType, int playbackId, int cueId, AcwPlaybackType playbackType, AcwOutputStream stream, AcwClientId clientId)
		{
			this.EventType = eventType;
			this.PlaybackId = playbackId;
			this.CueId = cueId;
			this.PlaybackType = playbackType;
			this.Stream = stream;
			this.ClientId = clientId;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// PlaybackType, Stream and PropertyId are not part of the key, so the same cue on the
			// same playback for one client keys identically across output streams.
			return new System.Tuple<AcwClientId, int, int, int>(this.ClientId, this.EventType, this.PlaybackId, this.CueId);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int PlaybackId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int CueId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwPlaybackType PlaybackType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwClientId ClientId { get; set; }
		
		/// <summary>
		/// The only member here that the constructor leaves unset; it starts null.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public string PropertyId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwOutputStream Stream { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineProgrammerEventData : AcwEventData
	{
		
		public FadeEngineProgrammerEventData(int eventType, int programmerCueId, int paletteId)
		{
			this.EventType = eventType;
			this.ProgrammerCueId = programmerCueId;
			this.PaletteId = paletteId;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// Uses the dedicated key class instead of a Tuple; that class's Equals compares the
			// same three values.
			return new FadeEngineProgrammerEventKey(this.EventType, this.ProgrammerCueId, this.PaletteId);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ProgrammerCueId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int PaletteId { get; set; }
	}
	
	/// <summary>
	/// Immutable key over event type, programmer cue and palette cue. The DataMember attributes sit
	/// on the private fields and not on the read-only properties, so the serializer writes those
	/// fields, the precomputed hash included.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute()]
	public sealed class FadeEngineProgrammerEventKey : object, System.Runtime.Serialization.IExtensibleDataObject
	{
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		private readonly int hashcode;
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		private readonly int eventType;
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		private readonly int programmerCueId;
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		private readonly int paletteCueId;
		
		public FadeEngineProgrammerEventKey(int eventType, int programmerCueId, int paletteCueId)
		{
			this.eventType = eventType;
			this.programmerCueId = programmerCueId;
			this.paletteCueId = paletteCueId;
			// Each value is shifted to its own bit offset before the XOR: programmerCueId 7,
			// paletteCueId 2 and eventType 1 give 7 ^ 2048 ^ 1048576 = 1050631. Values wide enough
			// to reach the next offset overlap; this affects only hash spread, because Equals
			// checks every field.
			this.hashcode = (programmerCueId ^ ((paletteCueId << 10) ^ (eventType << 20)));
		}
		
		/// <summary>
		/// All three fields must match; any other object, null included, falls to reference
		/// equality and returns false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if ((obj is FadeEngineProgrammerEventKey))
			{
				FadeEngineProgrammerEventKey key = ((FadeEngineProgrammerEventKey)(obj));
				return ((key.EventType == this.eventType) 
							&& ((key.ProgrammerCueId == this.programmerCueId) 
							&& (key.PaletteCueId == this.paletteCueId)));
			}
			return base.Equals(obj);
		}
		
		public int EventType
		{
			get
			{
				return this.eventType;
			}
		}
		
		public int ProgrammerCueId
		{
			get
			{
				return this.programmerCueId;
			}
		}
		
		public int PaletteCueId
		{
			get
			{
				return this.paletteCueId;
			}
		}
		
		public override int GetHashCode()
		{
			return this.hashcode;
		}
		
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEngineShapeFixtureEventData : AcwEventData
	{
		
		public FadeEngineShapeFixtureEventData(int eventType, int shapeId, int fixtureId, float size, float speed, float fixturePhase, float phaseOffset, bool reversed, int propertiesInProgrammer, bool off, AcwFixtureLocation location)
		{
			this.EventType = eventType;
			this.ShapeId = shapeId;
			this.FixtureId = fixtureId;
			this.Size = size;
			this.Speed = speed;
			this.FixturePhase = fixturePhase;
			this.PhaseOffset = phaseOffset;
			this.Reversed = reversed;
			this.PropertiesInProgrammer = propertiesInProgrammer;
			this.Off = off;
			this.Location = location;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// Keyed by shape, fixture and event type. Size, Speed, the phases, Reversed,
			// PropertiesInProgrammer, Off and Location are payload only, so updates to them keep
			// the same key.
			return new System.Tuple<int, int, int>(this.ShapeId, this.FixtureId, this.EventType);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int ShapeId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int FixtureId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public float Size { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public float Speed { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public float FixturePhase { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public float PhaseOffset { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool Reversed { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int PropertiesInProgrammer { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public bool Off { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public AcwFixtureLocation Location { get; set; }
	}
	
	/// <summary>
	/// Returns false without calling anything when the client is not an INotifyFadeEngineEvents or
	/// the event id has no case below; returns true once a notify method has been called.
	/// </summary>
	public class FadeEngineCallbackFilter : ICallbackFilter<FadeEngineEvents>
	{
		
		public bool NotifyClient(IAcwEventNotify<FadeEngineEvents> client, FadeEngineEvents eventId, AcwEventData data)
		{
			INotifyFadeEngineEvents notify = (client as INotifyFadeEngineEvents);
			if ((notify != null))
			{
				// Each case casts data to the collection type its event carries. Data of any other
				// runtime type throws InvalidCastException, while null passes through as null. A
				// new FadeEngineEvents value needs its own case here, or the filter reports it as
				// false.
				switch (eventId)
				{
					case FadeEngineEvents.FixtureNotification:
						notify.FixtureNotification(((AcwEventDataCollection<FadeEngineFixtureEventData>)(data)));
						return true;
					case FadeEngineEvents.MediaNotification:
						notify.MediaNotification(((AcwEventDataCollection<Weltezo.Acw.Dfe.MediaProcessing.Events.MediaEngineEventData>)(data)));
						return true;
					case FadeEngineEvents.ControlNotification:
						notify.ControlNotification(((AcwEventDataCollection<FixtureControlData>)(data)));
						return true;
					case FadeEngineEvents.ControlFunctionNotification:
						notify.ControlFunctionNotification(((AcwEventDataCollection<FixtureControlFunctionChangedData>)(data)));
						return true;
					case FadeEngineEvents.ControlTimesNotification:
						notify.ControlTimesNotification(((AcwEventDataCollection<FixtureControlTimes>)(data)));
						return true;
					case FadeEngineEvents.ProgrammerNotification:
						notify.ProgrammerNotification(((AcwEventDataCollection<FadeEngineProgrammerEventData>)(data)));
						return true;
					case FadeEngineEvents.FixtureCueAttributeGroupNotification:
						notify.FixtureCueAttributeGroupNotification(((AcwEventDataCollection<FadeEngineFixtureCueEventData>)(data)));
						return true;
					case FadeEngineEvents.DmxLineChange:
						// The event id and the notify method have different names here, and again
						// for LoadProgressNotification below.
						notify.DmxChangeNotification(((AcwEventDataCollection<AcwDmxLineData>)(data)));
						return true;
					case FadeEngineEvents.PlaybackNotification:
						notify.PlaybackNotification(((AcwEventDataCollection<FadeEnginePlaybackEventData>)(data)));
						return true;
					case FadeEngineEvents.PlaybackFixtureCueNotification:
						notify.PlaybackFixtureCueNotification(((AcwEventDataCollection<FadeEnginePlaybackFixtureCueEventData>)(data)));
						return true;
					case FadeEngineEvents.ShapeNotification:
						notify.ShapeNotification(((AcwEventDataCollection<ShapeChangedData>)(data)));
						return true;
					case FadeEngineEvents.ShapeFixtureNotification:
						notify.ShapeFixtureNotification(((AcwEventDataCollection<FadeEngineShapeFixtureEventData>)(data)));
						return true;
					case FadeEngineEvents.KeyFrameShapeNotification:
						notify.KeyFrameShapeNotification(((AcwEventDataCollection<FadeEngineKeyFrameShapeEventData>)(data)));
						return true;
					case FadeEngineEvents.AdvanceFadeComplete:
						// This event ignores the data argument.
						notify.AdvanceFadeComplete();
						return true;
					case FadeEngineEvents.LoadProgressNotification:
						notify.LoadProgress(((AcwEventDataCollection<FadeEngineLoadProgressEventData>)(data)));
						return true;
				}
			}
			return false;
		}
	}
	
	[System.Runtime.Serialization.DataContractAttribute()]
	public class FadeEnginePlaybackFixtureCueEventData : AcwEventData
	{
		
		public FadeEnginePlaybackFixtureCueEventData(int eventType, int playbackId, int fixtureId, int cueId)
		{
			this.EventType = eventType;
			this.CueId = cueId;
			this.PlaybackId = playbackId;
			this.FixtureId = fixtureId;
			this.Key = this.BuildKey();
		}
		
		public override object BuildKey()
		{
			// Keyed by fixture, cue and event type; PlaybackId is not in the key, so the same
			// fixture and cue on two playbacks yield equal keys.
			return new System.Tuple<int, int, int>(this.FixtureId, this.CueId, this.EventType);
		}
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int EventType { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int CueId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int PlaybackId { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute()]
		public int FixtureId { get; set; }
	}
}
