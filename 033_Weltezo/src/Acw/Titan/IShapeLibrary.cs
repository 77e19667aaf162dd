using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using Weltezo.Titan.Controllers;
using System.Xml.Serialization;
using Weltezo.Acw.Titan.Shapes;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan {
    /// <summary>
    /// Service contract for the shape library
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IShapeLibrary : IAcwServiceKeepAlive {

        #region ShapeInfo
        /// <summary>
        /// Gets the current shapes.
        /// </summary>
        /// <value>The shapes.</value>
        List<Shapes.AcwShapeEffectInformation> Shapes {
            // WCF only lets OperationContract sit on a method, so it goes on the accessor, and the
            // getter is exposed as an operation named get_Shapes. Renaming the property renames
            // the operation, and clients built against the old name stop matching unless Name is
            // set explicitly on the attribute. There is no setter, so clients can read the list
            // but not replace it through this contract. Each read from a client proxy is a full
            // round trip that serializes the whole list. A client that needs only some shapes can
            // call GetShapeIds or GetShapeInfoList instead. SessionMode.Required on the contract
            // means the binding must support sessions. All calls made through one proxy, this
            // getter included, then share one session. A TitanException raised while building the
            // list reaches the client as a typed FaultException<TitanException> because of the
            // FaultContract below. Without it, the client only sees an untyped fault.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Gets all shapes of specified shape property
        /// </summary>
        /// <returns>Returns list of Available shapes</returns>
        /// <param name="group">The usable Shapes</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AvailableShapeInformation> GetAvailableShapes(AcwRecordMask group);

        /// <summary>
        /// Gets all shapes of specified shape property, that are compatible with the specified fixtures
        /// </summary>
        /// <returns>Returns list of Available shapes</returns>
        /// <param name="fixtures">Fixtures the shapes need to be compatible with</param>
        /// <param name="group">Shapes must be this group</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AvailableShapeInformation> GetAvailableShapesForFixtures(IEnumerable<int> fixtures, AcwRecordMask group);

        /// <summary>
        /// Gets the available shape groups for fixtures.
        /// </summary>
        /// <returns>The available shape groups for fixtures.</returns>
        /// <param name="fixtures">Fixtures.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwRecordMask GetAvailableShapeGroupsForFixtures(IEnumerable<int> fixtures);

        /// <summary>
        /// Gets the info for shape.
        /// </summary>
        /// <returns>The shape info.</returns>
        /// <param name="shapeId">Shape identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        AcwShapeEffectInformation GetShapeInfo(int shapeId);

        /// <summary>
        /// Gets the shape info list.
        /// </summary>
        /// <returns>The shape info list.</returns>
        /// <param name="shapeIds">Shape identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        IEnumerable<AcwShapeEffectInformation> GetShapeInfoList(IEnumerable<int> shapeIds);
        #endregion ShapeInfo

        #region ShapeProperties

        /// <summary>
        /// Sets the shape property value.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="value">Value.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(AcwMaster))]
        [ServiceKnownType(typeof(AcwBeatCount))]
        [ServiceKnownType(typeof(AcwRunShapeOnSubFixtures))]
        void SetShapePropertyValue(AcwTransactionToken token, int shapeId, TitanProperty<ShapeProperties> value);

        /// <summary>
        /// Sets the shape property value and clears fixture property value.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="value">Value.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(AcwMaster))]
        void SetShapePropertyValueAndClearFixtureProperty(AcwTransactionToken token, int shapeId, TitanProperty<ShapeProperties> value);

        /// <summary>
        /// Sets the shape fixture property value.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="fixtureIds">Fixture identifiers.</param>
        /// <param name="value">Value.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwShapeTaggedProperty))]
        [ServiceKnownType(typeof(PropertyDelta))]
        void SetShapeFixturePropertyValue(AcwTransactionToken token, int shapeId, IEnumerable<int> fixtureIds, TitanProperty<AcwShapeFixtureProperty> value);

        /// <summary>
        /// Sets the shape direction.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="directionTypeId">Direction type identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetShapeDirection(AcwTransactionToken token, int shapeId, string directionTypeId);

        /// <summary>
        /// Sets the path property.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="itemPath">Item path.</param>
        /// <param name="properties">Key value pairs of Properties.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(AcwBeatCount))]
        [ServiceKnownType(typeof(AcwRunShapeOnSubFixtures))]
        void SetProperty(AcwTransactionToken token, EffectPath itemPath, IEnumerable<KeyValuePair<string, object>> properties);

        /// <summary>
        /// Gets the shape fixtures info.
        /// </summary>
        /// <returns>The shape fixtures info.</returns>
        /// <param name="shapeId">Shape identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        IEnumerable<ShapeFixtureInformation> GetShapeFixturesInfo(int shapeId);

        #endregion ShapeProperties

        #region Create/Delete Shapes

        /// <summary>
        /// Creates the shape.
        /// </summary>
        /// <returns>The shape.</returns>
        /// <param name="token">Token.</param>
        /// <param name="programmerIds">Programmer identifiers (fader programmer, grid programmer).</param>
        /// <param name="fixtures">Fixtures selected.</param>
        /// <param name="groupIds">Groups selected.</param>
        /// <param name="pattern">Pattern.</param>
        /// <param name="shapeType">Shape type.</param>
        /// <param name="runOnSubFixtures">Run shape on subfixtures?</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CreateShape(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, IEnumerable<AcwFixtureLocation> fixtures, IEnumerable<int> groupIds, SelectionPattern pattern, string shapeType, AcwRunShapeOnSubFixtures runOnSubFixtures);

        /// <summary>
        /// Creates the shape mask.
        /// </summary>
        /// <returns>The shape mask.</returns>
        /// <param name="token">Token.</param>
        /// <param name="programmerIds">Programmer IDs.</param>
        /// <param name="fixtures">Fixtures.</param>
        /// <param name="groupIds">Group IDs.</param>
        /// <param name="pattern">Pattern.</param>
        /// <param name="runOnSubFixtures">Run on sub fixtures.</param>
        /// <param name="mask">Shape mask</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNoMaskShapeFoundException))]
        int CreateMaskShape(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, IEnumerable<AcwFixtureLocation> fixtures, IEnumerable<int> groupIds, SelectionPattern pattern, AcwRunShapeOnSubFixtures runOnSubFixtures, AcwRecordMask mask);

        /// <summary>
        /// Deletes the shape.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void DeleteShape(AcwTransactionToken token, int shapeId, AcwClientId clientId);
        #endregion Create/Delete Shapes

        #region Shape Playback and Controls

        /// <summary>
        /// Gets all shapes playing from source
        /// </summary>
        /// <returns>The running shapes.</returns>
        /// <param name="source">Source of the shapes.</param>
        /// <param name="stream">Output stream.If UNKNOWN then all. If SEPERATE then only output streams.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        List<AcwShapeEffectInformation> GetRunningShapes(AcwShapeSource source, AcwOutputStream stream);

        /// <summary>
        /// Updates the shape fixture position using the order supplied
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="fixtureOrderPosition">Ordered position of fixtures in the shape</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void UpdateShapeFixturePositions(AcwTransactionToken token, int shapeId, IEnumerable<AcwFixtureLocation> fixtureOrderPosition);

        /// <summary>
        /// Adds the shape fixtures to the control pattern.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="fixtureIds">Fixture identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void AddShapeFixtures(AcwTransactionToken token, int shapeId, IEnumerable<int> fixtureIds);

        /// <summary>
        /// Removes the shape fixtures to the control pattern.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="fixtureIds">Fixture identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void RemoveShapeFixtures(AcwTransactionToken token, int shapeId, List<int> fixtureIds);

        /// <summary>
        /// Breaks the shape group reference.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="groupIds">Group identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void BreakShapeGroupReference(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds);

        /// <summary>
        /// Adds the shape groups.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="groupIds">Group identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void AddShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds);

        /// <summary>
        /// Removes the shape groups.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="groupIds">Group identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void RemoveShapeGroups(AcwTransactionToken token, int shapeId, IEnumerable<int> groupIds);

        /// <summary>
        /// Determines if fixture is in a shape.
        /// </summary>
        /// <returns><c>true</c>, if the fixture is in the shape, <c>false</c> otherwise.</returns>
        /// <param name="fixtureId">Fixture identifier.</param>
        /// <param name="shapeId">Shape identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool IsFixtureInShape(int fixtureId, int shapeId);

        /// <summary>
        /// Sets the shape property off.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="shapeProperty">Shape property.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void SetShapePropertyOff(AcwTransactionToken token, int shapeId, AcwShapeTaggedProperty shapeProperty);

        /// <summary>
        /// Sets the shape property on.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="shapeProperty">Shape property.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        void SetShapePropertyOn(AcwTransactionToken token, int shapeId, AcwShapeTaggedProperty shapeProperty);

        /// <summary>
        /// Gets the shapes on fixture.
        /// </summary>
        /// <returns>The shapes.</returns>
        /// <param name="fixtureId">Fixture identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(KeyFrameInfo))]
        [ServiceKnownType(typeof(KeyFrameShapeInfo))]
        [ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
        [ServiceKnownType(typeof(BlockShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeInfo))]
        [ServiceKnownType(typeof(GeneratedShapeFixtureProperty))]
        [ServiceKnownType(typeof(ShapeFixtureProperty))]
        [ServiceKnownType(typeof(SuperShapeInfo))]
        List<AcwShapeEffectInformation> GetShapesOnFixture(int fixtureId);

        /// <summary>
        /// Gets the fixture shape controls.
        /// </summary>
        /// <returns>The fixture shape controls.</returns>
        /// <param name="fixtureId">Fixture identifier.</param>
        /// <param name="shapeId">Shape identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        List<int> GetFixtureShapeControls(int fixtureId, int shapeId);
        #endregion Shape Playback and Controls

        #region Shape Info
        /// <summary>
        /// Gets a value indicating LTP behaviour is enabled.
        /// </summary>
        /// <value><c>true</c> if LTP is enabled; otherwise, <c>false</c>.</value>
        bool LTPBehaviourEnabled {
            // Exposed as the operation get_LTPBehaviourEnabled, and read-only over the service.
            // Each read from a client proxy is a separate round trip. A client that keeps the
            // value keeps a snapshot and will not see a later change on the server unless it reads
            // again. As with Shapes, the operation name comes from the accessor, so renaming the
            // property changes the wire name of the operation. The TitanException fault contract
            // lets server errors arrive as typed faults rather than untyped ones.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }
        #endregion Shape Info

        #region SuperShape

        /// <summary>
        /// Create a SuperShape that creates a Shape with a single timeline with other Shapes as Layers. 
        /// </summary>
        /// <returns>The superShape.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int CreateSuperShape(AcwTransactionToken token, AcwProgrammerIdPair programmer);

        /// <summary>
        /// Add an additional layer to the SuperShape.
        /// </summary>
        /// <returns>The layer.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int AddLayer(AcwTransactionToken token, AcwProgrammerIdPair programmer, int superId);
        #endregion SuperShape

        #region KeyFrame
        /// <summary>
        /// Starts recording to a KeyFrameShape. This will clear the IDs specified.
        /// </summary>
        /// <param name="programmer">Standard Programmer (Where fixtures and Primary Attributes are stored)</param>
        /// <param name="keyFrameProgrammer">KeyFrame Programmer (Where attributes that are not primary are stored)</param>
        /// <param name="clientId">Client Identifier.</param>
        /// <param name="stream">Stream.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StartKeyFrameShapeRecord(AcwProgrammerIdPair programmer, AcwProgrammerIdPair keyFrameProgrammer, AcwClientId clientId, AcwOutputStream stream);

        /// <summary>
        /// Finishes the recording of a KeyFrameShape.
        /// </summary>
        /// <param name="keyFrameShapeId">Key frame shape identifier.</param>
        /// <param name="keyFrameShapeProgrammer">KeyFrame Shape Programmer.</param>
        /// <param name="standardProgrammer">Standard Programmer.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void FinishKeyFrameShapeRecord(int keyFrameShapeId,
                                       AcwProgrammerIdPair keyFrameShapeProgrammer,
                                       AcwProgrammerIdPair standardProgrammer,
                                       AcwClientId clientId);

        /// <summary>
        /// Records the key frame.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="programmer">Programmer.</param>
        /// <param name="keyFrameShapeId">Key frame shape identifier.</param>
        /// <param name="mode">Mode.</param>
        /// <param name="overwriteMode">Overwrite mode.</param>
        /// <param name="keyFrameId">Key frame identifier.</param>
        /// <param name="groupIds">Group identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int RecordKeyFrame(AcwTransactionToken token, AcwProgrammerIdPair programmer, int keyFrameShapeId, AcwRecordMode mode, AcwOverwriteMode overwriteMode, int keyFrameId, IEnumerable<int> groupIds);

        /// <summary>
        /// Two-way operation, so the caller blocks until the server returns the int result or a
        /// fault. RecordKeyFrame takes a record mode, an overwrite mode, a key frame identifier and
        /// a list of group identifiers. This one takes a source playback identifier, a source cue
        /// identifier and an explicit list of fixture locations instead. selectedFixtures is
        /// declared as List rather than IEnumerable, so it is sent as a plain collection and its
        /// element order is kept on the wire. Only TitanException is declared as a fault here. A
        /// FaultException carrying any other detail type is not deserialized as that type on the
        /// client, which sees only a non-generic fault. Neither the keyFrameShapeId nor the source
        /// identifiers get a dedicated not-found fault as the shape operations above do. Any lookup
        /// failure therefore has to arrive as a TitanException to stay typed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int RecordQuickBuildKeyFrame(AcwTransactionToken token,
                                     AcwProgrammerIdPair programmer,
                                     int keyFrameShapeId,
                                     int sourcePlaybackId,
                                     int sourceCueId,
                                     List<AcwFixtureLocation> selectedFixtures);

        /// <summary>
        /// Deletes the key frame.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="keyFrameShapeId">Key frame shape identifier.</param>
        /// <param name="keyFrameId">Key frame identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId);

        /// <summary>
        /// Adds the shape fixtures to programmer.
        /// </summary>
        /// <param name="shapeId">Shape identifier.</param>
        /// <param name="programmer">Programmer.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AddShapeFixturesToProgrammer(int shapeId,
                                          AcwProgrammerIdPair programmer,
                                          AcwClientId clientId);
        #endregion KeyFrame

        #region Shape Recording

        /// <summary>
        /// Pauses the shapes used by the ShapeCreation UI, names
        /// need to be added to the manager global list even when
        /// in the START state. This is to ensure they are tagged
        /// to the programmer to add to a playback when the user
        /// finishes.
        /// </summary>
        /// <param name="shapeIds">Shape identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void PauseShapes(IEnumerable<int> shapeIds);

        /// <summary>
        /// Stops the shapes used by the ShapeCreation UI.
        /// </summary>
        /// <param name="shapeIds">Shape identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StopShapes(IEnumerable<int> shapeIds);

        /// <summary>
        /// Continues the shapes used by the ShapeCreation UI.
        /// </summary>
        /// <param name="shapeIds">Shape identifiers.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ContinueShapes(IEnumerable<int> shapeIds);

        /// <summary>
        /// Checks if a shape with the specified identifier already exists.
        /// </summary>
        /// <returns><c>true</c>, if the shape exists, <c>false</c> otherwise.</returns>
        /// <param name="shapeId">Shape identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesShapeExist(int shapeId);

        /// <summary>
        /// Gets the shape identifiers.
        /// </summary>
        /// <returns>The shape identifiers.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<int> GetShapeIds(AcwShapeType type);

        /// <summary>
        /// Sets the type of the key frame transition.
        /// </summary>
        /// <param name="token">The transaction token.</param>
        /// <param name="keyFrameShapeId">Key frame shape identifier.</param>
        /// <param name="keyFrameId">Key frame identifier.</param>
        /// <param name="transitionType">Transition type.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(EffectTransitionTypeIdentifier))]
        void SetKeyFrameTransitionType(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId, EffectTransitionTypeIdentifier transitionType);


        /// <summary>
        /// Returns the ordered list of shape fixture locations.
        /// </summary>
        /// <returns>Fixture Location.</returns>
        /// <param name="shapeId">Shape reference</param>
        /// <param name="includeSubFixtures">Return sub fixture locations when available</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanShapeNotFoundException))]
        IEnumerable<AcwFixtureLocation> GetShapeFixturesOrdered(int shapeId, bool includeSubFixtures);

        #endregion
    }
}
