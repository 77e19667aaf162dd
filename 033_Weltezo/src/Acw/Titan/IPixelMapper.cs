using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Items form a tree of effect, then layer, then element, then animation. Each operation
    /// addresses an item by the full chain of ids above it, so a layer or element id is only
    /// meaningful together with its effect id.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPixelMapper : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Gets a representation of the Pixel Map Effect in JSON format for the Mover.
        /// </summary>
		[OperationContract]
		[FaultContract(typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		AcwPixelMapEffectInformation GetEffect(int effectId);

        /// <summary>
        /// Get the output bitmap for the supplied effect
        /// </summary>
        /// <param name="effectId">Unique effect ID</param>
        /// <returns>The effect output bitmap</returns>
		[OperationContract]
		[FaultContract(typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		AcwBitmap GetEffectOutput(int effectId);

        /// <summary>
        /// Check if a given effect id currently exists
        /// </summary>
        /// <param name="id">The effect id</param>
        /// <returns>True if effect exists</returns>
		[OperationContract]
		[FaultContract(typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		bool EffectExists(int id);

        /// <summary>
        /// Creates a new pixel map effect and returns the new effect id
        /// </summary>
        /// <param name="token">The user transaction token</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="groupIds">List of group Ids to include in this effect</param>
		[OperationContract]
		[FaultContract(typeof (TitanException))]
		int CreateEffect(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> groupIds);

        /// <summary>
        /// Create a mask pixel map effect
        /// </summary>
        /// <param name="token">The user transaction token</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="groupIds">List of group Ids to include in this effect</param>
        /// <param name="fixtureIds">List of fixture Ids to include in this effect</param>
		[OperationContract]
		[FaultContract(typeof (TitanException))]
		int CreateMaskPixelMapEffect(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> groupIds, List<int> fixtureIds);

        /// <summary>
        /// Deletes an existing pixel map effect
        /// </summary>
        /// <param name="token">Change token for the delete operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		void DeleteEffect(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId);

        /// <summary>
        /// Inserts a new effect layer into an existing pixel map effect
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int AddEffectLayer(AcwTransactionToken token, int effectId);

        /// <summary>
        /// Delete an effect layer from an existing pixel map effect
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="layerId">Identifier of the layer to target</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		void DeleteEffectLayer(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId);

        /// <summary>
        /// Reorder an existing effect layer
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="layerId">Identifier of the layer to target</param>
        /// <param name="moveUpOrder">True to increase the layer order / false to decrease the layer order</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		void ReorderEffectLayer(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, bool moveUpOrder);

        /// <summary>
        /// Create a new pixel map effect element
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="layerId">Identifier of the target layer</param>
        /// <param name="elementTypeId">Element Type Identifier to create</param>
        /// <returns>Unique Identifier of Created element</returns>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int AddElement(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, EffectTypeIdentifier elementTypeId);

        /// <summary>
        /// Deletes an existing pixel map effect element
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="layerId">Identifier of the target layer</param>
        /// <param name="elementId">Identifier of the target element</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		void DeleteElement(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId);

        /// <summary>
        /// Create a new pixel map effect animation
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="layerId">Identifier of the target layer</param>
        /// <param name="elementId">Identifier of the target element</param>
        /// <param name="animationTypeId">Animation type Identifier to create</param>
        /// <returns>Unique Identifier of Created animation</returns>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int AddAnimation(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, EffectTypeIdentifier animationTypeId);

        /// <summary>
        /// Deletes an existing pixel map effect animation
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="layerId">Identifier of the target layer</param>
        /// <param name="elementId">Identifier of the target element</param>
        /// <param name="animationId">Identifier of the target animation</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		void DeleteAnimation(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, int animationId);

        /// <summary>
        /// Create a new pixel map effect animation
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="animationTypeId">Animation type Identifier to create</param>
        /// <returns>Unique Identifier of Created animation</returns>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int AddEffectAnimation(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, EffectTypeIdentifier animationTypeId);

        /// <summary>
        /// Deletes an existing pixel map effect animation
        /// </summary>
        /// <param name="token">Change token for the effect operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="effectId">Identifier of the target effect</param>
        /// <param name="animationId">Identifier of the target animation</param>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		void DeleteEffectAnimation(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int animationId);

        /// <summary>
        /// Copies (or moves) the source layer to the specified target location or appended to target effect (if layer Id = 0), and create a new Layer Id for the target
        /// </summary>
        /// <param name="token">The change token to associate with this operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="targetEffectId">The target effect id</param>
        /// <param name="targetLayerId">The target layer id. If this is 0 then the layer will be appended to the target effect, otherwise it will be inserted in the location of this id</param>
        /// <param name="sourceEffectId">The source effect id to copy the layer from</param>
        /// <param name="sourceLayerId">The source layer id to copy</param>
        /// <param name="move">Flag that specifies if this operation should move (true) or copy (false)</param>
        /// <returns>The Id of the new layer on the target effect</returns>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int CopyMoveLayer(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, bool move);

        /// <summary>
        /// Copies (or moves) the source element to the specified target location or appended to target layer (if element Id = 0), and create a new Element Id for the target
        /// </summary>
        /// <param name="token">The change token to associate with this operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="targetEffectId">The target effect id</param>
        /// <param name="targetLayerId">The target layer id</param>
        /// <param name="sourceEffectId">The source effect id to copy the element from</param>
        /// <param name="sourceLayerId">The source layer id</param>
        /// <param name="sourceElementId">The source element id</param>
        /// <param name="move">Flag that specifies if this operation should move (true) or copy (false)</param>
        /// <returns>The Id of the new element on the target layer</returns>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int CopyMoveElement(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, int sourceElementId, bool move);

        /// <summary>
        /// Copies (or moves) the source animation to the target location, and create a new Animation Id for the target
        /// </summary>
        /// <param name="token">The change token to associate with this operation</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="targetEffectId">The target effect id</param>
        /// <param name="targetLayerId">The target layer id</param>
        /// <param name="targetElementId">The target element id</param>
        /// <param name="sourceEffectId">The source effect id to copy the source animation from</param>
        /// <param name="sourceLayerId">The source layer id</param>
        /// <param name="sourceElementId">The source element id</param>
        /// <param name="sourceAnimationId">The source animation id to copy</param>
        /// <param name="move">Flag that specifies if this operation should move (true) or copy (false)</param>
        /// <returns>The Id of the new animation on the target element</returns>
		[OperationContract]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
		int CopyMoveAnimation(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int targetElementId, int sourceEffectId, int sourceLayerId, int sourceElementId, int sourceAnimationId, bool move);

        /// <summary>
        /// Sets the specified properties for the specified effect item.
        /// </summary>
        /// <param name="token">The token to associate with this operation.</param>
        /// <param name="programmerIds">The programmer id pair to use for this operation</param>
        /// <param name="itemPath">An Effect Path specifying the target item to set the properties for</param>
        /// <param name="properties">A collection of properties and their new values</param>
        /// <param name="properties">The Key of this collection is the property id as defined in the PixelMapper server,
        /// the Value of this collection is the required value for the target property type.</param>
		[OperationContract(Name = "SetMultipleEffectItemProperties")]
		[FaultContract (typeof (TitanException))]
		[FaultContract (typeof (TitanPixelMapEffectNotFoundException))]
	    [ServiceKnownType(typeof(PropertyDelta))]
	    [ServiceKnownType(typeof(PixelMapperFontStyle))]
	    [ServiceKnownType(typeof(GradientFillSpread))]
	    [ServiceKnownType(typeof(EffectFillBehaviour))]
		void SetEffectProperty(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, EffectPath itemPath, IEnumerable<KeyValuePair<string,object>> properties);

        /// <summary>
        /// Gets a list of the all the live effect ids that are currently mapped to the DMX Universes/Titan Buses
        /// </summary>
        [OperationContract]
        [FaultContract (typeof (TitanException))]
        IEnumerable<int> GetLiveEffects();

        /// <summary>
        /// Gets all the fixture ids that are associated with the specified live effect Id and the mapped control ids of the paths the pixels on the fixtures occupy
        /// </summary>
        /// <param name="effectId">The Effect Id of the live effect to get the associated fixture Ids for</param>
	    /// <returns>
	    /// Key = Fixture Id
	    /// Value = A list of control Ids, one for each pixel which will be in the range 0-15
	    /// NOTE: This list may contain entries which have an Id of int.MinValue which identifies a pixel that is un-patched or not contributing to output
	    /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanPixelMapEffectNotFoundException))]
        [FaultContract (typeof (TitanException))]
	    Dictionary<int, List<int>> GetEffectFixtureControls(int effectId);

        /// <summary>
        /// Gets or sets whether the pixel map service calculates and keeps performance-related counters.
        /// </summary>
        bool EffectEngineCountersEnabled
        {
            // Get and set are two separate operations, each with its own action, which is why each
            // accessor carries its own attributes. Removing them from one accessor drops only that
            // operation from the contract.
            [OperationContract]
            [FaultContract(typeof (TitanException))]
            [FaultContract(typeof(System.NotImplementedException))]
            get;
            // Unlike the other changes in this contract, this setter takes no transaction token.
            [OperationContract]
            [FaultContract(typeof (TitanException))]
            [FaultContract(typeof(System.NotImplementedException))]
            set;
        }

        /// <summary>
        /// Gets effect engine performance figures
        /// </summary>
        PixelMapperPerformanceInformation EffectEngineStatus
        {
            // Only TitanException is a declared fault on this getter. A NotImplementedException
            // raised here does not arrive at the client as a typed
            // FaultException<NotImplementedException>.
            [OperationContract]
            [FaultContract(typeof (TitanException))]
            get;
        }
    }
}
