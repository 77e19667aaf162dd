/*
 * Client-side proxy for the shape library service. ShapeLibraryClient implements IShapeLibrary and
 * IAcwServiceKeepAlive by passing each argument unchanged to the Channel inherited from
 * AcwSessionClientBase<IShapeLibrary> and returning whatever Channel returns, with no validation,
 * caching or conversion of its own. The constructor with arguments only stores the binding and
 * endpoint on the base class, and the parameterless one leaves both for the caller to set. Its
 * CallbackBehavior uses ConcurrencyMode.Multiple with UseSynchronizationContext false, so WCF may
 * run callbacks on several threads at once and does not marshal them to a UI synchronization
 * context. DebuggerStepThrough makes the debugger step over these forwarders.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Shapes;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using Weltezo.Titan.Controllers;
    
    /// <summary>
    /// A client class for communicating with the ShapeLibrary service.
    /// </summary>
    [DebuggerStepThrough]
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class ShapeLibraryClient : AcwSessionClientBase<IShapeLibrary>, IShapeLibrary, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Constructs a new ShapeLibraryClient object.
        /// </summary>
        /// <param name="binding">The binding to use.</param>
        /// <param name="endpoint">The endpoint of the service.</param>
        public ShapeLibraryClient(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint)
        {
            // The binding and endpoint are stored here and not used. Nothing in the constructor
            // opens or touches Channel.
            ChannelBinding = binding;
            Endpoint = endpoint;
        }
        
        /// <summary>
        /// Constructs a new ShapeLibraryClient object.
        /// </summary>
        public ShapeLibraryClient()
        {
            // Empty.
        }
        
        /// <summary>
        /// Each read goes through Channel, so reading the property twice makes two service calls.
        /// Keep the list in a local when it is needed more than once.
        /// </summary>
        public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation> Shapes
        {
            get
            {
                return Channel.Shapes;
            }
        }
        
        /// <summary>
        /// Like Shapes, this property stores no value, and every read goes through Channel again.
        /// </summary>
        public virtual bool LTPBehaviourEnabled
        {
            get
            {
                return Channel.LTPBehaviourEnabled;
            }
        }

        /// <summary>
        /// The group mask is passed through untouched, and the returned list is whatever the
        /// service sends back.
        /// </summary>
        public virtual System.Collections.Generic.List<AvailableShapeInformation> GetAvailableShapes(AcwRecordMask group)
        {
            return Channel.GetAvailableShapes(group);
        }
        
        /// <summary>
        /// The fixture sequence is not enumerated here; it is handed to Channel as it is, so any
        /// deferred query in it runs during that call.
        /// </summary>
        public virtual System.Collections.Generic.List<AvailableShapeInformation> GetAvailableShapesForFixtures(System.Collections.Generic.IEnumerable<int> fixtures, AcwRecordMask group)
        {
            return Channel.GetAvailableShapesForFixtures(fixtures, group);
        }
        
        /// <summary>
        /// No check is made that shapeId exists. DoesShapeExist is the separate call for that.
        /// </summary>
        public virtual Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation GetShapeInfo(int shapeId)
        {
            return Channel.GetShapeInfo(shapeId);
        }
        
        /// <summary>
        /// The result is typed as IEnumerable even though Shapes and GetRunningShapes return List.
        /// Callers must not assume a concrete collection type.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation> GetShapeInfoList(System.Collections.Generic.IEnumerable<int> shapeIds)
        {
            return Channel.GetShapeInfoList(shapeIds);
        }
        
        /// <summary>
        /// This method takes exactly the same arguments as
        /// SetShapePropertyValueAndClearFixtureProperty. The caller picks one, and this client adds
        /// no logic that chooses between them.
        /// </summary>
        public virtual void SetShapePropertyValue(AcwTransactionToken token, int shapeId, TitanProperty<ShapeProperties> value)
        {
            Channel.SetShapePropertyValue(token, shapeId, value);
        }
        
        public virtual void SetShapePropertyValueAndClearFixtureProperty(AcwTransactionToken token, int shapeId, TitanProperty<ShapeProperties> value)
        {
            Channel.SetShapePropertyValueAndClearFixtureProperty(token, shapeId, value);
        }
        
        /// <summary>
        /// The fixture ids and the property value go through together, in one call for the whole
        /// set rather than one call per fixture.
        /// </summary>
        public virtual void SetShapeFixturePropertyValue(AcwTransactionToken token, int shapeId, System.Collections.Generic.IEnumerable<int> fixtureIds, TitanProperty<AcwShapeFixtureProperty> value)
        {
            Channel.SetShapeFixturePropertyValue(token, shapeId, fixtureIds, value);
        }
        
        public virtual void SetShapeDirection(AcwTransactionToken token, int shapeId, string directionTypeId)
        {
            Channel.SetShapeDirection(token, shapeId, directionTypeId);
        }

        /// <summary>
        /// Properties are name/value pairs typed as object, so the client does not check their
        /// types; whatever is passed goes to Channel.
        /// </summary>
        public virtual void SetProperty(AcwTransactionToken token, Weltezo.Titan.PixelMapper.Info.EffectPath itemPath, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> properties)
        {
            Channel.SetProperty(token, itemPath, properties);
        }
        
        public virtual System.Collections.Generic.IEnumerable<ShapeFixtureInformation> GetShapeFixturesInfo(int shapeId)
        {
            return Channel.GetShapeFixturesInfo(shapeId);
        }
        
        /// <summary>
        /// The int returned by the service is handed back unchanged, and the client keeps no record
        /// of created shapes.
        /// </summary>
        public virtual int CreateShape(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwFixtureLocation> fixtures, System.Collections.Generic.IEnumerable<int> groupIds, SelectionPattern pattern, string shapeType, AcwRunShapeOnSubFixtures runOnSubFixtures)
        {
            return Channel.CreateShape(token, programmerIds, fixtures, groupIds, pattern, shapeType, runOnSubFixtures);
        }
        
        /// <summary>
        /// Unlike CreateShape, this takes no shape type string but adds a record mask. The argument
        /// order also differs: runOnSubFixtures comes before mask.
        /// </summary>
        public virtual int CreateMaskShape(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwFixtureLocation> fixtures, System.Collections.Generic.IEnumerable<int> groupIds, SelectionPattern pattern, AcwRunShapeOnSubFixtures runOnSubFixtures, AcwRecordMask mask)
        {
            return Channel.CreateMaskShape(token, programmerIds, fixtures, groupIds, pattern, runOnSubFixtures, mask);
        }
        
        /// <summary>
        /// The client id is passed alongside the transaction token and the shape id.
        /// </summary>
        public virtual void DeleteShape(AcwTransactionToken token, int shapeId, AcwClientId clientId)
        {
            Channel.DeleteShape(token, shapeId, clientId);
        }

        public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation> GetRunningShapes(AcwShapeSource source, AcwOutputStream stream)
        {
            return Channel.GetRunningShapes(source, stream);
        }
        
        /// <summary>
        /// The order of the given locations is passed through as it is. The client neither sorts
        /// nor removes duplicates.
        /// </summary>
        public virtual void UpdateShapeFixturePositions(AcwTransactionToken token, int shapeId, System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwFixtureLocation> fixtureOrderPosition)
        {
            Channel.UpdateShapeFixturePositions(token, shapeId, fixtureOrderPosition);
        }
        
        public virtual void AddShapeFixtures(AcwTransactionToken token, int shapeId, System.Collections.Generic.IEnumerable<int> fixtureIds)
        {
            // AddShapeFixtures accepts any IEnumerable<int>, while RemoveShapeFixtures below
            // requires a List<int>. The removal call therefore needs a materialised list.
            Channel.AddShapeFixtures(token, shapeId, fixtureIds);
        }
        
        public virtual void RemoveShapeFixtures(AcwTransactionToken token, int shapeId, System.Collections.Generic.List<int> fixtureIds)
        {
            // The parameter type is List<int>, not IEnumerable<int>. A LINQ query must be turned
            // into a list, for example with ToList, before it is passed.
            Channel.RemoveShapeFixtures(token, shapeId, fixtureIds);
        }
        
        /// <summary>
        /// The group ids go through as one sequence in a single call.
        /// </summary>
        public virtual void BreakShapeGroupReference(AcwTransactionToken token, int shapeId, System.Collections.Generic.IEnumerable<int> groupIds)
        {
            Channel.BreakShapeGroupReference(token, shapeId, groupIds);
        }
        
        public virtual void AddShapeGroups(AcwTransactionToken token, int shapeId, System.Collections.Generic.IEnumerable<int> groupIds)
        {
            Channel.AddShapeGroups(token, shapeId, groupIds);
        }
        
        public virtual void RemoveShapeGroups(AcwTransactionToken token, int shapeId, System.Collections.Generic.IEnumerable<int> groupIds)
        {
            Channel.RemoveShapeGroups(token, shapeId, groupIds);
        }
        
        /// <summary>
        /// Note the argument order: fixtureId comes first, then shapeId, which is the reverse of
        /// GetFixtureShapeControls' neighbours that lead with shapeId elsewhere.
        /// </summary>
        public virtual bool IsFixtureInShape(int fixtureId, int shapeId)
        {
            return Channel.IsFixtureInShape(fixtureId, shapeId);
        }

        public virtual void SetShapePropertyOff(AcwTransactionToken token, int shapeId, AcwShapeTaggedProperty shapeProperty)
        {
            Channel.SetShapePropertyOff(token, shapeId, shapeProperty);
        }
        
        public virtual void SetShapePropertyOn(AcwTransactionToken token, int shapeId, AcwShapeTaggedProperty shapeProperty)
        {
            Channel.SetShapePropertyOn(token, shapeId, shapeProperty);
        }

        public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Shapes.AcwShapeEffectInformation> GetShapesOnFixture(int fixtureId)
        {
            return Channel.GetShapesOnFixture(fixtureId);
        }
        
        /// <summary>
        /// Here fixtureId comes before shapeId, as it does in IsFixtureInShape.
        /// </summary>
        public virtual System.Collections.Generic.List<int> GetFixtureShapeControls(int fixtureId, int shapeId)
        {
            return Channel.GetFixtureShapeControls(fixtureId, shapeId);
        }
        
        public virtual int CreateSuperShape(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmer)
        {
            // The returned int comes from the service unchanged. AddLayer takes a value as
            // superId.
            return Channel.CreateSuperShape(token, programmer);
        }
        
        public virtual int AddLayer(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmer, int superId)
        {
            return Channel.AddLayer(token, programmer, superId);
        }
        
        /// <summary>
        /// This call and FinishKeyFrameShapeRecord take no transaction token, unlike RecordKeyFrame
        /// and DeleteKeyFrame.
        /// </summary>
        public virtual void StartKeyFrameShapeRecord(Weltezo.Acw.AcwProgrammerIdPair programmer, Weltezo.Acw.AcwProgrammerIdPair keyFrameProgrammer, AcwClientId clientId, AcwOutputStream stream)
        {
            Channel.StartKeyFrameShapeRecord(programmer, keyFrameProgrammer, clientId, stream);
        }
        
        public virtual void FinishKeyFrameShapeRecord(int keyFrameShapeId, Weltezo.Acw.AcwProgrammerIdPair keyFrameShapeProgrammer, Weltezo.Acw.AcwProgrammerIdPair standardProgrammer, AcwClientId clientId)
        {
            Channel.FinishKeyFrameShapeRecord(keyFrameShapeId, keyFrameShapeProgrammer, standardProgrammer, clientId);
        }
        
        /// <summary>
        /// The record mode, overwrite mode, key frame id and group ids all go through unchanged,
        /// and the int result is the service's.
        /// </summary>
        public virtual int RecordKeyFrame(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmer, int keyFrameShapeId, AcwRecordMode mode, AcwOverwriteMode overwriteMode, int keyFrameId, System.Collections.Generic.IEnumerable<int> groupIds)
        {
            return Channel.RecordKeyFrame(token, programmer, keyFrameShapeId, mode, overwriteMode, keyFrameId, groupIds);
        }
        
        /// <summary>
        /// The selected fixtures must be supplied as a List, not just any sequence.
        /// </summary>
        public virtual int RecordQuickBuildKeyFrame(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmer, int keyFrameShapeId, int sourcePlaybackId, int sourceCueId, System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> selectedFixtures)
        {
            return Channel.RecordQuickBuildKeyFrame(token, programmer, keyFrameShapeId, sourcePlaybackId, sourceCueId, selectedFixtures);
        }
        
        public virtual void DeleteKeyFrame(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId)
        {
            Channel.DeleteKeyFrame(token, keyFrameShapeId, keyFrameId);
        }
        
        /// <summary>
        /// No transaction token is passed here, only the shape, programmer and client ids.
        /// </summary>
        public virtual void AddShapeFixturesToProgrammer(int shapeId, Weltezo.Acw.AcwProgrammerIdPair programmer, AcwClientId clientId)
        {
            Channel.AddShapeFixturesToProgrammer(shapeId, programmer, clientId);
        }

        /// <summary>
        /// PauseShapes, StopShapes and ContinueShapes each send the whole id sequence in one call
        /// and take no transaction token.
        /// </summary>
        public virtual void PauseShapes(System.Collections.Generic.IEnumerable<int> shapeIds)
        {
            Channel.PauseShapes(shapeIds);
        }
        
        public virtual void StopShapes(System.Collections.Generic.IEnumerable<int> shapeIds)
        {
            Channel.StopShapes(shapeIds);
        }
        
        public virtual void ContinueShapes(System.Collections.Generic.IEnumerable<int> shapeIds)
        {
            Channel.ContinueShapes(shapeIds);
        }
        
        /// <summary>
        /// This is a separate service call. The answer can change before a later call that uses the
        /// same id.
        /// </summary>
        public virtual bool DoesShapeExist(int shapeId)
        {
            return Channel.DoesShapeExist(shapeId);
        }

        /// <summary>
        /// The type filter is applied by the service, and the ids come back as a plain sequence.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<int> GetShapeIds(AcwShapeType type)
        {
            return Channel.GetShapeIds(type);
        }
        
        public virtual void SetKeyFrameTransitionType(AcwTransactionToken token, int keyFrameShapeId, int keyFrameId, Weltezo.Titan.PixelMapper.Info.EffectTransitionTypeIdentifier transitionType)
        {
            Channel.SetKeyFrameTransitionType(token, keyFrameShapeId, keyFrameId, transitionType);
        }
        
        /// <summary>
        /// includeSubFixtures is passed straight through, and ordering comes from the service.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwFixtureLocation> GetShapeFixturesOrdered(int shapeId, bool includeSubFixtures)
        {
            return Channel.GetShapeFixturesOrdered(shapeId, includeSubFixtures);
        }
        
        /// <summary>
        /// Checks if client is still connected to the server.
        /// </summary>
        /// <returns>True if connected.</returns>
        public virtual bool Ping()
        {
            // Channel is cast to IAcwServiceKeepAlive. If the channel object does not implement
            // that interface, the cast throws InvalidCastException instead of returning false.
            return ((IAcwServiceKeepAlive)Channel).Ping();
        }
        
        /// <summary>
        /// Get the group bitmask which is present on all the selected fixtures
        /// </summary>
        public AcwRecordMask GetAvailableShapeGroupsForFixtures(System.Collections.Generic.IEnumerable<int> selection)
        {
            // Unlike every other forwarding member here, this method is not virtual, so a subclass
            // cannot override it.
            return Channel.GetAvailableShapeGroupsForFixtures(selection);
        }
    }
}
