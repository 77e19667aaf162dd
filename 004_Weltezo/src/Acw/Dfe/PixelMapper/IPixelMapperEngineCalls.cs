/*
 * Defines a duplex WCF contract: clients call the operations of IPixelMapperEngineFunctions, and
 * the service can call back into the client through IPixelMapperEngineTalkback on the same
 * channel. Every operation declares TitanException as a fault contract, so a service error of that
 * type reaches the caller as a typed FaultException instead of a generic fault. All operations but
 * Reset return Task and can be awaited.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Weltezo.Acw.Dfe.PixelMapper
{
	/// <summary>
	/// Because of CallbackContract, a binding that supports duplex communication is needed, and
	/// each client must supply a talkback implementation, for example through an InstanceContext.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IPixelMapperEngineTalkback))]
	public interface IPixelMapperEngineFunctions
    {
        [OperationContract, FaultContract(typeof(TitanException))]
        Task DeleteUnusedGroups(IEnumerable<int> groupIds);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task UpdateGroups(IEnumerable<GroupInformation> groupsInfo);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task UpdateGroupFixtureContamination(GroupInformation groupId, int fixtureId);

        /// <summary>
        /// Reset returns void but is not marked IsOneWay, so it is still request-reply and the
        /// caller waits for the service to answer.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        void Reset();

        [OperationContract, FaultContract(typeof(TitanException))]
        Task BindMasterEffect(int masterEffectId);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task UpdateEffect(int effectIdToUpdate, int effectIdToGetInfoFrom);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task<IEnumerable<int>> DeleteEffects(IEnumerable<int> effectId);

        /// <summary>
        /// One call applies the same priority, levels, timings, output stream and random seed to
        /// every id in the sequence.
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        Task FireEffects(IEnumerable<int> effectId, int priority, float playbackLevel,
                         float cueLevel, TimeSpan time, TimeSpan delay, AcwOutputStream outputStream,
                         int randomSeed, TimeSpan fireTime);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task StopEffects(IEnumerable<IdToStream> effects);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task FadeOutEffects(IEnumerable<IdToStream> effectIds, TimeSpan fadeOutTime, TimeSpan delayOutTime, bool scaleTimes);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task SetEffectPlaybackLevels(IEnumerable<int> effectIds, float level, AcwOutputStream outputStream);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task SetEffectCueLevelsWithTimes(IEnumerable<int> effectIds, float level, TimeSpan fadeInTime, TimeSpan fadeOutTime, TimeSpan delayTime, bool scaleTimes, AcwOutputStream outputStream);

        [OperationContract, FaultContract(typeof(TitanException))]
        Task SetEffectSpeed(IEnumerable<int> effectIds, EffectSpeedSource speedSource, float speed, float masterBpm);
		
        [OperationContract, FaultContract(typeof(TitanException))]
        Task EnableEffectEngineCounters(bool enabled);
    }

	/// <summary>
	/// The client implements this interface, and the service calls it.
	/// </summary>
	[ServiceContract]
    public interface IPixelMapperEngineTalkback
    {
        [OperationContract, FaultContract(typeof(TitanException))]
        byte[] GetScribbleIcon(int id);
    }
}
