/*
 * Client proxy over a duplex service channel that drives a pixel-mapping effect engine. Each
 * method hands its arguments to the channel from AcwDuplexClientBase and returns what the channel
 * returns, with no logic of its own. The constructor wraps the caller's talkback object in an
 * InstanceContext, so calls the service makes back to this client arrive on that object. Some
 * members reach the channel through a cast to IPixelMapperEngineFunctions, and the rest go through
 * the channel's own type. Task-returning members hand back the channel's task unawaited, so
 * completion and faults reach the caller through that task.
 */
namespace Weltezo.Acw.Dfe.PixelMapper
{
	using Weltezo.Acw.Titan;
	using Weltezo.Acw.Titan.PixelMapper;
	using Weltezo.Titan.PixelMapper.Info;
	using System.Runtime.CompilerServices;
	using System.ServiceModel;
	using System.Threading.Tasks;
	using System.Collections.Generic;
	using System;
	
	
	/// <summary>
	/// Debuggers step over these one-line forwarding methods instead of into them.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	public class PixelMapperEngineClient : AcwDuplexClientBase<IPixelMapperEngine>, IPixelMapperEngine, IPixelMapperEngineFunctions, IAcwServiceKeepAlive
	{
		
		/// <summary>
		/// The talkback object becomes the callback target for this connection;
		/// endpointConfigurationName and address pass unchanged to the base class, which builds the
		/// channel.
		/// </summary>
		public PixelMapperEngineClient(IPixelMapperEngineTalkback talkback, string endpointConfigurationName, string address) : 
				base(new System.ServiceModel.InstanceContext(talkback), endpointConfigurationName, address)
		{
		}
		
		/// <summary>
		/// The void members give the caller no task to observe, so anything the channel call throws
		/// comes straight out of the method.
		/// </summary>
		public virtual void SetCallbackChannel(string ownerDeviceId)
		{
			base.Channel.SetCallbackChannel(ownerDeviceId);
		}
		
		public virtual void Claim(string ownerDeviceId)
		{
			base.Channel.Claim(ownerDeviceId);
		}
		
		public virtual void Release(string ownerDeviceId)
		{
			base.Channel.Release(ownerDeviceId);
		}
		
		/// <summary>
		/// Returned without await, so this method finishes as soon as the channel hands back its
		/// task.
		/// </summary>
		public virtual System.Threading.Tasks.Task RenderEffectFrameAsync(System.TimeSpan currentTime, bool outputFrame)
		{
			return base.Channel.RenderEffectFrameAsync(currentTime, outputFrame);
		}
		
		public virtual System.Threading.Tasks.Task SynchroniseEffectAsync(AcwPixelMapEffectInformation effectInfo, System.Collections.Generic.IEnumerable<GroupInformation> groupInfo)
		{
			return base.Channel.SynchroniseEffectAsync(effectInfo, groupInfo);
		}
		
		public virtual System.Threading.Tasks.Task SynchroniseEffectInfoAsync(Weltezo.Titan.PixelMapper.Info.EffectInfo effectInfo)
		{
			return base.Channel.SynchroniseEffectInfoAsync(effectInfo);
		}
		
		public virtual System.Collections.Generic.List<AcwPixelMapperPerformanceEntry> GetEffectEnginePerformanceCounters()
		{
			return base.Channel.GetEffectEnginePerformanceCounters();
		}
		
		public virtual System.Threading.Tasks.Task DeleteUnusedGroups(System.Collections.Generic.IEnumerable<int> groupIds)
		{
			// The explicit cast selects the IPixelMapperEngineFunctions member; if the channel
			// object did not implement that interface, the cast would throw InvalidCastException
			// before any call went out. The members below repeat the same cast pattern.
			return ((IPixelMapperEngineFunctions)(base.Channel)).DeleteUnusedGroups(groupIds);
		}
		
		public virtual System.Threading.Tasks.Task UpdateGroups(System.Collections.Generic.IEnumerable<GroupInformation> groupsInfo)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).UpdateGroups(groupsInfo);
		}
		
		public virtual System.Threading.Tasks.Task UpdateGroupFixtureContamination(GroupInformation groupId, int fixtureId)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).UpdateGroupFixtureContamination(groupId, fixtureId);
		}
		
		/// <summary>
		/// Of the cast members this is the only one with no task to return, so it runs as a plain
		/// synchronous call.
		/// </summary>
		public virtual void Reset()
		{
			((IPixelMapperEngineFunctions)(base.Channel)).Reset();
		}
		
		public virtual System.Threading.Tasks.Task BindMasterEffect(int masterEffectId)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).BindMasterEffect(masterEffectId);
		}
		
		public virtual System.Threading.Tasks.Task UpdateEffect(int effectIdToUpdate, int effectIdToGetInfoFrom)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).UpdateEffect(effectIdToUpdate, effectIdToGetInfoFrom);
		}
		
		/// <summary>
		/// The only cast member whose task carries a result: the sequence of ints the service
		/// reports back.
		/// </summary>
		public virtual System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<int>> DeleteEffects(System.Collections.Generic.IEnumerable<int> effectId)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).DeleteEffects(effectId);
		}
		
		/// <summary>
		/// All nine arguments pass through in the order received; the compiler would not catch a
		/// swap among the TimeSpan arguments time, delay and fireTime.
		/// </summary>
		public virtual System.Threading.Tasks.Task FireEffects(System.Collections.Generic.IEnumerable<int> effectIds, int priority, float playbackLevel, float cueLevel, System.TimeSpan time, System.TimeSpan delay, AcwOutputStream outputStream, int randomSeed, System.TimeSpan fireTime)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).FireEffects(effectIds, priority, playbackLevel, cueLevel, time, delay, outputStream, randomSeed, fireTime);
		}
		
		public virtual System.Threading.Tasks.Task StopEffects(System.Collections.Generic.IEnumerable<IdToStream> effects)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).StopEffects(effects);
		}
		
		public virtual System.Threading.Tasks.Task FadeOutEffects(System.Collections.Generic.IEnumerable<IdToStream> effectIds, System.TimeSpan fadeOutTime, System.TimeSpan delayOutTime, bool scaleTimes)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).FadeOutEffects(effectIds, fadeOutTime, delayOutTime, scaleTimes);
		}
		
		public virtual System.Threading.Tasks.Task SetEffectPlaybackLevels(System.Collections.Generic.IEnumerable<int> effectIds, float level, AcwOutputStream outputStream)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).SetEffectPlaybackLevels(effectIds, level, outputStream);
		}
		
		public virtual System.Threading.Tasks.Task SetEffectCueLevelsWithTimes(System.Collections.Generic.IEnumerable<int> effectIds, float level, System.TimeSpan fadeInTime, System.TimeSpan fadeOutTime, System.TimeSpan delayTime, bool scaleTimes, AcwOutputStream outputStream)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).SetEffectCueLevelsWithTimes(effectIds, level, fadeInTime, fadeOutTime, delayTime, scaleTimes, outputStream);
		}
		
		public virtual System.Threading.Tasks.Task SetEffectSpeed(System.Collections.Generic.IEnumerable<int> effectIds, EffectSpeedSource speedSource, float speed, float masterBpm)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).SetEffectSpeed(effectIds, speedSource, speed, masterBpm);
		}
		
		public virtual System.Threading.Tasks.Task EnableEffectEngineCounters(bool enabled)
		{
			return ((IPixelMapperEngineFunctions)(base.Channel)).EnableEffectEngineCounters(enabled);
		}
		
		/// <summary>
		/// Unlike the members above, this member and the next two are not virtual, so a subclass
		/// cannot override them.
		/// </summary>
		public System.Threading.Tasks.Task SetEffectProperties(EffectPath itemPath, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> properties)
		{
			return base.Channel.SetEffectProperties(itemPath, properties);
		}
		
		public System.Collections.Generic.IEnumerable<int> GetLiveEffects()
		{
			return base.Channel.GetLiveEffects();
		}
		
		public byte[] GetEffectOutput(int effectId)
		{
			return base.Channel.GetEffectOutput(effectId);
		}
		
		/// <summary>
		/// Keep-alive check that returns whatever bool the service's Ping reports; a failing
		/// channel call propagates its exception rather than yielding false.
		/// </summary>
		public virtual bool Ping()
		{
			return base.Channel.Ping();
		}
	}
}
