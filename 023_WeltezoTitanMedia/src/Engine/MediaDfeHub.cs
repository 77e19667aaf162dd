/*
 * Reports this media engine node's status through a WCF service endpoint. GetStatus starts from
 * the factory settings' local device information and adds owner details through the base class.
 * When a media server is set, it then queries the server and the surface cache for the feature
 * map, output and surface counts, and the NDI preview state.
 */
#region Using Statements

using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;

using Weltezo.Titan;
using Weltezo.Titan.Fixtures;
using Weltezo.Titan.Managers;

using Weltezo.TitanMedia.Managers;

using System;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;

using Weltezo.General.ExceptionHandling;

using Weltezo.Titan.Dfe;

#endregion

namespace Weltezo.TitanMedia.Engine
{
    /// <summary>
    /// One shared instance serves all callers, calls may run concurrently, and they are not
    /// marshalled onto a synchronization context such as the UI thread.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true)]
    public class MediaDfeHub : DfeHubSink
    {
        private Kennel fido;
        public MediaDfeHub(Kennel fido) : base(fido)
        {
            this.fido = fido;
        }
        #region Instance Methods


        public override AcwDfeNodeInformation GetStatus()
        {
            AcwTitanNetMediaEngineInformation info = new AcwTitanNetMediaEngineInformation(fido.FactorySettings.LocalDeviceInformation);
            FillOwnerInformation(info);

            if(fido != null && fido.MediaServer != null)
            {
                // A server that cannot negotiate features reports the fixed AiFeatures map.
                var neg = fido.MediaServer as ITitanMediaPrismNegotiator;
                if(neg != null)
                {
                    info.FeatureMap = neg.GetSupportedFeatureMap();
                }
                else
                {
                    info.FeatureMap = MediaServerSupportedFeatureMap.AiFeatures;
                }

                int outputCount = 0;
                fido.MediaServer.GetNumberOutputs(ref outputCount);
                info.MediaOutputCount = outputCount;
                info.SurfaceCount = fido.SurfaceCacheManager.GetAiSurfaceCount();

                bool autoNdi = false;
                fido.MediaServer.GetAutoNdiPreviewState(ref autoNdi);
                info.AutoNdiPreviews = autoNdi;

                MediaServerType mst = MediaServerType.Undefined;
                fido.MediaServer.GetMediaServerType(ref mst);
                // The server type is prefixed, so a type left as Undefined turns the identifier
                // into "Undefined;" followed by the identifier it held before.
                info.HardwareIdentifier = mst.ToString() + ";" + info.HardwareIdentifier;
            }

            return info;
        }

        #endregion
    }
}
