/*
 * Service contract of the pixel mapper engine, with IPixelMapperEngineTalkback as its callback. On
 * top of IPixelMapperEngineFunctions and the keep-alive ping, it adds callback registration, claim
 * and release by owner device id, frame rendering, effect synchronisation, property setting,
 * performance counters, live effect ids and raw effect output bytes.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Menus.Property;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Acw.Dfe.PixelMapper
{
    [ServiceContract( CallbackContract = typeof( IPixelMapperEngineTalkback ) )]
    public interface IPixelMapperEngine : IPixelMapperEngineFunctions, IAcwServiceKeepAlive
    {
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetCallbackChannel( string ownerDeviceId );

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Claim( string ownerDeviceId );

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Release( string ownerDeviceId );

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Task RenderEffectFrameAsync( System.TimeSpan currentTime, bool outputFrame );

        [OperationContract]
        Task SynchroniseEffectAsync(AcwPixelMapEffectInformation effectInfo,
            IEnumerable<GroupInformation> groupInfo);
        
        [OperationContract]
        Task SynchroniseEffectInfoAsync(EffectInfo effectInfo);

        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List< AcwPixelMapperPerformanceEntry > GetEffectEnginePerformanceCounters();

        /// <summary>
        /// properties carries its values as object, so each runtime type sent must be a primitive
        /// or listed as a known type here; a new value type needs its own ServiceKnownType or the
        /// call fails to serialise. A missing effect can come back as its own fault type, apart
        /// from TitanException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPixelMapEffectNotFoundException))]
        [ServiceKnownType(typeof(PropertyDelta))]
        [ServiceKnownType(typeof(PixelMapperFontStyle))]
        [ServiceKnownType(typeof(GradientFillSpread))]
        [ServiceKnownType(typeof(EffectFillBehaviour))]
        Task SetEffectProperties(EffectPath itemPath, IEnumerable<KeyValuePair<string, object>> properties);

        [OperationContract]
        IEnumerable<int> GetLiveEffects();

        [OperationContract]
        byte[] GetEffectOutput(int effectId);
    }
}
