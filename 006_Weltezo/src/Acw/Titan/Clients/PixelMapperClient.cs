using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info;


namespace Weltezo.Acw.Titan.Clients
{
	/// <summary>
	/// A Service Client for PixelMapper.IPixelMapper.
	/// </summary>
	[DebuggerStepThrough]
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class PixelMapperClient : AcwSessionClientBase<
		IPixelMapper
	>, IPixelMapper, IAcwServiceKeepAlive
	{
		/// <summary>
		/// Constructs a new Service Client.
		/// </summary>
		public PixelMapperClient( Binding binding, EndpointAddress endpoint )
		{
			// Stored only; no connection is made until the first call goes through Channel.
			ChannelBinding = binding;
			Endpoint = endpoint;
		}

		/// <summary>
		/// Constructs a new Service Client.
		/// </summary>
		public PixelMapperClient() : base()
		{
		}

		/// <summary>
		/// Determines if effect engine performance counters are enabled.
		/// </summary>
		public virtual bool EffectEngineCountersEnabled
		{
			// Both accessors reach the host on every use; repeated reads each cost a round trip.
			get { return Channel.EffectEngineCountersEnabled; }
			set { Channel.EffectEngineCountersEnabled = value; }
		}

		/// <summary>
		/// The effect engine status.
		/// </summary>
		public virtual PixelMapperPerformanceInformation EffectEngineStatus
		{
			get { return Channel.EffectEngineStatus; }
		}

		/// <summary>
		/// Gets an effect by Id.
		/// </summary>
		public virtual AcwPixelMapEffectInformation GetEffect( int effectId )
		{
			// Each call goes straight to the host; nothing is cached on the client side.
			return Channel.GetEffect( effectId );
		}

		/// <summary>
		/// The bitmap output for the effect.
		/// </summary>
		public virtual AcwBitmap GetEffectOutput( int effectId )
		{
			return Channel.GetEffectOutput( effectId );
		}

		/// <summary>
		/// Does an effect already exist with this id.
		/// </summary>
		public virtual bool EffectExists( int id )
		{
			return Channel.EffectExists( id );
		}

		/// <summary>
		/// Create a new Effect, with no layers no items or aniomations.
		/// </summary>
		/// <returns>The new effect Id.</returns>
		public virtual int CreateEffect( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> groupIds )
		{
			// The token and programmer pair are forwarded unchanged, so any grouping of edits into
			// one transaction is decided by the caller and the host.
			return Channel.CreateEffect( token, programmerIds, groupIds );
		}

		/// <summary>
		/// Create a new MaskPixelMap Effect, with no layers no items or aniomations and using the given fixtures for the sensor mini mapper.
		/// </summary>
		/// <returns>The new effect Id.</returns>
		public virtual int CreateMaskPixelMapEffect( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> groupIds, List<int> fixtureIds )
		{
			return Channel.CreateMaskPixelMapEffect( token, programmerIds, groupIds, fixtureIds );
		}

		/// <summary>
		/// Delete an Effect.
		/// </summary>
		public virtual void DeleteEffect( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId )
		{
			// Layers, elements and animations are addressed by effect id, so after this call any
			// ids held for the deleted effect no longer refer to anything.
			Channel.DeleteEffect( token, programmerIds, effectId );
		}

		/// <summary>
		/// Add a Layer to an existing Effect.
		/// </summary>
		/// <returns>The Id of the new Layer.</returns>
		public virtual int AddEffectLayer( AcwTransactionToken token, int effectId )
		{
			// Unlike the other edit calls, this one takes no programmer pair.
			return Channel.AddEffectLayer( token, effectId );
		}

		/// <summary>
		/// Delete a layer from the specified Effect.
		/// </summary>
		/// <param name="effectId">The Id of the Effect to delete the layer from.</param>
		/// <param name="layerId">The Id of the Layer to delete.</param>
		public virtual void DeleteEffectLayer( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId )
		{
			Channel.DeleteEffectLayer( token, programmerIds, effectId, layerId );
		}

		/// <summary>
		/// Reorders the Layers within an Effect.
		/// </summary>
		/// <param name="effectId">The Id of the Effect to reorder.</param>
		/// <param name="layerId">The Id of the Layer to move.</param>
		/// <param name="moveUpOrder">
		/// If true the Layer is moved up the order (towards lower indices), otherwise it is moved down (towards the
		/// bottom of the Layer stack/towards higher indices).
		/// </param>
		public virtual void ReorderEffectLayer( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, bool moveUpOrder )
		{
			// Moving up means towards lower indices; the host decides what happens at either end
			// of the stack.
			Channel.ReorderEffectLayer( token, programmerIds, effectId, layerId, moveUpOrder );
		}

		/// <summary>
		/// Add an Element to an existing Layer.
		/// </summary>
		/// <returns>The Id of the new Element.</returns>
		public virtual int AddElement( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, EffectTypeIdentifier elementTypeId )
		{
			// The returned id is only meaningful together with the effect and layer ids used to
			// add it.
			return Channel.AddElement( token, programmerIds, effectId, layerId, elementTypeId );
		}

		/// <summary>
		/// Delete an Element from an existing Layer.
		/// </summary>
		/// <param name="effectId">The Effect Id.</param>
		/// <param name="layerId">The Layer Id.</param>
		/// <param name="elementId">The Element Id to remove.</param>
		public virtual void DeleteElement( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId )
		{
			Channel.DeleteElement( token, programmerIds, effectId, layerId, elementId );
		}

		/// <summary>
		/// Add an Animation to an existing Element.
		/// </summary>
		/// <returns>The Id of the new Animation.</returns>
		public virtual int AddAnimation(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, EffectTypeIdentifier animationTypeId )
		{
			return Channel.AddAnimation( token, programmerIds, effectId, layerId, elementId, animationTypeId );
		}

		/// <summary>
		/// Delete an Animation from an existing Element.
		/// </summary>
		/// <param name="effectId">The Effect Id.</param>
		/// <param name="layerId">The Layer Id.</param>
		/// <param name="elementId">The Element Id.</param>
		/// <param name="animationId">The Animation Id to remove.</param>
		public virtual void DeleteAnimation( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int layerId, int elementId, int animationId )
		{
			Channel.DeleteAnimation( token, programmerIds, effectId, layerId, elementId, animationId );
		}

		/// <summary>
		/// Add an Animation to an existing Effect
		/// </summary>
		/// <returns>The Id of the new Animation.</returns>
		public virtual int AddEffectAnimation( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, EffectTypeIdentifier animationTypeId )
		{
			return Channel.AddEffectAnimation( token, programmerIds, effectId, animationTypeId );
		}

		/// <summary>
		/// Delete an Animation from an existing Effect
		/// </summary>
		/// <param name="effectId">The Effect Id.</param>
		/// <param name="animationId">The Animation Id to remove.</param>
		public virtual void DeleteEffectAnimation( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int effectId, int animationId )
		{
			Channel.DeleteEffectAnimation( token, programmerIds, effectId, animationId );
		}

		/// <returns>The new Layer Id or -1 if the copy/move operation failed.</returns>
		public virtual int CopyMoveLayer( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, bool move )
		{
			// A return of -1 means the copy or move failed, so callers must check for it before
			// using the result as a layer id.
			return Channel.CopyMoveLayer( token, programmerIds, targetEffectId, targetLayerId, sourceEffectId, sourceLayerId, move );
		}

		/// <returns>The new Element Id or -1 if the copy/move operation failed.</returns>
		public virtual int CopyMoveElement( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int sourceEffectId, int sourceLayerId, int sourceElementId, bool move )
		{
			// As with layers, -1 signals failure and is not a usable element id.
			return Channel.CopyMoveElement( token, programmerIds, targetEffectId, targetLayerId, sourceEffectId, sourceLayerId, sourceElementId, move );
		}

		/// <returns>The new Element Id or -1 if the copy/move operation failed.</returns>
		public virtual int CopyMoveAnimation( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int targetEffectId, int targetLayerId, int targetElementId, int sourceEffectId, int sourceLayerId, int sourceElementId, int sourceAnimationId, bool move )
		{
			// The value returned is -1 on failure; otherwise callers should treat it as the new
			// animation's id within the target element.
			return Channel.CopyMoveAnimation( token, programmerIds, targetEffectId, targetLayerId, targetElementId, sourceEffectId, sourceLayerId, sourceElementId, sourceAnimationId, move );
		}
		/// <summary>
		/// Set the properties of an EffectLayerItem.
		/// </summary>
		/// <param name="itemPath">Path to the effect item item within the structure.</param>
		/// <param name="properties">A key/value pair of Property Name to Value. If the String is empty then all properties are reset to default.</param>
		public virtual void SetEffectProperty( AcwTransactionToken token, AcwProgrammerIdPair programmerIds, EffectPath itemPath, IEnumerable<KeyValuePair<string, object>> properties )
		{
			// Per the parameter note, an empty property name resets every property of the item to
			// its default.
			Channel.SetEffectProperty( token, programmerIds, itemPath, properties );
		}

		public virtual IEnumerable<int> GetLiveEffects()
		{
			// The sequence comes back from the host as a whole; enumerating it makes no further
			// remote calls.
			return Channel.GetLiveEffects();
		}

		public virtual Dictionary<int, List<int>> GetEffectFixtureControls( int effectId )
		{
			// Keyed by an int, each mapped to a list of ints, as returned by the host for this
			// effect.
			return Channel.GetEffectFixtureControls( effectId );
		}

		/// <summary>
		/// Called periodically to keep the client alive on the host side
		/// </summary>
		public virtual bool Ping()
		{
			// Must be called regularly; the host side uses it to keep this client's session alive.
			return Channel.Ping();
		}
	}
}
