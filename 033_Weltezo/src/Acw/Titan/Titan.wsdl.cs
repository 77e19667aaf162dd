/*
 * Declares two WCF service contracts through which clients work on pixel-map effects and on
 * programmers. Both require a session and inherit the operations of IAcwServiceKeepAlive.
 * Pixel-map items are addressed by a chain of int ids (effect, then layer, then element, then
 * animation), and most edit calls also carry an AcwProgrammerIdPair. Each operation lists the
 * typed faults it may return; an exception of any other type reaches the client as a plain
 * FaultException rather than a typed one.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Titan.PixelMapper.Info;
namespace Weltezo.Acw.Titan {
	/// <summary>
	/// SessionMode.Required makes WCF refuse to open this contract on a binding without session
	/// support, such as BasicHttpBinding; with a session, every call made through one client
	/// channel travels on that same session.
	/// </summary>
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required)]
	public interface IPixelMapper : Weltezo.Acw.IAcwServiceKeepAlive
	{
				/// <summary>
				/// Read calls like this take only the effect id, with no AcwProgrammerIdPair or
				/// AcwClientId; an unknown id can come back as the declared fault, which a client
				/// catches as FaultException&lt;TitanPixelMapEffectNotFoundException&gt;.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		Weltezo.Acw.Titan.PixelMapper.AcwPixelMapEffectInformation GetEffect (int effectId);
		
				/// <summary>
				/// The result is a bitmap value carried whole in one reply message, so a large
				/// output counts against the binding's received-message size quota.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		AcwBitmap GetEffectOutput (int effectId);
		
				/// <summary>
				/// Parameter names become element names in the request message, so renaming this
				/// id, or any other parameter in these contracts, changes the wire format that
				/// existing clients send.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		bool EffectExists (int id);
		
				/// <summary>
				/// Takes no effect id and declares only TitanException; it returns an int, and the
				/// effect-scoped operations in this contract address effects by int ids.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		int CreateEffect (Weltezo.Acw.AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> groupIds, Weltezo.Acw.AcwClientId clientId);
		
				/// <summary>
				/// Unlike GetEffect, this edit call carries both the programmer pair and the client
				/// id alongside the effect id.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteEffect (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, Weltezo.Acw.AcwClientId clientId);
		
				/// <summary>
				/// Takes only the effect id and returns an int; the layer-scoped calls below always
				/// name a layer by an effectId and layerId pair.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddEffectLayer (int effectId);
		
				/// <summary>
				/// A layer is named by effect and layer id together, as in every layer-scoped call
				/// here.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteEffectLayer (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId);
		
				/// <summary>
				/// The bool is the only direction input; there is no target-position parameter, so
				/// a move to a given index has to be done as repeated calls.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void ReorderEffectLayer (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, bool moveUpOrder);
		
				/// <summary>
				/// The EffectTypeIdentifier argument selects what kind of element to add; the int
				/// returned is what DeleteElement and the element-level calls take as elementId.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddElement (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, Weltezo.Titan.PixelMapper.Info.EffectTypeIdentifier elementTypeId);
		
				/// <summary>
				/// Needs the full effect, layer and element path; an element id alone is not enough
				/// to address it.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteElement (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId);
		
				/// <summary>
				/// Animations here sit at the deepest level of the path: effect, layer, element,
				/// then the returned int.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, Weltezo.Titan.PixelMapper.Info.EffectTypeIdentifier animationTypeId);
		
				/// <summary>
				/// Removes an animation addressed by the full four-id path built by AddElement and
				/// AddAnimation.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, int animationId);
		
				/// <summary>
				/// This attaches an animation to the effect itself, addressed by effectId only,
				/// which keeps it apart from element animations reached through layer and element.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int AddEffectAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, Weltezo.Titan.PixelMapper.Info.EffectTypeIdentifier animationTypeId);
		
				/// <summary>
				/// Pairs with AddEffectAnimation; animations created by AddAnimation are removed
				/// with DeleteAnimation instead.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void DeleteEffectAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, int animationId);
		
				/// <summary>
				/// Target ids come before source ids, and move picks between moving and copying.
				/// For example, CopyMoveLayer(ids, 2, 5, 1, 3, false) names layer 3 of effect 1 as
				/// the source and layer 5 of effect 2 as the target.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int CopyMoveLayer (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, bool move);
		
				/// <summary>
				/// The target path stops at the layer while the source path reaches the element, so
				/// the item lands inside the target layer rather than replacing one of its
				/// elements.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int CopyMoveElement (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, int sourceElementId, bool move);
		
				/// <summary>
				/// Nine arguments, seven of them plain ints, run target effect, layer and element,
				/// then source effect, layer, element and animation; the compiler cannot catch
				/// swapped ids.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		int CopyMoveAnimation (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int targetElementId, int sourceEffectId, int sourceLayerId, int sourceElementId, int sourceAnimationId, bool move);
		
				/// <summary>
				/// The value is typed object, so the serializer writes its runtime type, and the
				/// receiver can only read it if it is a primitive or one of the ServiceKnownType
				/// entries. Any other custom type fails to serialize, and a new value type has to
				/// be added to this list and to the overload's list below.
				/// </summary>
				[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Menus.Property.PropertyDelta))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.PixelMapperFontStyle))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.GradientFillSpread))]
		[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void SetEffectProperty (Weltezo.Acw.AcwProgrammerIdPair programmerIds, int effectId, string propertyId, object value);
		
				/// <summary>
				/// WCF requires unique operation names within a contract, so the Name gives this
				/// overload its own message action; without it, loading the contract throws because
				/// both overloads would be named SetEffectProperty.
				/// </summary>
				[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Menus.Property.PropertyDelta))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.PixelMapperFontStyle))]
		[System.ServiceModel.ServiceKnownType (typeof(Weltezo.Titan.PixelMapper.Info.GradientFillSpread))]
		[System.ServiceModel.OperationContractAttribute (Name="SetMultipleEffectItemProperties")]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		void SetEffectProperty (Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Titan.PixelMapper.Info.EffectPath itemPath, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> properties);
		
				/// <summary>
				/// Takes no arguments and declares only TitanException, since no effect id is
				/// involved.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<int> GetLiveEffects ();
		
				/// <summary>
				/// Scoped to one effect and one fixture; GetEffectFixtureControls below returns the
				/// same kind of int lists for a whole effect in one call.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		System.Collections.Generic.List<int> GetControlsOnEffectFixture (int effectId, int fixtureId);
		
				/// <summary>
				/// The dictionary crosses the wire as a sequence of key and value entries, and each
				/// int key maps to its own List&lt;int&gt;.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
		System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> GetEffectFixtureControls (int effectId);
	}
	/// <summary>
	/// Like IPixelMapper, this contract needs a sessionful binding; programmers are passed as
	/// AcwProgrammerIdPair values, and most state-changing calls also carry the AcwClientId.
	/// </summary>
	[System.ServiceModel.ServiceContractAttribute (SessionMode=SessionMode.Required)]
	public interface IProgrammer : Weltezo.Acw.IAcwServiceKeepAlive
	{
				
				/// <summary>
				/// The known-type entry lets the reply carry a PlaybackProgrammerInformation where
				/// the signature declares PlaybackInformation; without it the serializer rejects
				/// that runtime type.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.ServiceKnownType (typeof(PlaybackProgrammerInformation))]
		PlaybackInformation CreateProgrammer (Weltezo.Acw.AcwClientId clientId, Weltezo.Acw.AcwOutputStream stream, ProgrammerType programmerType);
				
				/// <summary>
				/// Keyed by client id alone; DoesPanelProgrammerExist below answers the same lookup
				/// as a bool.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		ContextProgrammerCollection GetPanelProgrammerPlaybacks (Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool DoesPanelProgrammerExist (Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// An IEnumerable result is enumerated by the serializer while the reply is
				/// written, after the service method has returned; this also holds for
				/// GetPalettesInProgrammer.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.IEnumerable <int> GetProgrammerFixtures (Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.IEnumerable <int> GetPalettesInProgrammer (Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// Both programmerIds and previousCue have type AcwProgrammerIdPair, so swapping
				/// them still compiles; the argument order is the only guard.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void TryCue (Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwProgrammerIdPair previousCue, Weltezo.Acw.AcwOutputStream stream, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// This and the next two operations share one signature and differ only by name, so
				/// the compiler cannot flag a call to the wrong one.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void AddEditFixturesOrdered (System.Collections.Generic.List<FixtureLocation> fixtures, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetEditFixturesOrdered (System.Collections.Generic.List<FixtureLocation> fixtures, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Takes the same ordered FixtureLocation list as the add and set calls above.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void UpdateEditFixturesOrder (System.Collections.Generic.List<FixtureLocation> fixtures, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// The capitalised parameter names FixtureId and ControlId are part of the message
				/// format, as with BlindModeActive below.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		bool IsFixtureControlInProgrammer (int FixtureId, int ControlId, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// The blind programmer pair is passed in explicitly, together with the bool flag.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetBlindMode (bool BlindModeActive, Weltezo.Acw.AcwProgrammerIdPair blindProgrammerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Takes a list of FixtureLevel entries, so many fixtures are set in one message
				/// rather than one call each.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void SetPresetLevel (System.Collections.Generic.List<FixtureLevel> levels, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// This is the only operation in this contract that declares
				/// TitanFixtureNotFoundException, and it takes ClearOptions and a client id but no
				/// programmer pair.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
		void ClearProgrammer (ClearOptions clearOptions, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// The parameter is named programmers although it is a single AcwProgrammerIdPair
				/// like the others.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateProgrammerCueTimes (Weltezo.Acw.AcwProgrammerIdPair programmers);
				
				/// <summary>
				/// Fixture ids, a record mask and a locate mode select what is located in the given
				/// programmer.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateFixtures (System.Collections.Generic.List<int> fixtureIds, Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwLocateMode locateMode, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// Takes two parallel int lists, fixtureIds and controlIds, and no record mask.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateFixtureControls (System.Collections.Generic.List<int> fixtureIds, System.Collections.Generic.List<int> controlIds, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// Addresses fixtures through a single shape id rather than a fixture list.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LocateShapeFixturesDimmer (int shapeId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Takes a transaction token, two AcwRecordMask values (mask, then
				/// aliasControlsGroups) and the shared flag; RecordRelease below has the identical
				/// signature.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RecordLocate (Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwRecordMask aliasControlsGroups, bool shared, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Same parameter list and order as RecordLocate, so the two can be called from one
				/// code path with only the operation changed.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RecordRelease (Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwRecordMask aliasControlsGroups, bool shared, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Returns a concrete List of FixtureControlInformation, filtered by the record
				/// mask passed first.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		System.Collections.Generic.List<FixtureControlInformation> GetAllControlsInProgrammer (Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// Works at playback level; IncludeCue adds a cue id, and IncludeCueFiltered
				/// further narrows by fixture ids and mask.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void IncludePlayback (int playbackId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void IncludeCue (int playbackId, int cueId, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// fixtureIds and attributeMask restrict what is included, and includeCueTimes is a
				/// separate bool flag.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void IncludeCueFiltered (int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, Weltezo.Acw.AcwRecordMask attributeMask, bool includeCueTimes, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Three AcwRecordMask arguments share one type (mask, forceRecordGroups,
				/// aliasControlsGroups), so their order must be kept by hand.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		Weltezo.Acw.AcwPaletteMode GuessRecordPaletteMode (Weltezo.Acw.AcwRecordMask mask, Weltezo.Acw.AcwRecordMask forceRecordGroups, Weltezo.Acw.AcwRecordMask aliasControlsGroups, Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// Returns an int that LoadRestorePoint and DeleteRestorePoint take as
				/// restorePointId.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		int SaveRestorePoint (Weltezo.Acw.AcwProgrammerIdPair programmerIds, bool includePaletteReferenceInSnapShot, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// The RestoreMode argument selects how the point is applied to the given
				/// programmer.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void LoadRestorePoint (int restorePointId, Weltezo.Acw.RestoreMode mode, Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Needs only the restore point id and client id, with no programmer pair.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void DeleteRestorePoint (int restorePointId, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Takes only the programmer pair and declares only TitanException.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void RefireProgrammer (Weltezo.Acw.AcwProgrammerIdPair programmerIds);
				
				/// <summary>
				/// Takes the live pair first and the AB pair second; CommitABMode puts clientId
				/// first, and DiscardABMode reverses the live and AB pairs, so each call's order
				/// must be matched separately.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void EnterABMode (Weltezo.Acw.AcwProgrammerIdPair liveProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair abProgrammerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// The fade time here is an AcwTimeSpan, while CommitProgrammer below takes a plain
				/// float, and exitAbMode chooses whether AB mode ends after the commit.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void CommitABMode (Weltezo.Acw.AcwClientId clientId, Weltezo.Acw.AcwProgrammerIdPair liveProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair abProgrammerIds, Weltezo.Acw.AcwTimeSpan fadeTime, bool exitAbMode);
				
				/// <summary>
				/// fadeTime and fixtureOverlap are floats, and the source pair comes before the
				/// destination pair.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void CommitProgrammer (Weltezo.Acw.AcwProgrammerIdPair sourceProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair destProgrammerIds, float fadeTime, float fixtureOverlap, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// The AB pair comes before the live pair, the reverse of EnterABMode.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void DiscardABMode (Weltezo.Acw.AcwProgrammerIdPair abProgrammerIds, Weltezo.Acw.AcwProgrammerIdPair liveProgrammerIds, Weltezo.Acw.AcwClientId clientId);
				
				/// <summary>
				/// Takes only a client id and a preload time, with no programmer pairs.
				/// </summary>
				[System.ServiceModel.OperationContractAttribute ()]
		[System.ServiceModel.FaultContractAttribute (typeof(Weltezo.Acw.Titan.TitanException))]
		void PreloadABState (Weltezo.Acw.AcwClientId clientId, Weltezo.Acw.AcwTimeSpan preloadTime);
	}
}
