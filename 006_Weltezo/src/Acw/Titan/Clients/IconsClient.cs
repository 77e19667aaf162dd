/*
 * Forwards icon queries and edits to the remote icon service through base.Channel, passing every
 * argument and result through without change. It holds no state of its own beyond what the base
 * class keeps for the channel.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Graphics;

namespace Weltezo.Acw.Titan.Clients
{
    [DebuggerStepThrough()]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class IconsClient : AcwSessionClientBase<IIcons>, IIcons, IAcwServiceKeepAlive
    {
        public IconsClient(System.ServiceModel.Channels.Binding binding, EndpointAddress endpoint)
        {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        public IconsClient()
            : base()
        {
        }

        #region IIcons Members

        /// <summary>
        /// Every read of AllIcons is a separate channel call that fetches the whole dictionary, so
        /// a caller looping over it should read it once into a local.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<int, AcwScribbleIcon> AllIcons
        {
            get
            {
                return base.Channel.AllIcons;
            }
        }

        public virtual AcwScribbleIcon GetIcon(int id)
        {
            return base.Channel.GetIcon(id);
        }

        public virtual int SetIcon(Weltezo.Acw.AcwTransactionToken token, AcwScribbleIcon icon)
        {
            return base.Channel.SetIcon(token, icon);
        }

        public virtual bool IconExists(int id)
        {
            return base.Channel.IconExists(id);
        }

        public virtual void DeleteIcon(Weltezo.Acw.AcwTransactionToken token, int id)
        {
            base.Channel.DeleteIcon(token, id);
        }

        public virtual Weltezo.Acw.Graphics.AcwGraphic GetRenderedIcon(int id, int width, int height, Weltezo.Acw.Titan.AcwGraphicStretchMode stretch)
        {
            return base.Channel.GetRenderedIcon(id, width, height, stretch);
        }

        /// <summary>
        /// The enumerable is handed to the channel as is and is not enumerated here; it is
        /// enumerated when the call's arguments are serialized.
        /// </summary>
        public virtual int GenerateColourIcon(Weltezo.Acw.AcwTransactionToken token, System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwColour> colourList)
        {
            return base.Channel.GenerateColourIcon(token, colourList);
        }

        public virtual int CreateIconFromGraphic(Weltezo.Acw.AcwTransactionToken token, Weltezo.Acw.Graphics.AcwGraphic graphicData)
        {
            return base.Channel.CreateIconFromGraphic(token, graphicData);
        }

        /// <summary>
        /// Ping is the IAcwServiceKeepAlive member, and its bool comes straight from the service.
        /// </summary>
        public virtual bool Ping()
        {
            return base.Channel.Ping();
        }

        #endregion
    }
}
