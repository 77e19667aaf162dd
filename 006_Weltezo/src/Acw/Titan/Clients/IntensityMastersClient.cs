/*
 * Forwards intensity-master operations to the remote service through base.Channel, with one
 * channel call per member and arguments and results passed through. Some writes take an
 * AcwTransactionToken and others take an AcwClientId. The class adds no validation or caching, so
 * range and id checks are left to the service. GetMasterLevel is the only member that alters a
 * value, converting the channel's result to float.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Maths;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Callback settings allow concurrent delivery without a synchronization context. The class
    /// keeps no mutable fields of its own, so concurrent use depends only on the underlying
    /// channel.
    /// </summary>
    [DebuggerStepThrough()]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class IntensityMastersClient : AcwSessionClientBase<IIntensityMasters>, IIntensityMasters, IAcwServiceKeepAlive
    {

        /// <summary>
        /// Only records the binding and endpoint on the inherited properties.
        /// </summary>
        public IntensityMastersClient(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public IntensityMastersClient()
            : base()
        {
        }

        #region IIntensityMasters Members

        /// <summary>
        /// GetMaster and FlashMaster take a parameter named titanId, while most other members take
        /// masterId. The wrapper passes either number through and never converts between them.
        /// </summary>
        public virtual MasterInformation GetMaster(int titanId)
        {
            return base.Channel.GetMaster(titanId);
        }

        /// <summary>
        /// If the contract returns a double, the explicit float cast narrows it, so precision
        /// beyond about seven significant digits is lost before the caller sees the level.
        /// </summary>
        public virtual float GetMasterLevel(int masterId)
        {
            return (float)base.Channel.GetMasterLevel(masterId);
        }

        /// <summary>
        /// The level is a LevelAdjust rather than a plain number, and the service's bool result is
        /// returned unchanged for the caller to act on.
        /// </summary>
        public virtual bool SetMasterLevel(Weltezo.Acw.Titan.AcwClientId clientId, int masterId, Weltezo.Menus.Maths.LevelAdjust level)
        {
            return base.Channel.SetMasterLevel(clientId, masterId, level);
        }

        public virtual void FlashMaster(int titanId, bool flashIn, bool active, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            base.Channel.FlashMaster(titanId, flashIn, active, clientId);
        }

        public virtual void SetMasterLegend(Weltezo.Acw.AcwTransactionToken token, int masterId, string newLegend)
        {
            base.Channel.SetMasterLegend(token, masterId, newLegend);
        }

        public virtual System.String GetMasterLegend(int masterId)
        {
            return base.Channel.GetMasterLegend(masterId);
        }

        public virtual void SetMasterHalo(Weltezo.Acw.AcwTransactionToken token, int masterId, Weltezo.Acw.AcwColour halo)
        {
            base.Channel.SetMasterHalo(token, masterId, halo);
        }

        public virtual void ResetMasterLegend(Weltezo.Acw.AcwTransactionToken token, int masterId)
        {
            base.Channel.ResetMasterLegend(token, masterId);
        }

        public virtual void ResetMasterLevel(Weltezo.Acw.AcwTransactionToken token, int masterId)
        {
            base.Channel.ResetMasterLevel(token, masterId);
        }

        public virtual int GetMasterId(Weltezo.Acw.Titan.AcwMasterType masterType, int index)
        {
            return base.Channel.GetMasterId(masterType, index);
        }

        public virtual void SetRateMasterBPM(Weltezo.Acw.Titan.AcwClientId clientId, int masterId, Weltezo.Menus.Maths.LevelAdjust level)
        {
            base.Channel.SetRateMasterBPM(clientId, masterId, level);
        }

        public virtual void SetSpeedMultiplier(int masterId, Weltezo.Menus.Maths.LevelAdjust level, Weltezo.Acw.Titan.AcwClientId clientId)
        {
            base.Channel.SetSpeedMultiplier(masterId, level, clientId);
        }

        public virtual void SetSpeedMultiplierScale(Weltezo.Acw.AcwTransactionToken token, int masterId, double scale)
        {
            base.Channel.SetSpeedMultiplierScale(token, masterId, scale);
        }

        public virtual void SetSpeedMultiplierOnFader(Weltezo.Acw.AcwTransactionToken token, int masterId, bool onFader)
        {
            base.Channel.SetSpeedMultiplierOnFader(token, masterId, onFader);
        }

        public virtual void SetResetSpeedMultiplierOnSync(Weltezo.Acw.AcwTransactionToken token, int masterId, bool reset)
        {
            base.Channel.SetResetSpeedMultiplierOnSync(token, masterId, reset);
        }

        public virtual void ReleaseSpeedMasterProperty(Weltezo.Acw.Titan.AcwClientId clientId, int masterId, string propertyId)
        {
            base.Channel.ReleaseSpeedMasterProperty(clientId, masterId, propertyId);
        }

        public virtual void AssignMaster(Weltezo.Acw.AcwTransactionToken token, int masterId)
        {
            base.Channel.AssignMaster(token, masterId);
        }

        public virtual void ResetMaster(Weltezo.Acw.AcwTransactionToken token, int masterId)
        {
            base.Channel.ResetMaster(token, masterId);
        }

        public virtual void ResetAllMasters(Weltezo.Acw.AcwTransactionToken token)
        {
            base.Channel.ResetAllMasters(token);
        }

        public virtual void SetIntensityMasterPropertyValue(Weltezo.Acw.AcwTransactionToken token, int masterId, TitanProperty<Weltezo.Acw.Titan.IntensityMasterProperties> value)
        {
            base.Channel.SetIntensityMasterPropertyValue(token, masterId, value);
        }

        /// <summary>
        /// bpm, dateTime and both flags go to the service in one call. dateTime is serialized as
        /// given, so its Kind is whatever the caller supplied.
        /// </summary>
        public virtual void SetAndSyncMaster(Weltezo.Acw.Titan.AcwClientId clientId, int masterId, double bpm, System.DateTime dateTime, bool compensateForScale, AcwOverride resetSpeedMultiplierOverride)
        {
            base.Channel.SetAndSyncMaster(clientId, masterId, bpm, dateTime, compensateForScale, resetSpeedMultiplierOverride);
        }

        /// <summary>
        /// timeDelta is a float passed through untouched, with no clamping here.
        /// </summary>
        public virtual void AdjustMasterEdgeTime(Weltezo.Acw.Titan.AcwClientId clientId, int masterId, float timeDelta)
        {
            base.Channel.AdjustMasterEdgeTime(clientId, masterId, timeDelta);
        }

        public virtual bool InvertMaster(Weltezo.Acw.Titan.AcwClientId clientId, int masterId)
        {
            return base.Channel.InvertMaster(clientId, masterId);
        }

        /// <summary>
        /// Ping is the IAcwServiceKeepAlive member and is forwarded like the rest.
        /// </summary>
        public virtual bool Ping()
        {
            return base.Channel.Ping();
        }

        #endregion
    }
}
