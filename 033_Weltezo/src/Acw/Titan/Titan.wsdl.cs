using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Acw.Titan {
	/// <summary>
	/// Session mode is required, so every call in one proxy instance shares server-side state; a
	/// client that drops the channel must create a new proxy and session. The keep-alive base
	/// contract is what holds that session open between edits.
	/// </summary>
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required)]
	public interface IPixelMapper : Weltezo.Acw.IAcwServiceKeepAlive
	{
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		Weltezo.Acw.Titan.PixelMapper.AcwPixelMapEffectInformation GetEffect (int effectId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		AcwBitmap GetEffectOutput (int effectId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		bool EffectExists (int id);
		
				/// <summary>
				/// Returns the identifier of the new effect, which the other operations in this
				/// contract take as effectId.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		int CreateEffect (Weltezo.Acw.AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> groupIds, Weltezo.Acw.AcwClientId clientId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteEffect (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, Weltezo.Acw.AcwClientId clientId);
		
				/// <summary>
				/// Returns the new layer identifier used as layerId by the element and animation
				/// operations.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddEffectLayer (int effectId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteEffectLayer (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void ReorderEffectLayer (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, bool moveUpOrder);
		
				/// <summary>
				/// Returns the new element identifier used as elementId by the animation
				/// operations.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddElement (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, Weltezo.Titan.PixelMapper.Info.EffectTypeIdentifier elementTypeId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteElement (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, Weltezo.Titan.PixelMapper.Info.EffectTypeIdentifier animationTypeId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, int animationId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddEffectAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, Weltezo.Titan.PixelMapper.Info.EffectTypeIdentifier animationTypeId);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteEffectAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int animationId);
		
				/// <summary>
				/// When move is true the source layer leaves its effect; when false a copy is made.
				/// The returned value is the identifier of the resulting layer in the target
				/// effect.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int CopyMoveLayer (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, bool move);
		
				/// <summary>
				/// Same move or copy rule as CopyMoveLayer, one level down; the result is the
				/// element identifier in the target layer.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int CopyMoveElement (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, int sourceElementId, bool move);
		
				/// <summary>
				/// Same move or copy rule again for a single animation; the result is the animation
				/// identifier under the target element.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int CopyMoveAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int targetElementId, int sourceEffectId, int sourceLayerId, int sourceElementId, int sourceAnimationId, bool move);
		
				/// <summary>
				/// The value parameter is typed object, so the serializer only accepts runtime
				/// types it knows in advance; these entries add the property value types that are
				/// not reachable from the signature, and any new value type sent here must be
				/// listed too or the call fails to serialize.
				/// </summary>
				[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Menus.Property.PropertyDelta))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.PixelMapperFontStyle))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.GradientFillSpread))]
		[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void SetEffectProperty (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, string propertyId, object value);
		
				/// <summary>
				/// This overload shares its C# name with the single-property SetEffectProperty, and
				/// WCF needs a distinct operation name per contract, so it is exposed on the wire
				/// as SetMultipleEffectItemProperties; renaming either operation breaks clients
				/// built against the current names.
				/// </summary>
				[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Menus.Property.PropertyDelta))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.PixelMapperFontStyle))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.GradientFillSpread))]
		[System.ServiceModel.OperationContractAttribute (Name="SetMultipleEffectItemProperties")]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void SetEffectProperty (Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Titan.PixelMapper.Info.EffectPath itemPath, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> properties);
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<int> GetLiveEffects ();
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		System.Collections.Generic.List<int> GetControlsOnEffectFixture (int effectId, int fixtureId);
		
				/// <summary>
				/// The key is a fixture identifier and the list holds control identifiers for that
				/// fixture, matching what GetControlsOnEffectFixture returns for one fixture.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> GetEffectFixtureControls (int effectId);
	}
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required)]
	public interface IProgrammer : Weltezo.Acw.IAcwServiceKeepAlive
	{
				
				/// <summary>
				/// The declared return type is PlaybackInformation, but the service may return the
				/// derived PlaybackProgrammerInformation, which is registered as a known type so it
				/// can be deserialized.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.ServiceKnownType (typeof(PlaybackProgrammerInformation))]
		PlaybackInformation CreateProgrammer (Weltezo.Acw.AcwClientId clientId, Weltezo.Acw.AcwOutputStream stream, ProgrammerType programmerType);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		ContextProgrammerCollection GetPanelProgrammerPlaybacks (Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool DoesPanelProgrammerExist (Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.IEnumerable <int> GetProgrammerFixtures (Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.IEnumerable <int> GetPalettesInProgrammer (Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void TryCue (Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwProgrammerIdPair previousCue, Weltezo.Acw.AcwOutputStream stream, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void AddEditFixturesOrdered (System.Collections.Generic.List<FixtureLocation> fixtures, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetEditFixturesOrdered (System.Collections.Generic.List<FixtureLocation> fixtures, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void UpdateEditFixturesOrder (System.Collections.Generic.List<FixtureLocation> fixtures, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool IsFixtureControlInProgrammer (int FixtureId, int ControlId, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetBlindMode (bool BlindModeActive, Weltezo.Acw.AcwProgrammerIdPair blindProgrammerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetPresetLevel (System.Collections.Generic.List<FixtureLevel> levels, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Besides the general fault this may raise TitanFixtureNotFoundException, the only
				/// programmer operation declared to do so.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
		void ClearProgrammer (ClearOptions clearOptions, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateProgrammerCueTimes (Weltezo.Acw.AcwProgrammerIdPair programmers);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateFixtures (System.Collections.Generic.List<int> fixtureIds, Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwLocateMode locateMode, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateFixtureControls (System.Collections.Generic.List<int> fixtureIds, System.Collections.Generic.List<int> controlIds, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateShapeFixturesDimmer (int shapeId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// The transaction token groups this record with other edits; the two masks select
				/// which attributes are recorded and which are aliased as control groups.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RecordLocate (Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwRecordMask aliasControlsGroups, bool shared, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RecordRelease (Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwRecordMask aliasControlsGroups, bool shared, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<FixtureControlInformation> GetAllControlsInProgrammer (Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void IncludePlayback (int playbackId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void IncludeCue (int playbackId, int cueId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void IncludeCueFiltered (int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, Weltezo.Acw.AcwRecordMask attributeMask, bool includeCueTimes, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.AcwPaletteMode GuessRecordPaletteMode (Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwRecordMask forceRecordGroups, Weltezo.Acw.AcwRecordMask aliasControlsGroups, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// The returned identifier is what LoadRestorePoint and DeleteRestorePoint take as
				/// restorePointId.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		int SaveRestorePoint (Weltezo.Acw.AcwProgrammerIdPair programmerIds, bool includePaletteReferenceInSnapShot, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LoadRestorePoint (int restorePointId, Weltezo.Acw.RestoreMode mode, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void DeleteRestorePoint (int restorePointId, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RefireProgrammer (Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void EnterABMode (Weltezo.Acw.AcwProgrammerIdPair liveProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair abProgrammerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// When exitAbMode is false the AB programmer stays active after its contents are
				/// committed to the live one over fadeTime.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void CommitABMode (Weltezo.Acw.AcwClientId clientId, Weltezo.Acw.AcwProgrammerIdPair liveProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair abProgrammerIds, Weltezo.Acw.AcwTimeSpan fadeTime, bool exitAbMode);
				
				/// <summary>
				/// Times here are plain floats, unlike CommitABMode, which takes an AcwTimeSpan.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void CommitProgrammer (Weltezo.Acw.AcwProgrammerIdPair sourceProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair destProgrammerIds, float fadeTime, float fixtureOverlap, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void DiscardABMode (Weltezo.Acw.AcwProgrammerIdPair abProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair liveProgrammerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void PreloadABState (Weltezo.Acw.AcwClientId clientId, Weltezo.Acw.AcwTimeSpan preloadTime);
	}
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required)]
	public interface ISecurity : Weltezo.Acw.IAcwServiceKeepAlive
	{
		/// <summary>
		/// The getter is the operation, so reading this property makes a service call and can raise
		/// a TitanException fault.
		/// </summary>
		string ComputerKey {
			[System.ServiceModel.OperationContractAttribute ()]
			[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
			get;
		}
		
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void ActivateLicense (string activationCode);
				
				/// <summary>
				/// Returns an unsigned code from the licence removal.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		uint RemoveLicense ();
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetOfflineMode ();
				
				/// <summary>
				/// The result reports whether the token file was written into outputDirectory.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool WriteTokenFile (string outputDirectory);
	}
	/// <summary>
	/// The callback contract means a client of this service must supply an ISetListStatus
	/// implementation, so only duplex-capable bindings can host it; sessions are required so the
	/// callback channel stays tied to the registering client.
	/// </summary>
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required, CallbackContract=typeof(ISetListStatus))]
	public interface ISetList
	{
				
				/// <summary>
				/// Edits to set lists take a transaction token so that several changes can be
				/// grouped; read operations do not take one.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.AcwSetListInformation Create (Weltezo.Acw.AcwTransactionToken token, string setListName);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool SetListExists (int setListId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.AcwSetListInformation GetSetList (int setListId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void DeleteSetList (Weltezo.Acw.AcwTransactionToken token, int setListId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetSetListName (Weltezo.Acw.AcwTransactionToken token, int setListId, string legend);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetSetListHalo (Weltezo.Acw.AcwTransactionToken token, int setListId, Weltezo.Acw.AcwColour halo);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<int> GetSetListIds ();
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool TrackExists (int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.AcwTrackInformation GetTrack (int trackId);
				
				/// <summary>
				/// Returns the identifier of the new track, used as trackId by the track operations
				/// below.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		int AddTrack (Weltezo.Acw.AcwTransactionToken token, int setListId, string trackName, int page);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool DeleteTrack (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				/// <summary>
				/// Copies the listed tracks from the source set list into the destination set list
				/// relative to destinationTrackId, placed according to option; MoveTrack takes the
				/// same arguments but removes them from the source.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool CopyTrack (Weltezo.Acw.AcwTransactionToken token, int sourceSetListId, System.Collections.Generic.List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId, Weltezo.Acw.AcwSetListMoveOptions option);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.AcwTrackInformation GetTrackFromSetList (int setListId, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<Weltezo.Acw.AcwTrackInformation> GetTracks (int setListId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool MoveTrack (Weltezo.Acw.AcwTransactionToken token, int sourceSetListId, System.Collections.Generic.List<int> sourceTrackIds, int destinationSetListId, int destinationTrackId, Weltezo.Acw.AcwSetListMoveOptions option);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool AddNote (Weltezo.Acw.AcwTransactionToken token, int trackId, string strNote);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RemoveNotes (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<string> GetNotes (int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool UpdateTrackName (Weltezo.Acw.AcwTransactionToken token, int trackId, string strTrackName);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool UpdateTrackHalo (Weltezo.Acw.AcwTransactionToken token, int trackId, Weltezo.Acw.AcwColour halo);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RecordSnapshot (Weltezo.Acw.AcwTransactionToken token, int trackId, int workspaceId, int pageId, System.Collections.Generic.List<int> macroIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool AddMacros (Weltezo.Acw.AcwTransactionToken token, int trackId, System.Collections.Generic.List<int> macroIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RemoveMacros (Weltezo.Acw.AcwTransactionToken token, int trackId, System.Collections.Generic.List<int> macroIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool AddWorkspace (Weltezo.Acw.AcwTransactionToken token, int trackId, int workspace);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool RemoveWorkspace (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool MoveTrackProperty (Weltezo.Acw.AcwTransactionToken token, int sourceTrackId, int destinationTrackId, System.Collections.Generic.List<int> propertyId);
				
				/// <summary>
				/// Parking takes the owning set list as well as the track, while unparking needs
				/// only the track.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool ParkTrack (Weltezo.Acw.AcwTransactionToken token, int setListId, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool UnParkTrack (Weltezo.Acw.AcwTransactionToken token, int trackId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void AddDefaultMacros (Weltezo.Acw.AcwTransactionToken token, int setListId, System.Collections.Generic.List<int> macroIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RemoveDefaultMacros (Weltezo.Acw.AcwTransactionToken token, int setListId, System.Collections.Generic.List<int> macroIds);
				
				/// <summary>
				/// Change notifications are delivered through the ISetListStatus callback of the
				/// session that registers; the same identifier is passed to
				/// UnRegisterSetListNotification to stop them.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RegisterSetListNotification (string notificationId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void UnRegisterSetListNotification (string notificationId);
	}
	/// <summary>
	/// Implemented by the client, not the service; both methods report which set list or track
	/// changed and how.
	/// </summary>
	public interface ISetListStatus
	{
				/// <summary>
				/// One-way calls return before the client processes them, so the server does not
				/// wait on a slow or failed client and any exception on the client side is never
				/// reported back.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute (IsOneWay=true)]
		void SetListUpdated (int setListId, SetListTrackChangeType changeType);
				[System.ServiceModel.OperationContractAttribute (IsOneWay=true)]
		void TrackUpdated (int trackId, SetListTrackChangeType changeType);
	}
}
