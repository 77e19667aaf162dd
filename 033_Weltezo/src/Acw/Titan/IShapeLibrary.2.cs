/*
 * Defines a session-based WCF service contract for reading and editing shapes. Reads cover
 * available, running and per-fixture shapes, and shape detail that may arrive as any of several
 * derived info types. Edits cover shape and per-fixture properties, fixture and group membership,
 * super shapes and layers, key-frame recording, and pausing, stopping or continuing shapes. Most
 * edits take an AcwTransactionToken as their first argument, while reads take only ids, masks or
 * sources. Every operation declares TitanException as a typed fault, and many that take a shape id
 * also declare TitanShapeNotFoundException.
 */
namespace Weltezo.Acw.Titan
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using Weltezo.Titan.PixelMapper.Info.Faults;
    using Weltezo.Acw.Titan.Shapes;
    using Weltezo.Titan.PixelMapper.Info.Shapes;
    using Weltezo.Titan.PixelMapper.Info;
    using Weltezo.Menus.Property;

	/// <summary>
	/// SessionMode.Required makes the host reject bindings that cannot carry a session, so all
	/// calls made through one client proxy belong to a single service session.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Required)]
	public interface IShapeLibrary : IAcwServiceKeepAlive
	{
	    /// <summary>
	    /// The AcwRecordMask argument filters which shapes are offered, and the result is a plain
	    /// list with no derived types declared.
	    /// </summary>
	    [OperationContract]
	    [FaultContract(typeof(TitanException))]
	    List<AvailableShapeInformation> GetAvailableShapes(AcwRecordMask group);

        /// <summary>
        /// This overload narrows the same query to the given fixture ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AvailableShapeInformation> GetAvailableShapesForFixtures(List<int> fixtures, AcwRecordMask group);

        /// <summary>
        /// Only the getter is exposed, and WCF names that operation after the accessor method,
        /// get_Shapes, so clients see it as a call rather than a data member.
        /// </summary>
        List<AcwShapeEffectInformation> Shapes
        {
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// The known types let the serializer send the declared AcwShapeEffectInformation as any
        /// listed subtype (block, generated, key-frame or super), along with the other listed types
        /// that may appear inside it. An unknown id can surface to clients as
        /// FaultException&lt;TitanShapeNotFoundException&gt;.
        /// </summary>
        [OperationContract]
	    [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        AcwShapeEffectInformation GetShapeInfo(int shapeId);


	    /// <summary>
	    /// This batch form of GetShapeInfo uses the same known-type set, so each element of the
	    /// returned sequence may be any of those subtypes.
	    /// </summary>
	    [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        IEnumerable<AcwShapeEffectInformation> GetShapeInfoList(IEnumerable<int> shapeIds);

	    /// <summary>
	    /// The known types allow AcwMaster, PropertyDelta and AcwBeatCount instances to cross the
	    /// wire wherever the property value is declared with a broader type.
	    /// </summary>
	    [OperationContract]
	    [FaultContract(typeof(TitanException))]
	    [ServiceKnownType(typeof(AcwMaster))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(AcwBeatCount))]
	    void SetShapePropertyValue(AcwTransactionToken token, int shapeId, TitanProperty<ShapeProperties> value);

	    /// <summary>
	    /// This operation takes the same token, shape id and property value as
	    /// SetShapePropertyValue, and it declares AcwMaster and PropertyDelta as known types.
	    /// </summary>
	    [OperationContract]
	    [FaultContract(typeof(TitanException))]
	    [ServiceKnownType(typeof(AcwMaster))]
        [ServiceKnownType(typeof(PropertyDelta))]
        void SetShapePropertyValueAndClearFixtureProperty(AcwTransactionToken token, int shapeId, TitanProperty<ShapeProperties> value);

        /// <summary>
        /// The value is applied per fixture, so fixtureIds chooses which of the shape's fixtures
        /// receive it. AcwShapeTaggedProperty is the same type that SetShapePropertyOn and
        /// SetShapePropertyOff take.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(PropertyDelta))]
	    [ServiceKnownType(typeof(AcwShapeTaggedProperty))]
	    void SetShapeFixturePropertyValue(AcwTransactionToken token, int shapeId, IEnumerable<int> fixtureIds, TitanProperty<AcwShapeFixtureProperty> value);

        /// <summary>
        /// The direction is passed as a string id rather than a typed value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetShapeDirection(AcwTransactionToken token, int shapeId, string directionTypeId);

	    /// <summary>
	    /// The target is addressed by an EffectPath instead of a shape id, so the declared
	    /// not-found fault is the general TitanNotFoundException. Because each value is typed
	    /// object, the serializer can only send runtime types it knows, such as primitives and the
	    /// declared PropertyDelta and AcwBeatCount.
	    /// </summary>
	    [OperationContract]
	    [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(AcwBeatCount))]
	    void SetProperty(AcwTransactionToken token, EffectPath itemPath, IEnumerable<KeyValuePair<string, object>> properties);

	    [OperationContract]
	    [FaultContract(typeof(TitanException))]
	    [FaultContract(typeof(TitanShapeNotFoundException))]
	    IEnumerable<ShapeFixtureInformation> GetShapeFixturesInfo(int shapeId);

        /// <summary>
        /// A shape can be built from fixture locations and group ids at once, and its kind is named
        /// by the shapeType string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
	    int CreateShape(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, IEnumerable<FixtureLocation> fixtures, IEnumerable<int> groupIds,
            string shapeType);

        /// <summary>
        /// Deletion carries the caller's AcwClientId in addition to the transaction token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void DeleteShape(AcwTransactionToken token, int shapeId, AcwClientId clientId);

		/// <summary>
		/// Running shapes are selected by source and output stream, and the result uses the same
		/// known-type set as GetShapeInfo.
		/// </summary>
		[OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        List<AcwShapeEffectInformation> GetRunningShapes(AcwShapeSource source, AcwOutputStream stream);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void SetShapeFixtureOrderNumber(AcwTransactionToken token, int shapeId, FixtureLocation fixtureOrderPosition);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void AddShapeFixtures(AcwTransactionToken token, int shapeId, IEnumerable<int> fixtureIds);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void RemoveShapeFixtures(AcwTransactionToken token, int shapeId, List<int> fixtureIds);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void AddShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void RemoveShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds);

        /// <summary>
        /// The answer comes back as a bool, and no not-found fault is declared here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool IsFixtureInShape(int fixtureId, int shapeId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void SetShapePropertyOff(AcwTransactionToken token, int shapeId, AcwShapeTaggedProperty shapeProperty);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void SetShapePropertyOn(AcwTransactionToken token, int shapeId, AcwShapeTaggedProperty shapeProperty);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        List<AcwShapeEffectInformation> GetShapesOnFixture(int fixtureId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        List<int> GetFixtureShapeControls(int fixtureId, int shapeId);

        /// <summary>
        /// Both accessors are operations, get_LTPBehaviourEnabled and set_LTPBehaviourEnabled, so
        /// even setting the flag is a request-reply call that can fault.
        /// </summary>
        bool LTPBehaviourEnabled
        {
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            set;
        }

        /// <summary>
        /// The super shape is created for a programmer pair under a token, and its int result is
        /// the kind of id that AddLayer accepts as superId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CreateSuperShape(AcwTransactionToken token, AcwProgrammerIdPair programmer);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int AddLayer(AcwTransactionToken token, AcwProgrammerIdPair programmer, int superId);
       
        /// <summary>
        /// Recording starts without a transaction token and returns nothing.
        /// FinishKeyFrameShapeRecord needs a keyFrameShapeId that this call does not return, so the
        /// caller must obtain that id by another call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StartKeyFrameShapeRecord(AcwProgrammerIdPair programmer, AcwProgrammerIdPair keyFrameProgrammer, 
            AcwClientId clientId, AcwOutputStream stream);
        
        /// <summary>
        /// Two programmer pairs are passed: one for the key-frame shape and one standard
        /// programmer.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void FinishKeyFrameShapeRecord(int keyFrameShapeId, AcwProgrammerIdPair keyFrameShapeProgrammer, AcwProgrammerIdPair standardProgrammer, AcwClientId clientId);

        /// <summary>
        /// A key frame is recorded into an existing key-frame shape under the given record and
        /// overwrite modes, limited to the listed groups.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int RecordKeyFrame(AcwTransactionToken token, AcwProgrammerIdPair programmer, int keyFrameShapeId, AcwRecordMode mode, AcwOverwriteMode overwriteMode, int keyFrameId, IEnumerable<int> groupIds);

        /// <summary>
        /// This quick-build variant takes its source from a playback and cue id pair and restricts
        /// it to the selected fixture locations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int RecordQuickBuildKeyFrame(AcwTransactionToken token, AcwProgrammerIdPair programmer, int keyFrameShapeId, int sourcePlaybackId, int sourceCueId, List<FixtureLocation> selectedFixtures);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AddShapeFixturesToProgrammer(int shapeId, AcwProgrammerIdPair programmer, AcwClientId clientId);

        /// <summary>
        /// PauseShapes, StopShapes and ContinueShapes take only shape ids, with no token,
        /// programmer or client id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void PauseShapes(IEnumerable<int> shapeIds);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StopShapes(IEnumerable<int> shapeIds);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ContinueShapes(IEnumerable<int> shapeIds);

	    /// <summary>
	    /// The existence check reports a missing shape as false rather than declaring a not-found
	    /// fault.
	    /// </summary>
	    [OperationContract]
	    [FaultContract(typeof(TitanException))]
	    bool DoesShapeExist(int shapeId);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<int> GetShapeIds(AcwShapeType type);

		/// <summary>
		/// EffectTransitionTypeIdentifier is both the parameter type and a declared known type, so
		/// instances of that exact type serialize for this operation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(EffectTransitionTypeIdentifier))]
		void SetKeyFrameTransitionType(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId, EffectTransitionTypeIdentifier transitionType);
	}
}
